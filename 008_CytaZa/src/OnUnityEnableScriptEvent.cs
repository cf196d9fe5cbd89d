namespace CytaZa
{
	/// <summary>
	/// A script event for the OnEnable Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Enable", "This event occurs whenever this component has its OnEnable method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.OnEnable")]
	sealed class OnUnityEnableScriptEvent : ScriptEvent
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
