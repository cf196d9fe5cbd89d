/*
 * Exposes the targetGraphic of the Selectable from the selectable port on result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得 Selectable 的 targetGraphic。
    /// </summary>
    public sealed class SelectableGetTargetGraphic : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<Graphic> result = new OutputPort<Graphic>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // Null results come both from a missing Selectable and from one with no target Graphic
            // assigned, so the two cannot be told apart downstream.
            if (selectable != null)
            {
                result.Value = selectable.targetGraphic;
            }
            else
            {
                result.Value = null;
            }

            SetAsDone();
        }
    }
}
