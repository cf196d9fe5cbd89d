/*
 * Outputs the left-hand navigation neighbour of the Selectable from the selectable port through
 * result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 調用 Selectable 的 FindSelectableOnLeft 函數。
    /// </summary>
    public sealed class SelectableCallFindSelectableOnLeft : ScriptAction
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
            // When there is no live Selectable, the else branch resets result to null, and a null
            // neighbour from the call itself gives the same output.
            if (selectable != null)
            {
                result.Value = selectable.FindSelectableOnLeft();
            }
            else
            {
                result.Value = null;
            }

            SetAsDone();
        }
    }
}
