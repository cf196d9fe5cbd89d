/*
 * Reads the font style of the given Text into the result port, then marks the action done. When no
 * Text is supplied, the result falls back to FontStyle.Normal.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetFontStyle : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<FontStyle> result = new OutputPort<FontStyle>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.fontStyle;
            else result.Value = FontStyle.Normal;
            SetAsDone();
        }
    }
}
