/*
 * Sets the image of the Selectable on the selectable port to the Image from the image port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 Selectable 的 image。
    /// </summary>
    public sealed class SelectableSetImage : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Image> image = new InputPort<Image>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // A null or destroyed Selectable skips the write, and the Image value itself is passed
            // on without a null check.
            if (selectable != null)
            {
                selectable.image = image.GetValue();
            }

            SetAsDone();
        }
    }
}
