/*
 * Reads the horizontal overflow mode of the given Text into the result port, then completes. When
 * no Text is supplied, the result falls back to HorizontalWrapMode.Wrap, so the output is always
 * overwritten.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetHorizontalOverflow : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<HorizontalWrapMode> result = new OutputPort<HorizontalWrapMode>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.horizontalOverflow;
            else result.Value = HorizontalWrapMode.Wrap;
            SetAsDone();
        }
    }
}
