/*
 * Replaces the onEndEdit SubmitEvent of the InputField on the inputField port with the event
 * object from the onEndEdit port, rather than adding listeners to it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 InputField 的 onEndEdit 值。
    /// </summary>
    public sealed class InputFieldSetOnEndEdit : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField> inputField = new InputPort<InputField>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField.SubmitEvent> onEndEdit = new InputPort<InputField.SubmitEvent>();

        protected override void OnExecuted()
        {
            InputField source = inputField.GetValue();
            if (source != null)
            {
                // The previous event object, with its listeners, is no longer held by the
                // InputField, and a null value is assigned unchecked.
                source.onEndEdit = onEndEdit.GetValue();
            }

            SetAsDone();
        }
    }
}
