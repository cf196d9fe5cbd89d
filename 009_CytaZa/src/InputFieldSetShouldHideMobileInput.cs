/*
 * Writes the bool from the shouldHideMobileInput port into the shouldHideMobileInput flag of the
 * InputField on the inputField port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 InputField 的 shouldHideMobileInput 值。
    /// </summary>
    public sealed class InputFieldSetShouldHideMobileInput : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField> inputField = new InputPort<InputField>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<bool> shouldHideMobileInput = new InputPort<bool>();

        protected override void OnExecuted()
        {
            InputField source = inputField.GetValue();
            // If the InputField is null or destroyed, the flag port is never read, so its value
            // has no effect on that run.
            if (source != null)
            {
                source.shouldHideMobileInput = shouldHideMobileInput.GetValue();
            }

            SetAsDone();
        }
    }
}
