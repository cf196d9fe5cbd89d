namespace CytaZa
{
	/// <summary>
	/// A script event for the OnAwake Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Awake", "This event occurs whenever this component has its Awake method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.Awake")]
	sealed class OnUnityAwakeScriptEvent : ScriptEvent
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
