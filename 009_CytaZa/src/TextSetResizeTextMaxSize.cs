/*
 * Assigns the best-fit maximum font size input to the given Text, then marks the action done. A
 * null Text skips the assignment, and the size input is not read.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextSetResizeTextMaxSize : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public InputPort<int> resizeTextMaxSize = new InputPort<int>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) target.resizeTextMaxSize = resizeTextMaxSize.GetValue();
            SetAsDone();
        }
    }
}
