/*
 * Asks the given Text to calculate its vertical layout input, skipping the call when no Text is
 * supplied. The action is marked done in either case.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextCallCalculateLayoutInputVertical : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) target.CalculateLayoutInputVertical();
            SetAsDone();
        }
    }
}
