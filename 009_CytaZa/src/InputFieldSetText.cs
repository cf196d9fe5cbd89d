/*
 * Pushes the string from the text port into the text property of the InputField on the inputField
 * port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 InputField 的 text 值。
    /// </summary>
    public sealed class InputFieldSetText : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField> inputField = new InputPort<InputField>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<string> text = new InputPort<string>();

        protected override void OnExecuted()
        {
            InputField source = inputField.GetValue();
            if (source != null)
            {
                // The string is not checked here, so a null or empty value goes straight to the
                // InputField setter.
                source.text = text.GetValue();
            }

            SetAsDone();
        }
    }
}
