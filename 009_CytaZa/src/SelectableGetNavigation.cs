/*
 * Outputs the Navigation struct held in the navigation of the Selectable on the selectable port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得 Selectable 的 navigation。
    /// </summary>
    public sealed class SelectableGetNavigation : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<Navigation> result = new OutputPort<Navigation>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // With no Selectable, result gets default(Navigation), a struct with every field
            // zeroed and no neighbour references set.
            if (selectable != null)
            {
                result.Value = selectable.navigation;
            }
            else
            {
                result.Value = default(Navigation);
            }

            SetAsDone();
        }
    }
}
