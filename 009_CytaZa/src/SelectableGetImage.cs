/*
 * Forwards the image of the Selectable from the selectable port, an Image reference, to result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得 Selectable 的 image。
    /// </summary>
    public sealed class SelectableGetImage : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<Image> result = new OutputPort<Image>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // A null on result can mean that no Selectable arrived or that the Selectable's image
            // is unset, since both paths produce null.
            if (selectable != null)
            {
                result.Value = selectable.image;
            }
            else
            {
                result.Value = null;
            }

            SetAsDone();
        }
    }
}
