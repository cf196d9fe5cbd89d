/*
 * Queries the Scrollbar on the scrollbar port for the Selectable to its left and writes it to
 * result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 調用 Scrollbar 的 FindSelectableOnLeft 函數。
    /// </summary>
    public sealed class ScrollbarCallFindSelectableOnLeft : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Scrollbar> scrollbar = new InputPort<Scrollbar>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<Selectable> result = new OutputPort<Selectable>();

        protected override void OnExecuted()
        {
            Scrollbar source = scrollbar.GetValue();
            // Both branches assign result, so a null or destroyed Scrollbar yields null rather
            // than whatever the previous execution left there.
            if (source != null)
            {
                result.Value = source.FindSelectableOnLeft();
            }
            else
            {
                result.Value = null;
            }

            SetAsDone();
        }
    }
}
