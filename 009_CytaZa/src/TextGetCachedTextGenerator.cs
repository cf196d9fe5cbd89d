/*
 * Publishes the cached text generator of the given Text on the result port, then completes. A
 * missing Text writes null, so downstream readers must handle that case.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetCachedTextGenerator : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<TextGenerator> result = new OutputPort<TextGenerator>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.cachedTextGenerator;
            else result.Value = null;
            SetAsDone();
        }
    }
}
