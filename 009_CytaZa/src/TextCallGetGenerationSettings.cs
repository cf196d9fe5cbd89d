/*
 * Builds text generation settings for the given Text at the requested extents, publishes them on
 * the result port, and then completes. The extents input is read even when no Text is supplied.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextCallGetGenerationSettings : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public InputPort<Vector2> extents = new InputPort<Vector2>();
        public OutputPort<TextGenerationSettings> result = new OutputPort<TextGenerationSettings>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            var size = extents.GetValue();
            if (target != null)
            {
                var settings = target.GetGenerationSettings(size);
                result.Value = settings;
            }
            else
            {
                // With no Text, a default-constructed settings struct is written, so the output
                // does not keep a value from an earlier execution.
                result.Value = new TextGenerationSettings();
            }
            SetAsDone();
        }
    }
}
