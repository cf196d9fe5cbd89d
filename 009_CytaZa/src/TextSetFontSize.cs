/*
 * Assigns the integer font size input to the given Text, then completes. A null Text skips the
 * assignment, and the size input is not read.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextSetFontSize : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public InputPort<int> fontSize = new InputPort<int>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) target.fontSize = fontSize.GetValue();
            SetAsDone();
        }
    }
}
