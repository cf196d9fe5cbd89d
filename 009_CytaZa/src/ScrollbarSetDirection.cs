/*
 * Assigns the Direction from the direction port to the direction property of the Scrollbar on the
 * scrollbar port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 Scrollbar 的 direction。
    /// </summary>
    public sealed class ScrollbarSetDirection : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar.Direction> direction = new InputPort<Scrollbar.Direction>();

        protected override void OnExecuted()
        {
            Scrollbar source = scrollbar.GetValue();
            // Unlike the node that calls SetDirection, this goes through the property setter and
            // takes no includeRectLayouts flag.
            if (source != null)
            {
                source.direction = direction.GetValue();
            }

            SetAsDone();
        }
    }
}
