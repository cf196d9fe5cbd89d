namespace CytaZa
{
	/// <summary>
	/// A script event for the OnDisable Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Disable", "This event occurs whenever this component has its OnDisable method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.OnDisable")]
	sealed class OnUnityDisableScriptEvent : ScriptEvent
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
