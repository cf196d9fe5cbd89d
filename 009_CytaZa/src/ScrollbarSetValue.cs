/*
 * Moves the Scrollbar on the scrollbar port to the float from the value port by assigning its
 * value property.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 Scrollbar 的 value。
    /// </summary>
    public sealed class ScrollbarSetValue : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<float> value = new InputPort<float>();

        protected override void OnExecuted()
        {
            Scrollbar source = scrollbar.GetValue();
            // No range check happens in this node, and a null or destroyed Scrollbar skips reading
            // the value port entirely.
            if (source != null)
            {
                source.value = value.GetValue();
            }

            SetAsDone();

        }
    }
}
