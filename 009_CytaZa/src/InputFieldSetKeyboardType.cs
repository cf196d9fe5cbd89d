/*
 * Pipes a TouchScreenKeyboardType from the keyboardType port into the keyboardType property of the
 * InputField taken from the inputField port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 InputField 的 keyboardType 值。
    /// </summary>
    public sealed class InputFieldSetKeyboardType : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField> inputField = new InputPort<InputField>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<TouchScreenKeyboardType> keyboardType = new InputPort<TouchScreenKeyboardType>();

        protected override void OnExecuted()
        {
            InputField source = inputField.GetValue();
            // Unity's overloaded null test also treats a destroyed InputField as null, and in that
            // case the keyboardType port is never read.
            if (source != null)
            {
                source.keyboardType = keyboardType.GetValue();
            }

            SetAsDone();
        }
    }
}
