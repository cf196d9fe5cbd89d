/*
 * Writes the string content of the given Text to the result port, then completes. A missing Text
 * writes null rather than an empty string, so consumers must check.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetText : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<string> result = new OutputPort<string>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.text;
            else result.Value = null;
            SetAsDone();
        }
    }
}
