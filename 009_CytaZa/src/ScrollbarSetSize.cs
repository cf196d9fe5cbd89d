/*
 * Sets the size of the Scrollbar from the scrollbar port to the float read from the size port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 Scrollbar 的 size。
    /// </summary>
    public sealed class ScrollbarSetSize : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<float> size = new InputPort<float>();

        protected override void OnExecuted()
        {
            Scrollbar source = scrollbar.GetValue();
            // The float is passed through with no clamping in this node, and a missing Scrollbar
            // leaves the size port unread.
            if (source != null)
            {
                source.size = size.GetValue();
            }

            SetAsDone();
        }
    }
}
