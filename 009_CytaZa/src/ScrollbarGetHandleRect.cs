/*
 * Outputs the handleRect RectTransform of the Scrollbar given on the scrollbar port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得捲軸的操作 Rect。
    /// </summary>
    public sealed class ScrollbarGetHandleRect : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<RectTransform> result = new OutputPort<RectTransform>();

        protected override void OnExecuted()
        {
            Scrollbar scrollbar = this.scrollbar.GetValue();
            // Result becomes null both when the Scrollbar is missing and when a live Scrollbar has
            // no handleRect assigned, so a null alone does not show which case happened.
            if (scrollbar != null)
            {
                result.Value = scrollbar.handleRect;
            }
            else
            {
                result.Value = null;
            }

            SetAsDone();
        }
    }
}
