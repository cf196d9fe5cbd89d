/*
 * Finds the Selectable below the one on the selectable port through FindSelectableOnDown and
 * places it on result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 調用 Selectable 的 FindSelectableOnDown 函數。
    /// </summary>
    public sealed class SelectableCallFindSelectableOnDown : ScriptAction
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
            // Result is written on both branches, set to null when the Selectable is missing or
            // destroyed, so no stale neighbour survives from an earlier run.
            if (selectable != null)
            {
                result.Value = selectable.FindSelectableOnDown();
            }
            else
            {
                result.Value = null;
            }

            SetAsDone();
        }
    }
}
