/*
 * Writes the font size of the given Text to the result port, then completes. A missing Text yields
 * 0, which cannot be told apart from a real zero size.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetFontSize : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<int> result = new OutputPort<int>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.fontSize;
            else result.Value = 0;
            SetAsDone();
        }
    }
}
