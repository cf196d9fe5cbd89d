/*
 * Sets whether the given Text resizes its content for best fit from the boolean input, then
 * completes. A null Text skips the assignment, and the flag is not read.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextSetResizeTextForBestFit : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public InputPort<bool> resizeTextForBestFit = new InputPort<bool>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) target.resizeTextForBestFit = resizeTextForBestFit.GetValue();
            SetAsDone();
        }
    }
}
