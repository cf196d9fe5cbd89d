/*
 * Assigns the vertical overflow mode input to the given Text, then marks the action done. When no
 * Text is supplied, nothing is assigned and the overflow input is not read.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextSetVerticalOverflow : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public InputPort<VerticalWrapMode> verticalOverflow = new InputPort<VerticalWrapMode>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) target.verticalOverflow = verticalOverflow.GetValue();
            SetAsDone();
        }
    }
}
