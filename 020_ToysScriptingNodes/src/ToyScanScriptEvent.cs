using System.Collections.Generic;
using CytaZa;

namespace Toys.ScriptingNodes
{
	/// <summary>
	/// OldClassFullName lets scripts saved under the former type name still load as this node.
	/// </summary>
	[ScriptNode("Events/Toys/Toy Scan Event", "An event that occurs when a NFC chip has been scanned.", OldClassFullName = "Nfc.ScriptingNodes.ToyScanScriptEvent")]
	public sealed class ToyScanScriptEvent : ScriptEvent, IToyEventReceiver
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



		[ScriptPort("useQueue", "If a queue should be used for scan events, to make sure none is missed.")]
		private InputPort<bool> useQueue = new InputPort<bool>(true);



		[AllowNull]
		[ScriptPort("enabledVar", "A variable that controls if this event is enabled or not.")]
		private InputPort<ScriptVariable<bool>> enabledVar = new InputPort<ScriptVariable<bool>>();
		/// <summary>
		/// A null or empty filter accepts every toy type.
		/// </summary>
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
		/// Written by OnToyRead and read by Update, so it is always accessed under its own lock.
		/// </summary>
		private Queue<ToyEventData> scanQueue = new Queue<ToyEventData>();



		public ToyScanScriptEvent()
		{
			enabledVar.AllowBindings = false;
		}



		protected override void OnInit(bool stage)
		{
			if (stage)
			{
				// Subscription happens only at stage init, after the queue is emptied so stale
				// reads are not replayed.
				lock (scanQueue)
					scanQueue.Clear();

				ToyEventManager.SubscribeReadEvents(this);
			}

			base.OnInit(stage);
		}
		protected override void OnDeinit(bool stage)
		{
			if (stage)
			{
				// Unsubscribing first keeps a late read from remaining queued after deinit.
				ToyEventManager.UnsubscribeReadEvents(this);

				lock (scanQueue)
					scanQueue.Clear();
			}

			base.OnDeinit(stage);
		}

		public override void Update(float dt)
		{
			// Only proceed if we're not busy...
			if (IsBusy)
				return;

			// Check the scan queue for results...
			ToyEventData eventData = default(ToyEventData);
			lock (scanQueue)
			{
				// Only one read is handled per frame, and only while not busy.
				if (scanQueue.Count > 0)
				{
					eventData = scanQueue.Dequeue();

					// If we reach here, we have an event ready to go :)
					toyType.Value = eventData.type;
					toyCode.Value = eventData.code;
					OnEventOccured();
				}
				else
				{
					// Nothing to handle...
					return;
				}
			}
		}



		/// <summary>
		/// When useQueue is false, a read is dropped while busy and otherwise replaces pending
		/// reads. A null enable variable counts as enabled. Toys filtered out or rejected are not
		/// consumed, so other receivers still see them.
		/// </summary>
		public void OnToyRead(ToyEventData toyData, out bool consumeEvent)
		{
			bool useq = useQueue.GetValue();

			if (!useq)
			{
				// Currently busy handling a previous event, just ignore.
				if (IsBusy)
				{
					consumeEvent = false;
					return;
				}
			}

			// Check if this event is currently enabled or not...
			ScriptVariable<bool> evar = enabledVar.GetValue();
			if (evar == null || evar.Value == true)
			{
				// Check if we're supposed to handle this toy or ignore it...
				if (ContainsToy(toyData.type))
				{
					// Add event to queue
					lock (scanQueue)
					{
						if (!useq)
						{
							// Clear any other items in the queue, only handle latest if not using queue.
							scanQueue.Clear();
						}

						scanQueue.Enqueue(toyData);
					}

					consumeEvent = consumeEvents.GetValue();
					return;
				}
			}

			consumeEvent = false;
		}

		/// <summary>
		/// For example, with a filter of {A, B}, toy A passes and toy C does not; with no filter,
		/// every toy passes.
		/// </summary>
		private bool ContainsToy(ToyType toyType)
		{
			ToyType[] types = filterToys.GetValue();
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
	} // ToyScanScriptEvent
} // Toys.ScriptingNodes
