/*
 * Calls Select on the Selectable from the selectable port, and the node has no output port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 調用 Selectable 的 Select 函數。
    /// </summary>
    public sealed class SelectableCallSelect : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // A null or destroyed Selectable is skipped silently, and the node still reaches
            // SetAsDone.
            if (selectable != null)
            {
                selectable.Select();
            }

            SetAsDone();
        }
    }
}
