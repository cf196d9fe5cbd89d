/*
 * Writes the int from the numberOfSteps port to the numberOfSteps of the Scrollbar on the
 * scrollbar port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 Scrollbar 的 numberOfSteps。
    /// </summary>
    public sealed class ScrollbarSetNumberOfSteps : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<int> numberOfSteps = new InputPort<int>();

        protected override void OnExecuted()
        {
            Scrollbar source = scrollbar.GetValue();
            if (source != null)
            {
                // The int is passed on as read, with no range check in this node.
                source.numberOfSteps = numberOfSteps.GetValue();
            }

            SetAsDone();
        }
    }
}
