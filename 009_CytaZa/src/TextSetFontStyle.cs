/*
 * Assigns the font style input to the given Text, then marks the action done. When no Text is
 * supplied, nothing is assigned and the style input is not read.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextSetFontStyle : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public InputPort<FontStyle> fontStyle = new InputPort<FontStyle>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) target.fontStyle = fontStyle.GetValue();
            SetAsDone();
        }
    }
}
