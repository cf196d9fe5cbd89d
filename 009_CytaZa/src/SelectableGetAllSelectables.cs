/*
 * Copies Selectable.allSelectables into a new array on result; it takes no input and has no null
 * branch, and an empty list gives an empty array.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得提供的所有 Selectable。
    /// </summary>
    public sealed class SelectableGetAllSelectables : ScriptAction
    {
        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<Selectable[]> result = new OutputPort<Selectable[]>();

        protected override void OnExecuted()
        {
            result.Value = Selectable.allSelectables.ToArray();

            SetAsDone();
        }
    }
}
