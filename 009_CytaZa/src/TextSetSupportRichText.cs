/*
 * Sets the rich text flag of the given Text from the boolean input, then marks the action done. A
 * null Text skips the assignment, and the flag is not read.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextSetSupportRichText : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public InputPort<bool> supportRichText = new InputPort<bool>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) target.supportRichText = supportRichText.GetValue();
            SetAsDone();
        }
    }
}
