/*
 * Replaces the layer mask a ground mover treats as ground with the mask from an input port, then
 * completes; a null mover leaves nothing changed.
 */
using CytaZa;
using Movement.Components;
using UnityEngine;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Sets the ground mover ground layers.
    /// </summary>
    [ScriptNode("Actions/Movement/Ground Mover/Set/Set GroundMover GroundLayers", "Sets the ground layers of a ground mover.")]
    public sealed class SetGroundMoverLayer : ScriptAction
    {
        [ScriptPort("groundMover", "The ground mover.")]
        InputPort<GroundMover> groundMover = new InputPort<GroundMover>();

        [ScriptPort("groundLayers", "The ground layers of the ground mover.")]
        InputPort<LayerMask> groundLayers = new InputPort<LayerMask>();

        protected override void OnExecuted()
        {
            var mover = groundMover.GetValue();

            if (mover != null)
            {
                // The whole mask is overwritten, not merged, so layers missing from the input are
                // dropped from the mover.
                mover.GroundLayers = groundLayers.GetValue();
            }

            SetAsDone();
        }
    }
}
