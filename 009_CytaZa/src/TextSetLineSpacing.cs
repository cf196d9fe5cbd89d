/*
 * Assigns the line spacing input to the given Text, then marks the action done. When no Text is
 * supplied, nothing is assigned and the spacing input is not read.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextSetLineSpacing : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public InputPort<float> lineSpacing = new InputPort<float>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) target.lineSpacing = lineSpacing.GetValue();
            SetAsDone();
        }
    }
}
