/*
 * Reads whether a ground mover is active and writes it to a bool output port, then completes in
 * the same call.
 */
using CytaZa;
using Movement.Components;

namespace Movement.ScriptingNodes
{
    /// <summary>
    /// Gets the ground mover activity.
    /// </summary>
    [ScriptNode("Actions/Movement/Ground Mover/Get/Get GroundMover Active", "Gets the active state of a ground mover.")]
    public sealed class GetGroundMoverActive : ScriptAction
    {
        [ScriptPort("groundMover", "The ground mover.")]
        InputPort<GroundMover> groundMover = new InputPort<GroundMover>();

        [ScriptPort("isActive", "The active state of the ground mover.")]
        OutputPort<bool> isActive = new OutputPort<bool>();

        protected override void OnExecuted()
        {
            var mover = groundMover.GetValue();

            // Both branches assign the output, so every execution leaves it set; an unconnected or
            // null mover reads as inactive.
            if (mover != null)
            {
                isActive.Value = mover.IsActive;
            }
            else
            {
                isActive.Value = false;
            }

            SetAsDone();
        }
    }
}
