namespace CytaZa
{
	/// <summary>
	/// A script event for the OnDrawGizmos Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Draw Gizmos", "This event occurs whenever this component has its OnDrawGizmos method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.OnDrawGizmos")]
	sealed class OnUnityDrawGizmosScriptEvent : ScriptEvent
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
