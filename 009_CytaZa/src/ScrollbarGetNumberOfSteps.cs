/*
 * Exposes the numberOfSteps of the Scrollbar from the scrollbar port as an int on result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得捲軸的步驟數量。
    /// </summary>
    public sealed class ScrollbarGetNumberOfSteps : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<int> result = new OutputPort<int>();

        protected override void OnExecuted()
        {
            Scrollbar scrollbar = this.scrollbar.GetValue();
            // With no live Scrollbar, result is 0, the same value a Scrollbar with numberOfSteps
            // set to 0 would report.
            if (scrollbar != null)
            {
                result.Value = scrollbar.numberOfSteps;
            }
            else
            {
                result.Value = 0;
            }

            SetAsDone();
        }
    }
}
