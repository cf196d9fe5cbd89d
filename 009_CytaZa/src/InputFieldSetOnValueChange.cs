/*
 * Swaps the OnChangeEvent held in the onValueChange property of the InputField from the inputField
 * port for the one arriving on the onValueChange port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 InputField 的 onValueChange 值。
    /// </summary>
    public sealed class InputFieldSetOnValueChange : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField> inputField = new InputPort<InputField>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField.OnChangeEvent> onValueChange = new InputPort<InputField.OnChangeEvent>();

        protected override void OnExecuted()
        {
            InputField source = inputField.GetValue();
            if (source != null)
            {
                // The new event object replaces the old one wholesale, together with its
                // listeners, and null is stored unchecked.
                source.onValueChange = onValueChange.GetValue();
            }

            SetAsDone();
        }
    }
}
