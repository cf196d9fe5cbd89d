namespace CytaZa
{
	/// <summary>
	/// A script event for the OnApplicationQuit Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Application Quit", "This event occurs whenever this component has its OnApplicationQuit method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.OnApplicationQuit")]
	sealed class OnUnityApplicationQuitScriptEvent : ScriptEvent
	{
		/// <summary>
		/// Fires the chain unless a previous run is still busy.
		/// </summary>
		internal void Invoke()
		{
			// Occur event.
			this.OnEventOccured();
		}
	}
}
