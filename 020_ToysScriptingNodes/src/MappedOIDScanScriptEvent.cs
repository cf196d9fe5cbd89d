using System.Collections.Generic;
using CytaZa;

namespace Toys.ScriptingNodes
{
	/// <summary>
	/// Fires only for scans already translated to a mapped ID; raw OID callbacks are ignored.
	/// </summary>
	[ScriptNode("Events/Toys/Mapped OID Scan Event", "An event that occurs when a OID has been scanned through a visual scanner and mapped to our ID.")]
	public sealed class MappedOIDScanScriptEvent : ScriptEvent, IOIDEventReceiver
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

		[ScriptPort("consumeEvents", "If scan events are consumed when handled.")]
		private InputPort<bool> consumeEvents = new InputPort<bool>(true);



		[ScriptPort("mappedID", "The mapped ID.")]
		private OutputPort<uint> mappedID = new OutputPort<uint>();



		/// <summary>
		/// Shared between the scan callback and Update, so it is always accessed under its own
		/// lock.
		/// </summary>
		private Queue<uint> scanQueue = new Queue<uint>();



		public MappedOIDScanScriptEvent()
		{
			enabledVar.AllowBindings = false;
		}



		protected override void OnInit(bool stage)
		{
			if (stage)
			{
				// Subscription happens only at stage init, after the queue is emptied so stale IDs
				// are not replayed.
				lock (scanQueue)
					scanQueue.Clear();

				OIDScanEventManager.SubscribeReadEvents(this);
			}

			base.OnInit(stage);
		}
		protected override void OnDeinit(bool stage)
		{
			if (stage)
			{
				// Unsubscribing first keeps a late scan from remaining queued after deinit.
				OIDScanEventManager.UnsubscribeReadEvents(this);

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
			uint eventData = default(uint);
			lock (scanQueue)
			{
				// Only one mapped ID is handled per frame, and only while not busy.
				if (scanQueue.Count > 0)
				{
					eventData = scanQueue.Dequeue();

					// If we reach here, we have an event ready to go :)
					mappedID.Value = eventData;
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
		/// Declines raw scans without consuming them, so other receivers still get them.
		/// </summary>
		public void OnOIDScanned(OIDEventData oidData, out bool consumeEvent)
		{
			// Ignore raw OIDs...
			consumeEvent = false;
		}

		/// <summary>
		/// When useQueue is false, a scan is dropped while busy and otherwise replaces pending IDs.
		/// A null enable variable counts as enabled, and rejected scans are never consumed.
		/// </summary>
		public void OnMappedOIDScan(uint mappedID, out bool consumeEvent)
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
				// Add event to queue
				lock (scanQueue)
				{
					if (!useq)
					{
						// Clear any other items in the queue, only handle latest if not using queue.
						scanQueue.Clear();
					}

					scanQueue.Enqueue(mappedID);
				}

				consumeEvent = consumeEvents.GetValue();
				return;
			}

			consumeEvent = false;
		}
	} // MappedOIDScanScriptEvent
} // Toys.ScriptingNodes
