/*
 * Outputs the animator of the Selectable from the selectable port on result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得 Selectable 的 animator。
    /// </summary>
    public sealed class SelectableGetAnimator : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<Animator> result = new OutputPort<Animator>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // Result is null both for a missing Selectable and for one with no Animator, so a null
            // does not say which case occurred.
            if (selectable != null)
            {
                result.Value = selectable.animator;
            }
            else
            {
                result.Value = null;
            }

            SetAsDone();
        }
    }
}
