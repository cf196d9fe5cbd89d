/*
 * Writes the main texture of the given Text to the result port, then marks the action done. When
 * no Text is supplied, the output is set to null.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetMainTexture : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<Texture> result = new OutputPort<Texture>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.mainTexture;
            else result.Value = null;
            SetAsDone();
        }
    }
}
