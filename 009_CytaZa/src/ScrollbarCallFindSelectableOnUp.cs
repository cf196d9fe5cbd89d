/*
 * Fetches the upward navigation target of the Scrollbar from the scrollbar port into the result
 * output.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 調用 Scrollbar 的 FindSelectableOnUp 函數。
    /// </summary>
    public sealed class ScrollbarCallFindSelectableOnUp : ScriptAction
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
            // Without a live Scrollbar the else branch clears result to null, so the output is
            // reset on every execution.
            if (source != null)
            {
                result.Value = source.FindSelectableOnUp();
            }
            else
            {
                result.Value = null;
            }

            SetAsDone();
        }
    }
}
