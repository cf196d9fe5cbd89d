/*
 * Tells the given Text that its font texture changed, doing nothing for a null Text. The action is
 * marked done afterwards in every case.
 */
namespace CytaZa
{
    using UnityEngine;
    using UnityEngine.UI;

    public sealed class TextCallFontTextureChanged : ScriptAction
    {
        public InputPort<Text> text = new InputPort<Text>();

        protected override void OnExecuted()
        {
            var target = text.GetValue();
            if (target != null) target.FontTextureChanged();
            SetAsDone();
        }
    }
}
