/*
 * Pushes a float input into a ground mover's bouncyness and finishes in one step, skipping the
 * write when no mover is connected.
 */
using CytaZa;
using Movement.Components;
using UnityEngine;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Sets the ground mover bouncyness.
    /// </summary>
    [ScriptNode("Actions/Movement/Ground Mover/Set/Set GroundMover Bouncyness", "Sets the bouncyness of a ground mover.")]
    public sealed class SetGroundMoverBouncyness : ScriptAction
    {
        [ScriptPort("groundMover", "The ground mover.")]
        InputPort<GroundMover> groundMover = new InputPort<GroundMover>();

        /// <summary>
        /// Range limits the editor value to 0 through 1; the node itself passes whatever float it
        /// receives straight to the mover.
        /// </summary>
        [ScriptPort("bouncyness", "The bouncyness of the ground mover.")]
        [Range(0f, 1f)]
        InputPort<float> bouncyness = new InputPort<float>();

        protected override void OnExecuted()
        {
            var mover = groundMover.GetValue();

            if (mover != null)
            {
                mover.Bouncyness = bouncyness.GetValue();
            }

            SetAsDone();
        }
    }
}
