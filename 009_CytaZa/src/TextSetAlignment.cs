/*
 * Assigns the alignment input to the given Text, then marks the action done. A null Text skips the
 * assignment, and the alignment input is not read.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextSetAlignment : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public InputPort<TextAnchor> alignment = new InputPort<TextAnchor>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) target.alignment = alignment.GetValue();
            SetAsDone();
        }
    }
}
