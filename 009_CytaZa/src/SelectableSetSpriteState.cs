/*
 * Writes the SpriteState from the spriteState port into the spriteState of the Selectable on the
 * selectable port.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa
{
    /// <summary>
    /// 設置 Selectable 的 spriteState。
    /// </summary>
    public sealed class SelectableSetSpriteState : ScriptAction
    {
        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<Selectable> selectable = new InputPort<Selectable>();

        /// <summary>
        /// [inputPort]
        /// </summary>
        public InputPort<SpriteState> spriteState = new InputPort<SpriteState>();

        protected override void OnExecuted()
        {
            Selectable selectable = this.selectable.GetValue();
            // The struct is assigned whole, so every state sprite is replaced together, null ones
            // included.
            if (selectable != null)
            {
                selectable.spriteState = spriteState.GetValue();
            }

            SetAsDone();
        }
    }
}
