/*
 * Sets the on state of the given Toggle from the boolean input, then completes. A null Toggle
 * skips the assignment, and the flag is not read.
 */
namespace CytaZa
{
    using UnityEngine.UI;

    public sealed class ToggleSetIsOn : ScriptAction
    {
        public InputPort<Toggle> toggle = new InputPort<Toggle>();
        public InputPort<bool> isOn = new InputPort<bool>();

        protected override void OnExecuted()
        {
            var target = toggle.GetValue();
            if (target != null) target.isOn = isOn.GetValue();
            SetAsDone();
        }
    }
}
