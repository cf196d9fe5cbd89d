/*
 * Assigns the group input to the given Toggle, then marks the action done. A null Toggle skips the
 * assignment, and the group input is not read.
 */
namespace CytaZa
{
    using UnityEngine.UI;

    public sealed class ToggleSetGroup : ScriptAction
    {
        public InputPort<Toggle> toggle = new InputPort<Toggle>();
        public InputPort<ToggleGroup> group = new InputPort<ToggleGroup>();

        protected override void OnExecuted()
        {
            var target = toggle.GetValue();
            if (target != null) target.group = group.GetValue();
            SetAsDone();
        }
    }
}
