/*
 * Reports the interactable flag of the Selectable from the selectable port on result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得 Selectable 的 interactable。
    /// </summary>
    public sealed class SelectableGetInteractable : ScriptAction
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
            // A missing or destroyed Selectable gives false, the same as a real Selectable with
            // interactable switched off, so false alone cannot show which.
            if (selectable != null)
            {
                result.Value = selectable.interactable;
            }
            else
            {
                result.Value = false;
            }

            SetAsDone();
        }
    }
}
