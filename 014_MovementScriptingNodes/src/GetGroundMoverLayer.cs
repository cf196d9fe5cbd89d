/*
 * Publishes the layer mask a ground mover uses as ground on a LayerMask output, finishing right
 * after one read of the input port.
 */
using CytaZa;
using Movement.Components;
using UnityEngine;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Gets the ground mover ground layers.
    /// </summary>
    [ScriptNode("Actions/Movement/Ground Mover/Get/Get GroundMover GroundLayers", "Gets the ground layers of a ground mover.")]
    public sealed class GetGroundMoverLayer : ScriptAction
    {
        [ScriptPort("groundMover", "The ground mover.")]
        InputPort<GroundMover> groundMover = new InputPort<GroundMover>();

        [ScriptPort("groundLayers", "The ground layers of the ground mover.")]
        OutputPort<LayerMask> groundLayers = new OutputPort<LayerMask>();

        protected override void OnExecuted()
        {
            var mover = groundMover.GetValue();

            if (mover != null)
            {
                groundLayers.Value = mover.GroundLayers;
            }
            else
            {
                // Assigning 0 uses Unity's implicit int-to-LayerMask conversion and gives an empty
                // mask, which selects no layers, when no mover is supplied.
                groundLayers.Value = 0;
            }

            SetAsDone();
        }
    }
}
