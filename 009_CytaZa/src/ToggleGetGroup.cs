/*
 * Writes the ToggleGroup that the given Toggle belongs to into the result port, then completes. A
 * missing Toggle, like a Toggle without a group, yields null.
 */
namespace CytaZa
{
    using UnityEngine.UI;

    public sealed class ToggleGetGroup : ScriptAction
    {
        public InputPort<Toggle> toggle = new InputPort<Toggle>();
        public OutputPort<ToggleGroup> result = new OutputPort<ToggleGroup>();

        protected override void OnExecuted()
        {
            var target = toggle.GetValue();
            if (target != null) result.Value = target.group;
            else result.Value = null;
            SetAsDone();
        }
    }
}
