/*
 * Assigns the Graphic from the placeholder port as the placeholder of the InputField from the
 * inputField port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 InputField 的 placeholder 值。
    /// </summary>
    public sealed class InputFieldSetPlaceholder : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField> inputField = new InputPort<InputField>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Graphic> placeholder = new InputPort<Graphic>();

        protected override void OnExecuted()
        {
            InputField source = inputField.GetValue();
            // A missing or destroyed InputField skips the assignment, but a null Graphic still
            // goes through and clears the placeholder reference.
            if (source != null)
            {
                source.placeholder = placeholder.GetValue();
            }

            SetAsDone();
        }
    }
}
