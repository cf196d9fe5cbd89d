/*
 * Converts the anchor input to a pivot with the static Text.GetTextAnchorPivot, so no Text
 * component is needed. It writes that pivot to the result port and then completes.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextCallGetTextAnchorPivot : ScriptAction
    {
        public InputPort<TextAnchor> anchor = new InputPort<TextAnchor>();
        public OutputPort<Vector2> result = new OutputPort<Vector2>();

        protected override void OnExecuted()
        {
            var anchorValue = anchor.GetValue();
            var pivot = Text.GetTextAnchorPivot(anchorValue);
            result.Value = pivot;
            SetAsDone();
        }
    }
}
