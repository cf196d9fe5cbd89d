/*
 * Evaluates IsInteractable on the Selectable from the selectable port and reports the bool on
 * result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 調用 Selectable 的 IsInteractable 函數。
    /// </summary>
    public sealed class SelectableCallIsInteractable : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<bool> result = new OutputPort<bool>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // A missing Selectable reads as false, the same answer as a present but
            // non-interactable one, so false cannot distinguish the two cases.
            if (selectable != null)
            {
                result.Value = selectable.IsInteractable();
            }
            else
            {
                result.Value = false;
            }

            SetAsDone();
        }
    }
}
