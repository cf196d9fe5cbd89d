/*
 * Points the Scrollbar from the scrollbar port at the RectTransform from the handleRect port as
 * its handle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 Scrollbar 的 handleRect。
    /// </summary>
    public sealed class ScrollbarSetHandleRect : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<RectTransform> handleRect = new InputPort<RectTransform>();

        protected override void OnExecuted()
        {
            Scrollbar source = scrollbar.GetValue();
            // The RectTransform is not checked, so a null from the port clears the handle
            // reference; only a null Scrollbar skips the write.
            if (source != null)
            {
                source.handleRect = handleRect.GetValue();
            }

            SetAsDone();
        }
    }
}
