/*
 * Reads the alignment of the given Text into the result port, then completes. When no Text is
 * supplied, the result is set to UpperLeft rather than left unchanged.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetAlignment : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<TextAnchor> result = new OutputPort<TextAnchor>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.alignment;
            else result.Value =  TextAnchor.UpperLeft;
            SetAsDone();
        }
    }
}
