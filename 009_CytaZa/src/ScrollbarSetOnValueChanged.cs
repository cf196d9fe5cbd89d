/*
 * Replaces the onValueChanged ScrollEvent of the Scrollbar on the scrollbar port with the event
 * object from the onValueChanged port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 Scrollbar 的 onValueChanged。
    /// </summary>
    public sealed class ScrollbarSetOnValueChanged : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar.ScrollEvent> onValueChanged = new InputPort<Scrollbar.ScrollEvent>();

        protected override void OnExecuted()
        {
            Scrollbar source = scrollbar.GetValue();
            if (source != null)
            {
                // This swaps the whole event object, listeners included, rather than adding to it,
                // and a null port value is stored unchecked.
                source.onValueChanged = onValueChanged.GetValue();
            }

            SetAsDone();
        }
    }
}
