/*
 * Passes the pause state it is given to the pauseStatus output, then fires the trigger so
 * connected actions can read it.
 */
namespace CytaZa
{
	/// <summary>
	/// A script event for the OnApplicationPause Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Application Pause", "This event occurs whenever this component has its OnApplicationPause method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.OnApplicationPause")]
	sealed class OnUnityApplicationPauseScriptEvent : ScriptEvent
	{
		[ScriptPort("pauseStatus", "The pause status. True = paused, False = unpaused.")]
		private OutputPort<bool> pauseStatus = new OutputPort<bool>();

		internal void Invoke(bool pauseStatus)
		{
			// Set before firing so actions started by this call see the new value.
			this.pauseStatus.Value = pauseStatus;

			// Occur event.
			this.OnEventOccured();
		}
	}
}
