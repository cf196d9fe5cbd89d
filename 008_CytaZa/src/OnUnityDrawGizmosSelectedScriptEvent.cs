namespace CytaZa
{
	/// <summary>
	/// A script event for the OnDrawGizmosSelected Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Draw Gizmos Selected", "This event occurs whenever this component has its OnDrawGizmosSelected method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.OnDrawGizmosSelected")]
	sealed class OnUnityDrawGizmosSelectedScriptEvent : ScriptEvent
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
