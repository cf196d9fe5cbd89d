/*
 * Assigns the horizontal overflow mode input to the given Text, then marks the action done. When
 * no Text is supplied, nothing is assigned and the overflow input is not read.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextSetHorizontalOverflow : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public InputPort<HorizontalWrapMode> horizontalOverflow = new InputPort<HorizontalWrapMode>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) target.horizontalOverflow = horizontalOverflow.GetValue();
            SetAsDone();
        }
    }
}
