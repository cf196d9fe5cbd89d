/*
 * Holds the script until a toy of an accepted type is read. OnExecuted resets hasScanned and
 * subscribes to ToyEventManager. OnToyRead writes the toy's type and code to the outputs and sets
 * the flag, and the next Update sees it, unsubscribes and marks the action done. A null or empty
 * filter accepts every toy type.
 */
using CytaZa;

namespace Toys.ScriptingNodes
{
	[ScriptNode("Actions/Toys/Wait For Toy Scan", "Waits for a toy in a list to be scanned.")]
	public sealed class WaitForToyScanScriptAction : ScriptAction, IToyEventReceiver
	{
		public string ReceiverName
		{
			get
			{
				if (Stage.Script != null)
					return string.Format("{0} (NodeID: {1}) in stage {2}, script {3}", NodeName, ID, Stage.StageName, Stage.Script.ScriptName);
				else
					return string.Format("{0} (NodeID: {1}) in stage {2}, library {3}", NodeName, ID, Stage.StageName, Library.Name);
			}
		}



		[AllowNull]
		[ScriptPort("filterToys", "An array of toy types to filter. Ignores the rest.")]
		private ArrayInputPort<ToyType> filterToys = new ArrayInputPort<ToyType>();

		[ScriptPort("consumeEvents", "If scan events are consumed when handled.")]
		private InputPort<bool> consumeEvents = new InputPort<bool>(true);



		[ScriptPort("toyType", "The scanned toy type.")]
		private OutputPort<ToyType> toyType = new OutputPort<ToyType>();
		[ScriptPort("toyCode", "The toy code.")]
		private OutputPort<ulong> toyCode = new OutputPort<ulong>();



		/// <summary>
		/// This flag passes a read from OnToyRead to Update. It is reset on init, deinit and each
		/// execution, so an earlier read cannot end a new wait.
		/// </summary>
		private bool hasScanned = false;



		protected override void OnInit(bool stage)
		{
			hasScanned = false;

			base.OnInit(stage);
		}
		protected override void OnDeinit(bool stage)
		{
			// The node unsubscribes here whatever the stage flag is, which covers a deinit that
			// happens while it is still waiting.
			ToyEventManager.UnsubscribeReadEvents(this);
			hasScanned = false;

			base.OnDeinit(stage);
		}

		protected override void OnExecuted()
		{
			hasScanned = false;

			// Toy reads are received only while waiting.
			ToyEventManager.SubscribeReadEvents(this);
		}

		public override void Update(float dt)
		{
			// If something has been scanned...
			if (hasScanned)
			{
				// We're done!
				ToyEventManager.UnsubscribeReadEvents(this);
				// Unsubscribing first stops later reads from overwriting the outputs once the
				// action is done.
				SetAsDone();
			}
		}



		/// <summary>
		/// If several accepted reads arrive before the next Update, each one overwrites the
		/// outputs, so the last read wins.
		/// </summary>
		public void OnToyRead(ToyEventData toyData, out bool consumeEvent)
		{
			// Check if we're supposed to handle this toy or ignore it...
			if (ContainsToy(toyData.type))
			{
				// Register scanned toy/marker...
				toyType.Value = toyData.type;
				toyCode.Value = toyData.code;
				hasScanned = true;

				// Consume event?
				consumeEvent = consumeEvents.GetValue();
			}
			else
			{
				// Not something we're interested in...
				consumeEvent = false;
			}
		}

		private bool ContainsToy(ToyType toyType)
		{
			ToyType[] types = filterToys.GetValue();
			// For example, with a filter of [A, B], a read of type C returns false and is not
			// consumed.
			if (types != null && types.Length > 0)
			{
				for (int i = 0; i < types.Length; ++i)
				{
					if (types[i] == toyType)
						return true;
				}

				// No match...
				return false;
			}

			// Default is to allow for all toys...
			return true;
		}
	} // WaitForToyScanScriptAction
} // Toys.ScriptingNodes
