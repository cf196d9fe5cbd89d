/*
 * Calls SetDirection on the Scrollbar from the scrollbar port, passing the direction and
 * includeRectLayouts port values, and produces no output.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 調用 Scrollbar 的 SetDirection 函數。
    /// </summary>
    public sealed class ScrollbarCallSetDirection : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar.Direction> direction = new InputPort<Scrollbar.Direction>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<bool> includeRectLayouts = new InputPort<bool>();

        protected override void OnExecuted()
        {
            Scrollbar source = scrollbar.GetValue();
            // Both argument ports are read before the null check, so they are pulled on every run
            // even when no Scrollbar arrives.
            Scrollbar.Direction direction = this.direction.GetValue();
            // The local names shadow the port fields, which is why the reads use this. qualifiers.
            bool includeRectLayouts = this.includeRectLayouts.GetValue();
            if (source != null)
            {
                // includeRectLayouts is forwarded as read, with no adjustment in this node.
                source.SetDirection(direction, includeRectLayouts);
            }

            SetAsDone();
        }
    }
}
