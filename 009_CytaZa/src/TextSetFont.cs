/*
 * Assigns the font input to the given Text, then completes. When no Text is supplied, nothing is
 * assigned and the font input is not read.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextSetFont : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public InputPort<Font> font = new InputPort<Font>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) target.font = font.GetValue();
            SetAsDone();
        }
    }
}
