/*
 * Passes the focus state it is given to the focusStatus output, then fires the trigger so
 * connected actions can read it.
 */
namespace CytaZa
{
	/// <summary>
	/// A script event for the OnApplicationFocus Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Application Focus", "This event occurs whenever this component has its OnApplicationFocus method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.OnApplicationFocus")]
	sealed class OnUnityApplicationFocusScriptEvent : ScriptEvent
	{
		[ScriptPort("focusStatus", "The focus status. True = focused, False = unfocused.")]
		private OutputPort<bool> focusStatus = new OutputPort<bool>();

		internal void Invoke(bool focusStatus)
		{
			// Set before firing so actions started by this call see the new value.
			this.focusStatus.Value = focusStatus;

			// Occur event.
			this.OnEventOccured();
		}
	}
}
