namespace CytaZa
{
	/// <summary>
	/// An event that occurs on level loading.
	/// </summary>
	[ScriptNode("Events/Unity/Level Loaded", "An event that occurs on the initialization of the stage.", AllowInFunctions = false)]
	sealed class LevelLoadedScriptEvent : ScriptEvent
	{
		public override float NodeWidth { get { return 150; } }

		[ScriptPort("levelIndex", "The loaded level index.")]
		private OutputPort<int> levelIndex = new OutputPort<int>();
		
		internal void OnLevelLoaded(int index)
		{
			// The index is stored before firing. If the event is busy, it is overwritten without a
			// trigger.
			this.levelIndex.Value = index;

			// Call event to occur.
			this.OnEventOccured();
		}
	}
}
