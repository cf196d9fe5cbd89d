using System.Collections.Generic;
using CytaZa;

namespace Nfc.ScriptingNodes
{
    /// <summary>
    /// The node's declaration and ports; the behaviour is in NfcScanScriptEvent.cs.
    /// </summary>
    [ScriptNode("Events/Nfc/Nfc Scan Event", "An event that occurs when a NFC tag has been scanned.")]
    public partial class NfcScanScriptEvent
    {
        [ScriptPort("useQueue", "If a queue should be used for scan events, to make sure none is missed.")]
        private InputPort<bool> useQueue = new InputPort<bool>(true);

        [ScriptPort("bytes", "The data of the scanned record.")]
        private OutputPort<byte[]> bytes = new OutputPort<byte[]>();
        [ScriptPort("version", "The version of the scanned record.")]
        private OutputPort<Version> version = new OutputPort<Version>();

        /// <summary>
        /// Written by OnNfcTagScanned and read by Update, so it is always accessed under its own lock.
        /// </summary>
        private Queue<NfcRecord> recordQueue;
    }
}
