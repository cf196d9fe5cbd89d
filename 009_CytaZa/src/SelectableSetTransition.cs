/*
 * Copies the transition input onto the given Selectable, then marks the action done. A null target
 * skips the assignment, and the transition input is not read.
 */
namespace CytaZa
{
    using UnityEngine.UI;

    public sealed class SelectableSetTransition : ScriptAction
    {
        public InputPort<Selectable> selectable = new InputPort<Selectable>();
        public InputPort<Selectable.Transition> transition = new InputPort<Selectable.Transition>();

        protected override void OnExecuted()
        {
            var target = selectable.GetValue();
            if (target != null) target.transition = transition.GetValue();
            SetAsDone();
        }
    }
}
