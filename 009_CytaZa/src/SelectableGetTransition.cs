/*
 * Reads which Selectable.Transition mode the Selectable from the selectable port uses and outputs
 * it on result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得 Selectable 的 transition。
    /// </summary>
    public sealed class SelectableGetTransition : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<Selectable.Transition> result = new OutputPort<Selectable.Transition>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // A missing Selectable reports Transition.None, the same value as a Selectable set up
            // with no transition, so None alone does not prove one was supplied.
            if (selectable != null)
            {
                result.Value = selectable.transition;
            }
            else
            {
                result.Value = Selectable.Transition.None;
            }

            SetAsDone();
        }
    }
}
