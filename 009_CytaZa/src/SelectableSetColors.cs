/*
 * Writes the ColorBlock from the colors port into the colors of the Selectable on the selectable
 * port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 Selectable 的 colors。
    /// </summary>
    public sealed class SelectableSetColors : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<ColorBlock> colors = new InputPort<ColorBlock>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // ColorBlock is a struct, so the whole block is written at once, and changing one
            // color means reading, editing and writing the block back.
            if (selectable != null)
            {
                selectable.colors = colors.GetValue();
            }

            SetAsDone();
        }
    }
}
