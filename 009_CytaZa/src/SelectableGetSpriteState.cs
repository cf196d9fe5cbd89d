/*
 * Passes the SpriteState of the Selectable from the selectable port out on result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 獲得 Selectable 的 spriteState。
    /// </summary>
    public sealed class SelectableGetSpriteState : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [outputPort]
        /// </summary>
        public OutputPort<SpriteState> result = new OutputPort<SpriteState>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // A missing Selectable yields default(SpriteState), whose sprite references are all
            // null, so it describes no state sprites at all.
            if (selectable != null)
            {
                result.Value = selectable.spriteState;
            }
            else
            {
                result.Value = default(SpriteState);
            }

            SetAsDone();
        }
    }
}
