/*
 * Publishes the 2D collider it is given as other, then fires the trigger so connected actions can
 * act on it.
 */
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// A script event for the OnTriggerStay2D Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Trigger Stay 2D", "This event occurs whenever this component has its OnTriggerStay2D method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.OnTriggerStay2D")]
	sealed class OnUnityTriggerStay2DScriptEvent : ScriptEvent
	{
		[ScriptPort("other", "The other collider.")]
		private OutputPort<Collider2D> other = new OutputPort<Collider2D>();

		internal void Invoke(Collider2D other)
		{
			// Set before firing so actions started by this call see this collider.
			this.other.Value = other;

			// Occur event.
			this.OnEventOccured();
		}
	}
}
