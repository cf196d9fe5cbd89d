/*
 * Reads the preferred layout height of the given Text into the result port, then completes. When
 * no Text is supplied, 0 is written so the output is refreshed.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetPreferredHeight : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<float> result = new OutputPort<float>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.preferredHeight;
            else result.Value = 0;
            SetAsDone();
        }
    }
}
