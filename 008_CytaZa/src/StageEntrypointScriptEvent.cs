namespace CytaZa
{
	/// <summary>
	/// An event that runs on stage entry.
	/// </summary>
	[ScriptNode("Events/Entrypoint/Stage Entrypoint", "An event that occurs on the initialization of the stage.", AllowInFunctions = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne)]
	sealed class StageEntrypointScriptEvent : ScriptEvent
	{
		public override float NodeWidth { get { return 150; } }

		/// <summary>
		/// Runs on the given executor rather than the linked one.
		/// </summary>
		internal void OnStageInitialized(IScriptExecutor executor)
		{
			// Call event to occur.
			this.OnEventOccured(executor);
		}
	}
}
