/*
 * Publishes the layout-specific cached text generator of the given Text on the result port, then
 * completes. A missing Text writes null, so consumers must check for it.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetCachedTextGeneratorForLayout : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<TextGenerator> result = new OutputPort<TextGenerator>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.cachedTextGeneratorForLayout;
            else result.Value = null;
            SetAsDone();
        }
    }
}
