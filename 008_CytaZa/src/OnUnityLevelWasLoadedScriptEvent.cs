/*
 * Publishes the level index it is given on the level output, then fires the trigger so connected
 * actions can read it.
 */
namespace CytaZa
{
	/// <summary>
	/// A script event for the OnLevelWasLoaded Unity event.
	/// </summary>
	[ScriptNode("Events/Unity/Component/On Unity Level Was Loaded", "This event occurs whenever this component has its OnLevelWasLoaded method called.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne, UnityDocsFunction = "MonoBehaviour.OnLevelWasLoaded")]
	sealed class OnUnityLevelWasLoadedScriptEvent : ScriptEvent
	{
		[ScriptPort("level", "The index of the loaded level.")]
		private OutputPort<int> level = new OutputPort<int>();

		internal void Invoke(int level)
		{
			// Written first so triggered actions read this call's index.
			this.level.Value = level;

			// Occur event.
			this.OnEventOccured();
		}
	}
}
