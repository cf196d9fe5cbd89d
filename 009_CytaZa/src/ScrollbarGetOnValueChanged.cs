/*
 * Passes the onValueChanged ScrollEvent of the Scrollbar on the scrollbar port to the result
 * output.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得捲軸的 valueChanged 事件。
    /// </summary>
    public sealed class ScrollbarGetOnValueChanged : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<Scrollbar.ScrollEvent> result = new OutputPort<Scrollbar.ScrollEvent>();

        protected override void OnExecuted()
        {
            Scrollbar scrollbar = this.scrollbar.GetValue();
            // ScrollEvent is a reference type, so a missing Scrollbar maps to null, and consumers
            // must check for null before adding listeners.
            if (scrollbar != null)
            {
                result.Value = scrollbar.onValueChanged;
            }
            else
            {
                result.Value = null;
            }

            SetAsDone();
        }
    }
}
