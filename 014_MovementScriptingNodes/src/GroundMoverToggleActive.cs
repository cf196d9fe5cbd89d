/*
 * Flips a ground mover's active flag each time the action runs and then completes; with no mover
 * it only completes.
 */
using CytaZa;
using Movement.Components;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Toggles a ground mover active state.
    /// </summary>
    [ScriptNode("Actions/Movement/Ground Mover/GroundMover Toggle Active", "Toggles the active state of a ground mover.")]
    public sealed class GroundMoverToggleActive : ScriptAction
    {
        [ScriptPort("groundMover", "The ground mover.")]
        InputPort<GroundMover> groundMover = new InputPort<GroundMover>();

        protected override void OnExecuted()
        {
            var mover = groundMover.GetValue();

            if (mover != null)
            {
                // Reads the current flag and writes its inverse, so two executions in a row
                // restore the original state.
                mover.IsActive = !mover.IsActive;
            }

            SetAsDone();
        }
    }
}
