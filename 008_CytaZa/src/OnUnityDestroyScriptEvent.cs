namespace CytaZa
{
	/// <summary>
	/// A script event for the OnDestroy Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Destroy", "This event occurs whenever this component has its OnDestroy method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.OnDestroy")]
	sealed class OnUnityDestroyScriptEvent : ScriptEvent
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
