/*
 * Starts a function's execution: OnExecuteFunction stores the caller's callstack with this entry
 * pushed on top, then fires the trigger with the caller's callstack.
 */
namespace CytaZa
{
	/// <summary>
	/// An event that runs on function entry.
	/// </summary>
	[ScriptNode("Events/Entrypoint/Function Entrypoint", "The entrypoint for a function.", AllowInStages = false, Flags = ScriptNode.NodeFlags.AllowOnlyOne)]
	sealed class FunctionEntryScriptEvent : ScriptEvent
	{
		public override float NodeWidth { get { return 150; } }

		/// <summary>
		/// Owned by this node and overwritten on each call.
		/// </summary>
		internal ScriptCallstack callstack = new ScriptCallstack();

		internal void OnExecuteFunction(IScriptExecutor executor, ScriptCallstack callstack)
		{
			this.callstack.Copy(callstack);
			this.callstack.Push(this);

			// Occur event.
			this.OnEventOccured(executor, callstack);
		}
	}
}
