/*
 * Calls FindSelectable on the Selectable from the selectable port with the Vector3 from the dir
 * port, and outputs the Selectable found.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 調用 Selectable 的 FindSelectable 函數。
    /// </summary>
    public sealed class SelectableCallFindSelectable : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Vector3> dir = new InputPort<Vector3>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<Selectable> result = new OutputPort<Selectable>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // dir is read before the null check, so that port is pulled on every run even when no
            // Selectable is supplied.
            Vector3 dir = this.dir.GetValue();
            if (selectable != null)
            {
                // A null from FindSelectable, when no target lies in that direction, looks the
                // same on result as a missing source Selectable.
                result.Value = selectable.FindSelectable(dir);
            }
            else
            {
                result.Value = null;
            }

            SetAsDone();
        }
    }
}
