/*
 * Reports the current value of the Scrollbar from the scrollbar port as a float on result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得捲軸的 value。
    /// </summary>
    public sealed class ScrollbarGetValue : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<float> result = new OutputPort<float>();

        protected override void OnExecuted()
        {
            Scrollbar scrollbar = this.scrollbar.GetValue();
            // When no Scrollbar is present, result falls back to 0, the same as a Scrollbar whose
            // value really is 0.
            if (scrollbar != null)
            {
                result.Value = scrollbar.value;
            }
            else
            {
                result.Value = 0;
            }

            SetAsDone();
        }
    }
}
