/*
 * Installs the OnValidateInput delegate from the onValidateInput port as the per-character
 * validator of the InputField on the inputField port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 InputField 的 onValidateInput 值。
    /// </summary>
    public sealed class InputFieldSetOnValidateInput : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField> inputField = new InputPort<InputField>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField.OnValidateInput> onValidateInput = new InputPort<InputField.OnValidateInput>();

        protected override void OnExecuted()
        {
            InputField source = inputField.GetValue();
            if (source != null)
            {
                // Plain assignment overwrites any earlier delegate instead of combining with it,
                // and a null from the port is stored as it is.
                source.onValidateInput = onValidateInput.GetValue();
            }

            SetAsDone();
        }
    }
}
