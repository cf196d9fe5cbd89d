/*
 * Copies the ColorBlock held in the colors of the Selectable on the selectable port to result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得 Selectable 的 colors。
    /// </summary>
    public sealed class SelectableGetColors : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<ColorBlock> result = new OutputPort<ColorBlock>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // Without a Selectable, the output is default(ColorBlock), with every field zeroed,
            // not Unity's ColorBlock.defaultColorBlock.
            if (selectable != null)
            {
                result.Value = selectable.colors;
            }
            else
            {
                result.Value = default(ColorBlock);
            }

            SetAsDone();
        }
    }
}
