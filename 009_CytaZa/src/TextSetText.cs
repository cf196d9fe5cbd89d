/*
 * Replaces the content of the given Text with the string from text_2, then completes. When no Text
 * is supplied, nothing is assigned and text_2 is not read.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextSetText : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public InputPort<string> text_2 = new InputPort<string>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) target.text = text_2.GetValue();
            SetAsDone();
        }
    }
}
