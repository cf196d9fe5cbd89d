/*
 * Replaces the animationTriggers of the Selectable on the selectable port with the
 * AnimationTriggers object from the animationTriggers port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 Selectable 的 AnimationTriggers。
    /// </summary>
    public sealed class SelectableSetAnimationTriggers : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<AnimationTriggers> animationTriggers = new InputPort<AnimationTriggers>();
        
        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // Only the Selectable is checked, so a null AnimationTriggers from the port is
            // assigned unchecked.
            if (selectable != null)
            {
                selectable.animationTriggers = animationTriggers.GetValue();
            }

            SetAsDone();

        }
    }
}
