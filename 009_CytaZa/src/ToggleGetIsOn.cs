/*
 * Reads whether the given Toggle is on and writes that flag to the result port, then marks the
 * action done. A missing Toggle yields false.
 */
namespace CytaZa
{
    using UnityEngine.UI;

    public sealed class ToggleGetIsOn : ScriptAction
    {
        public InputPort<Toggle> toggle = new InputPort<Toggle>();
        public OutputPort<bool> result = new OutputPort<bool>();

        protected override void OnExecuted()
        {
            var target = toggle.GetValue();
            if (target != null) result.Value = target.isOn;
            else result.Value = false;
            SetAsDone();
        }
    }
}
