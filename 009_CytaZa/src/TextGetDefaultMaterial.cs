/*
 * Writes the default material of the given Text to the result port and then completes the action.
 * When no Text is supplied, the output is set to null.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextGetDefaultMaterial : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();
        public OutputPort<Material> result = new OutputPort<Material>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) result.Value = target.defaultMaterial;
            else result.Value = null;
            SetAsDone();
        }
    }
}
