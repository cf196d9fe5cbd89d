/*
 * Resolves the Selectable to the right of the one on the selectable port and exposes it on result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 調用 Selectable 的 FindSelectableOnRight 函數。
    /// </summary>
    public sealed class SelectableCallFindSelectableOnRight : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<Selectable> result = new OutputPort<Selectable>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // Unity's overloaded null comparison also catches destroyed Selectables, sending them
            // to the null result instead of calling FindSelectableOnRight.
            if (selectable != null)
            {
                result.Value = selectable.FindSelectableOnRight();
            }
            else
            {
                result.Value = null;
            }

            SetAsDone();
        }
    }
}
