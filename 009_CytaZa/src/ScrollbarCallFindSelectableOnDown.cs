/*
 * Asks the Scrollbar from the scrollbar port for its downward navigation neighbour and publishes
 * that Selectable on the result port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 調用 Scrollbar 的 FindSelectableOnDown 函數。
    /// </summary>
    public sealed class ScrollbarCallFindSelectableOnDown : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<Selectable> result = new OutputPort<Selectable>();

        protected override void OnExecuted()
        {
            Scrollbar source = scrollbar.GetValue();
            // A missing or destroyed Scrollbar writes null to result instead of keeping the
            // previous run's value, so result is reset on every execution.
            if (source != null)
            {
                result.Value = source.FindSelectableOnDown();
            }
            else
            {
                result.Value = null;
            }

            SetAsDone();
        }
    }
}
