/*
 * Copies the size of the Scrollbar on the scrollbar port into the float result output.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得捲軸的操作 Size。
    /// </summary>
    public sealed class ScrollbarGetSize : ScriptAction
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
            // A null or destroyed Scrollbar yields 0, which matches a Scrollbar whose size really
            // is 0, so a 0 output is ambiguous.
            if (scrollbar != null)
            {
                result.Value = scrollbar.size;
            }
            else
            {
                result.Value = 0;
            }

            SetAsDone();
        }
    }
}
