/*
 * Writes the font assigned to the given Text to the result port, then completes. A missing Text
 * produces null instead, so consumers must check the output.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetFont : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<Font> result = new OutputPort<Font>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.font;
            else result.Value = null;
            SetAsDone();
        }
    }
}
