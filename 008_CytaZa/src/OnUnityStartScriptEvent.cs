namespace CytaZa
{
	/// <summary>
	/// A script event for the OnStart Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Start", "This event occurs whenever this component has its Start method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.Start")]
	sealed class OnUnityStartScriptEvent : ScriptEvent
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
