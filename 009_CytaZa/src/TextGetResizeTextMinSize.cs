/*
 * Reads the best-fit minimum font size of the given Text into the result port, then completes.
 * When no Text is supplied, the output is set to 0.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetResizeTextMinSize : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<int> result = new OutputPort<int>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.resizeTextMinSize;
            else result.Value = 0;
            SetAsDone();
        }
    }
}
