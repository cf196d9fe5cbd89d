/*
 * Publishes the 3D collider it is given as other, then fires the trigger so connected actions can
 * act on it.
 */
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// A script event for the OnTriggerStay Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Trigger Stay", "This event occurs whenever this component has its OnTriggerStay method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.OnTriggerStay")]
	sealed class OnUnityTriggerStayScriptEvent : ScriptEvent
	{
		[ScriptPort("other", "The other collider.")]
		private OutputPort<Collider> other = new OutputPort<Collider>();

		internal void Invoke(Collider other)
		{
			// Set before firing so actions started by this call see this collider.
			this.other.Value = other;

			// Occur event.
			this.OnEventOccured();
		}
	}
}
