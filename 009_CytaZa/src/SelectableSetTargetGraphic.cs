/*
 * Makes the Graphic from the targetGraphic port the targetGraphic of the Selectable on the
 * selectable port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 Selectable 的 targetGraphic。
    /// </summary>
    public sealed class SelectableSetTargetGraphic : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Graphic> targetGraphic = new InputPort<Graphic>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // Only the Selectable is null-checked, so a null Graphic from the port is stored and
            // clears the target reference.
            if (selectable != null)
            {
                selectable.targetGraphic = targetGraphic.GetValue();
            }

            SetAsDone();
        }
    }
}
