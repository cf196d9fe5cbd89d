/*
 * Sets a ground mover's active flag from a bool input and completes immediately; a null mover
 * makes the action a no-op that still finishes.
 */
using CytaZa;
using Movement.Components;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Sets the ground mover active state.
    /// </summary>
    [ScriptNode("Actions/Movement/Ground Mover/Set/Set GroundMover Active", "Sets the active state of a ground mover.")]
    public sealed class SetGroundMoverActive : ScriptAction
    {
        [ScriptPort("groundMover", "The ground mover.")]
        InputPort<GroundMover> groundMover = new InputPort<GroundMover>();

        [ScriptPort("isActive", "The active state of the ground mover.")]
        InputPort<bool> isActive = new InputPort<bool>();

        protected override void OnExecuted()
        {
            var mover = groundMover.GetValue();

            if (mover != null)
            {
                // The bool input is only read when a mover exists, so its value is never fetched
                // for a null mover.
                mover.IsActive = isActive.GetValue();
            }

            SetAsDone();
        }
    }
}
