/*
 * On each Invoke, publishes Unity's frame delta time as deltaTime and fires the trigger for
 * connected actions.
 */
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// A script event for the OnLateUpdate Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Late Update", "This event occurs whenever this component has its LateUpdate method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.LateUpdate")]
	sealed class OnUnityLateUpdateScriptEvent : ScriptEvent
	{
		[ScriptPort("deltaTime", "The delta time (in seconds).")]
		private OutputPort<float> deltaTime = new OutputPort<float>();

		internal void Invoke()
		{
			// Read at call time, giving the seconds between the previous frame and the current
			// one.
			this.deltaTime.Value = Time.deltaTime;

			// Occur event.
			this.OnEventOccured();
		}
	}
}
