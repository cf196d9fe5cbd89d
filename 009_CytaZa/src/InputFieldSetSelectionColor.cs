/*
 * Sets the selectionColor of the InputField on the inputField port to the Color read from the
 * selectionColor port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 InputField 的 selectionColor 值。
    /// </summary>
    public sealed class InputFieldSetSelectionColor : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField> inputField = new InputPort<InputField>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Color> selectionColor = new InputPort<Color>();

        protected override void OnExecuted()
        {
            InputField source = inputField.GetValue();
            // Only the InputField is checked, and the Color, a struct, is written with whatever
            // value the port returns, including zero alpha.
            if (source != null)
            {
                source.selectionColor = selectionColor.GetValue();
            }

            SetAsDone();
        }
    }
}
