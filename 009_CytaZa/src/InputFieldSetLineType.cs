/*
 * Copies an InputField.LineType from the lineType port onto the lineType of the InputField
 * supplied by the inputField port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 InputField 的 lineType 值。
    /// </summary>
    public sealed class InputFieldSetLineType : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField> inputField = new InputPort<InputField>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<InputField.LineType> lineType = new InputPort<InputField.LineType>();

        protected override void OnExecuted()
        {
            InputField source = inputField.GetValue();
            // With no InputField, or a destroyed one, the lineType port is left unread and only
            // SetAsDone runs.
            if (source != null)
            {
                source.lineType = lineType.GetValue();
            }

            SetAsDone();
        }
    }
}
