/*
 * Buffers NFC tag reads from a subscribed callback and hands them to the script one per Update,
 * while the event is not busy, by copying the record's data and version to the outputs and raising
 * the event. The queue is locked on every access, and subscription spans OnInit to OnDeinit.
 */
using System.Collections.Generic;
using CytaZa;
using Nfc;
namespace Nfc.ScriptingNodes
{
    public partial class NfcScanScriptEvent : ScriptEvent
    {
        protected override void OnInit(bool stage)
        {
            if (stage)
            {
                lock (recordQueue)
                {
                    recordQueue.Clear();
                }
                Nfc.SubscribeReadEvents(OnNfcTagScanned);
            }
            base.OnInit(stage);
        }

        protected override void OnDeinit(bool stage)
        {
            if (stage)
            {
                // Unsubscribing before the clear means later reads no longer reach the queue.
                Nfc.UnsubscribeReadEvents(OnNfcTagScanned);
                lock (recordQueue)
                {
                    recordQueue.Clear();
                }
            }
            base.OnDeinit(stage);
        }

        public override void Update(float dt)
        {
            if (!IsBusy)
            {
                lock (recordQueue)
                {
                    // Only one record is released per Update; the rest wait for later updates.
                    if (recordQueue.Count > 0)
                    {
                        NfcRecord record = recordQueue.Dequeue();
                        bytes.Value = record.Data;
                        version.Value = record.Version;
                        OnEventOccured();
                    }
                }
            }
        }

        private void OnNfcTagScanned(NfcRecord record)
        {
            bool useQueueValue = useQueue.GetValue();
            // Without queueing, a read that arrives while the event is busy is dropped.
            if (!useQueueValue && IsBusy) 
                return;
            lock (recordQueue)
            {
                // Without queueing, only the newest read is kept and it replaces any pending one.
                if (!useQueueValue)
                    recordQueue.Clear();
                recordQueue.Enqueue(record);    
            }
        }

        public NfcScanScriptEvent()
        {
            // The ports are set where they are declared: ScriptEvent gathers them before this body runs.
            recordQueue = new Queue<NfcRecord>();
        }
    }
}
