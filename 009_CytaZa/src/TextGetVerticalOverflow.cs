/*
 * Reads the vertical overflow mode of the given Text into the result port, then completes. When no
 * Text is supplied, the result falls back to VerticalWrapMode.Truncate, so the output is always
 * overwritten.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetVerticalOverflow : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<VerticalWrapMode> result = new OutputPort<VerticalWrapMode>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.verticalOverflow;
            else result.Value = VerticalWrapMode.Truncate;
            SetAsDone();
        }
    }
}
