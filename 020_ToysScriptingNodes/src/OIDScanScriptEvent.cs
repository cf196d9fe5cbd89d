using System.Collections.Generic;
using CytaZa;

namespace Toys.ScriptingNodes
{
	/// <summary>
	/// Fires for raw OID scans, carrying both type and value; mapped-ID callbacks are ignored.
	/// </summary>
	[ScriptNode("Events/Toys/OID Scan Event", "An event that occurs when a OID has been scanned through a visual scanner.")]
	public sealed class OIDScanScriptEvent : ScriptEvent, IOIDEventReceiver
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



		[ScriptPort("oidType", "The type of OID scanned.")]
		private OutputPort<OIDTypes> oidType = new OutputPort<OIDTypes>();
		[ScriptPort("oid", "The OID.")]
		private OutputPort<uint> oid = new OutputPort<uint>();



		/// <summary>
		/// Shared between the scan callback and Update, so it is always accessed under its own
		/// lock.
		/// </summary>
		private Queue<OIDEventData> scanQueue = new Queue<OIDEventData>();



		public OIDScanScriptEvent()
		{
			enabledVar.AllowBindings = false;
		}



		protected override void OnInit(bool stage)
		{
			if (stage)
			{
				// Subscription happens only at stage init, after the queue is emptied so stale
				// scans are not replayed.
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
			OIDEventData eventData = default(OIDEventData);
			lock (scanQueue)
			{
				// Only one scan is handled per frame, and only while not busy.
				if (scanQueue.Count > 0)
				{
					eventData = scanQueue.Dequeue();

					// If we reach here, we have an event ready to go :)
					oidType.Value = eventData.type;
					oid.Value = eventData.oid;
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
		/// When useQueue is false, a scan is dropped while busy and otherwise replaces pending
		/// scans. A null enable variable counts as enabled, and rejected scans are never consumed.
		/// </summary>
		public void OnOIDScanned(OIDEventData oidData, out bool consumeEvent)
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

					scanQueue.Enqueue(oidData);
				}

				consumeEvent = consumeEvents.GetValue();
				return;
			}

			consumeEvent = false;
		}

		/// <summary>
		/// Declines mapped scans without consuming them, so mapped-scan receivers still get them.
		/// </summary>
		public void OnMappedOIDScan(uint mappedID, out bool consumeEvent)
		{
			// Ignore mapped OIDs...
			consumeEvent = false;
		}
	} // OIDScanScriptEvent
} // Toys.ScriptingNodes
