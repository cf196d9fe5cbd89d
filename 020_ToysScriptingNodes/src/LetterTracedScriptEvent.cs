/*
 * Turns letter-trace callbacks into script events. While subscribed, OnLetterTraced queues each
 * accepted trace under a lock, and Update dequeues one trace whenever the node is not busy, copies
 * it to the output ports and fires the event. The subscription follows stage init and deinit, and
 * the queue is emptied at both points. With useQueue false, a trace that arrives while the node is
 * busy is dropped, and otherwise it replaces anything still queued, so only the latest trace is
 * handled.
 */
using System.Collections.Generic;
using CytaZa;

namespace Toys.ScriptingNodes
{
	[ScriptNode("Events/Toys/Letter Traced Event", "An event that occurs when a letter is being traced.")]
	public sealed class LetterTracedScriptEvent : ScriptEvent, ILetterTraceEventReceiver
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

		[AllowNull]
		[ScriptPort("consumeEvents", "If scan events are consumed when handled.")]
		private InputPort<bool> consumeEvents = new InputPort<bool>(true);

		

		[ScriptPort("letter", "The traced letter.")]
		private OutputPort<Letters> letter = new OutputPort<Letters>();
		[ScriptPort("letterChar", "The traced letter character.")]
		private OutputPort<char> letterChar = new OutputPort<char>();
		[ScriptPort("areaIndex", "The area index within the letter.")]
		private OutputPort<int> areaIndex = new OutputPort<int>();



		private Queue<LetterTraceEventData> scanQueue = new Queue<LetterTraceEventData>();



		public LetterTracedScriptEvent()
		{
			enabledVar.AllowBindings = false;
		}



		protected override void OnInit(bool stage)
		{
			if (stage)
			{
				// The queue is cleared before subscribing, so traces left over from an earlier
				// stage run are never fired.
				lock (scanQueue)
					scanQueue.Clear();

				LetterTracingManager.SubscribeReadEvents(this);
			}

			base.OnInit(stage);
		}
		protected override void OnDeinit(bool stage)
		{
			if (stage)
			{
				// The node unsubscribes before clearing, so a late callback cannot refill the
				// queue after it has been emptied.
				LetterTracingManager.UnsubscribeReadEvents(this);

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
			LetterTraceEventData eventData = default(LetterTraceEventData);
			lock (scanQueue)
			{
				if (scanQueue.Count > 0)
				{
					// Only one trace is taken per Update. With three traces queued, at least three
					// Updates are needed, each one after the node is no longer busy.
					eventData = scanQueue.Dequeue();

					// If we reach here, we have an event ready to go :)
					letter.Value = eventData.letter;
					letterChar.Value = eventData.letterChar;
					areaIndex.Value = eventData.areaIndex;
					// The output ports are set before the event fires, so connected nodes read
					// this trace's values.
					OnEventOccured();
				}
				else
				{
					// Nothing to handle...
					return;
				}
			}
		}



		public void OnLetterTraced(LetterTraceEventData traceData, out bool consumeEvent)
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
			// A null variable means the event is always enabled. A variable whose Value is false
			// rejects the trace, which is then reported as not consumed.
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

					scanQueue.Enqueue(traceData);
				}

				// The trace is consumed only when it was accepted and the consumeEvents port is
				// true, which is its default.
				consumeEvent = consumeEvents.GetValue();
				return;
			}

			consumeEvent = false;
		}
	} // LetterTracedScriptEvent
} // Toys.ScriptingNodes
