/*
 * Reads the pixels-per-unit value of the given Text into the result port, then marks the action
 * done. When no Text is supplied, the output is set to 0.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetPixelsPerUnit : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<float> result = new OutputPort<float>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.pixelsPerUnit;
            else result.Value = 0;
            SetAsDone();
        }
    }
}
