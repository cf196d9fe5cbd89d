/*
 * On each Invoke, publishes Unity's fixed timestep interval as deltaTime and fires the event's
 * trigger.
 */
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// A script event for the fixedUpdate Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Fixed Update", "This event occurs whenever this component has its FixedUpdate method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.FixedUpdate")]
	sealed class OnUnityFixedUpdateScriptEvent : ScriptEvent
	{
		[ScriptPort("deltaTime", "The delta time (in seconds).")]
		private OutputPort<float> deltaTime = new OutputPort<float>();

		internal void Invoke()
		{
			// Time.fixedDeltaTime is the configured fixed step length, not the time measured since
			// the last call.
			this.deltaTime.Value = Time.fixedDeltaTime;

			// Occur event.
			this.OnEventOccured();
		}
	}
}
