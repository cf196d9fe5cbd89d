/*
 * Rebinds the InputField from the inputField port so that it displays through the Text component
 * supplied by the textComponent port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 InputField 的 textComponent 值。
    /// </summary>
    public sealed class InputFieldSetTextComponent : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField> inputField = new InputPort<InputField>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Text> textComponent = new InputPort<Text>();

        protected override void OnExecuted()
        {
            InputField source = inputField.GetValue();
            // Only the InputField is null-checked, so a null Text from the port is still assigned
            // and leaves the InputField with no text component reference.
            if (source != null)
            {
                source.textComponent = textComponent.GetValue();
            }

            SetAsDone();
        }
    }
}
