/*
 * Sets the interactable flag of the Selectable from the selectable port to the bool on the
 * interactable port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 Selectable 的 interactable。
    /// </summary>
    public sealed class SelectableSetInteractable : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<bool> interactable = new InputPort<bool>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // The bool port is read only when a live Selectable is present; otherwise the node
            // just reaches SetAsDone.
            if (selectable != null)
            {
                selectable.interactable = interactable.GetValue();
            }

            SetAsDone();

        }
    }
}
