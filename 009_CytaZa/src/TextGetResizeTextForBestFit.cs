/*
 * Reads whether the given Text resizes its content for best fit and writes that flag to the result
 * port, then completes. A missing Text yields false.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetResizeTextForBestFit : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<bool> result = new OutputPort<bool>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.resizeTextForBestFit;
            else result.Value = false;
            SetAsDone();
        }
    }
}
