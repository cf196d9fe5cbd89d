/*
 * Assigns the Navigation struct from the navigation port to the navigation of the Selectable on
 * the selectable port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 Selectable 的 navigation。
    /// </summary>
    public sealed class SelectableSetNavigation : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Navigation> navigation = new InputPort<Navigation>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // The struct replaces the whole navigation setup, mode and explicit neighbours alike,
            // in a single write.
            if (selectable != null)
            {
                selectable.navigation = navigation.GetValue();
            }

            SetAsDone();
        }
    }
}
