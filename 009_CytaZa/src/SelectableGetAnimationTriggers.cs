/*
 * Reads the animationTriggers of the Selectable on the selectable port and sends them out on
 * result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得 Selectable 的 animationTriggers。
    /// </summary>
    public sealed class SelectableGetAnimationTriggers : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<AnimationTriggers> result = new OutputPort<AnimationTriggers>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // AnimationTriggers is a class, so a missing Selectable emits null, and consumers must
            // check for null before reading trigger names.
            if (selectable != null)
            {
                result.Value = selectable.animationTriggers;
            }
            else
            {
                result.Value = null;
            }

            SetAsDone();
        }
    }
}
