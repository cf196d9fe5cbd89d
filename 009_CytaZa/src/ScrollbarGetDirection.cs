/*
 * Reads the direction of the Scrollbar on the scrollbar port and exposes it on the result output.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得捲軸的方向。
    /// </summary>
    public sealed class ScrollbarGetDirection : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<Scrollbar.Direction> result = new OutputPort<Scrollbar.Direction>();

        protected override void OnExecuted()
        {
            Scrollbar scrollbar = this.scrollbar.GetValue();
            // A null or destroyed Scrollbar falls back to LeftToRight, which downstream nodes
            // cannot tell apart from a real left-to-right Scrollbar.
            if (scrollbar != null)
            {
                result.Value = scrollbar.direction;
            }
            else
            {
                result.Value = Scrollbar.Direction.LeftToRight;
            }

            SetAsDone();
        }
    }
}
