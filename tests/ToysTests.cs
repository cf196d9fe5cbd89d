/*
 * Drives the Toys event managers with keyboard scanner lines and with pen and coordinate data
 * broadcast straight through CommunicationHelper, as RenroFen's devices report them. One Receiver
 * subscribes to whichever managers a test needs and records every event as text, and its Consume
 * flag decides whether each event is marked consumed. Dispose unsubscribes it from all four
 * managers and clears the mapped OIDs, since those managers keep subscribers and mappings between
 * tests. Later tests cover debug toys, type-name conversion under two cultures and the Toys script
 * nodes.
 */
using System.Collections.Generic;
using System.Linq;
using CalmCentral;
using RenroFen;
using Toys;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Tags typed on the keyboard scanner and pen data handed to RenroFen, as its devices report them.</summary>
    public class ToysTests : BleScene
    {
        /// <summary>
        /// Every handler appends a short text to Got and answers with Consume; channel messages go
        /// to Heard as "id:args".
        /// </summary>
        class Receiver : IToyEventReceiver, IOIDEventReceiver, ILetterTraceEventReceiver, ICoordinateEventReceiver, IComChannelListener
        {
            public readonly List<string> Got = new List<string>();
            public readonly List<string> Heard = new List<string>();
            public bool Consume = true;
            public string ReceiverName { get { return "test"; } }
            public void OnToyRead(ToyEventData d, out bool c) { Got.Add(d.type + "/" + d.source); c = Consume; }
            public void OnOIDScanned(OIDEventData d, out bool c) { Got.Add("oid " + d.oid); c = Consume; }
            public void OnMappedOIDScan(uint id, out bool c) { Got.Add("mapped " + id); c = Consume; }
            public void OnLetterTraced(LetterTraceEventData d, out bool c) { Got.Add(d.letterChar + " " + d.areaIndex); c = Consume; }
            public void OnCoordinateScanned(CoordinateEventData d, out bool c) { Got.Add(d.x + "," + d.y); c = Consume; }
            public void OnComMessageReceived(ComChannel ch, ComUser from, int id, object[] args) { Heard.Add(id + ":" + string.Join(",", args)); }
            public void OnComMessageReceived(ComChannel ch, ComUser from, string name, object[] args) { }
        }

        readonly Receiver receiver = new Receiver();

        public override void Dispose()
        {
            ToyEventManager.UnsubscribeReadEvents(receiver);
            OIDScanEventManager.UnsubscribeReadEvents(receiver);
            LetterTracingManager.UnsubscribeReadEvents(receiver);
            CoordinateEventManager.UnsubscribeReadEvents(receiver);
            OIDScanEventManager.ClearMappedOIDs();
            base.Dispose();
        }

        /// <summary>
        /// Sends the OID as three big-endian bytes and runs a frame: Pen(1003) sends 0x00, 0x03,
        /// 0xEB; bits above the lowest 24 are dropped.
        /// </summary>
        static void Pen(uint oid) { CommunicationHelper.BroadcastBLEData(DeviceDataType.RalvonexPen, new[] { (byte)(oid >> 16), (byte)(oid >> 8), (byte)oid }); Frames(1); }
        static void PenAt(params byte[] xy) { CommunicationHelper.BroadcastBLEData(DeviceDataType.PenCoordinates, xy); Frames(1); }

        [Fact]
        public void TagScanGivesToyTypeFromDatabaseElseLegacyLetter()
        {
            Start(RuntimePlatform.LinuxPlayer);
            ToyEventManager.SubscribeReadEvents(receiver);
            Frames(1);
            Type("08FF01040101000001");                 // 0x101: LETTER_A in the offline chunk
            Type("08FF01040104004002");                 // 0x40000401: LETTER_B, stored with the legacy bits
            Type("08FF01041B05000003");                 // unknown, code "8...": ACTION_GREEN
            Type("08FF01041D05000004");                 // unknown, code "9...": LETTER_O
            Type("08FF01040705000005");                 // unknown, code "3...": no toy, dropped
            Type("10FF020C0100070040E20100000000A406"); // V2: type 7 (LETTER_G), code 123456
            // All six lines are broadcast on NFC, but the one with no toy gives no toy event, so
            // Got holds five entries.
            Assert.Equal(6, Messages.Count);
            Assert.Equal(new[] { "LETTER_A/RalvonexNFCv1", "LETTER_B/RalvonexNFCv1", "ACTION_GREEN/RalvonexNFCv1", "LETTER_O/RalvonexNFCv1", "LETTER_G/RalvonexNFCv2" }, receiver.Got);
        }

        [Fact]
        public void PenScansGoToToysOidsMappingLettersAndCoordinates()
        {
            // No Start here: the data is broadcast directly and reaches the managers subscribed
            // below.
            OIDScanEventManager.SubscribeReadEvents(receiver);
            LetterTracingManager.SubscribeReadEvents(receiver);
            CoordinateEventManager.SubscribeReadEvents(receiver);
            ToyEventManager.SubscribeReadEvents(receiver);
            // OIDs 1000 to 1009 map to IDs counted from 50, so 1005 becomes 55.
            OIDScanEventManager.RegisterMappedOIDRegion(OIDTypes.RalvonexPen, 1000, 1009, 50);
            Frames(1);
            // With Consume on, 203 gives a toy, 1003 reaches only the OID receiver and 590 records
            // nothing; once Consume is off, 1005 reaches the OID receiver and then the mapped
            // receiver too.
            Pen(203);
            Pen(1003);
            Pen(415);
            Pen(590);
            PenAt(0, 1, 0, 0, 1, 0xC0);
            receiver.Consume = false;
            Pen(1005);
            Assert.Equal(new[] { "LETTER_C/RalvonexPen", "oid 1003", "c 2", "2,3.5", "oid 1005", "mapped 55" }, receiver.Got);
        }

        [Fact]
        public void UnconsumedCoordinatesGoToTheCoordinateChannel()
        {
            CoordinateEventManager.SubscribeReadEvents(receiver);
            receiver.Consume = false;
            // Listens on the coordinate channel to hear what the manager passes on when no
            // subscriber consumes the event.
            ComUser user = Communicator.RegisterUser("ToysTest", receiver);
            Communicator.ListenToChannel(user, "com.galdevel.Toys.CoordinateData");
            Frames(1);
            PenAt(0, 0, 128, 0, 1, 0);
            Communicator.UnregisterUser(user);
            Assert.Equal(new[] { "1,2" }, receiver.Got);
            // The same point arrives on the channel as message 0 with the coordinates 1 and 2 as
            // its arguments.
            Assert.Equal(new[] { "0:1,2" }, receiver.Heard);
        }

        [Fact]
        public void DebugToyIsFoundAndTypeNamesConvert()
        {
            Assert.True(DebugAPI.RegisterDebugToy(ToyType.MIMI, 0x00000555u));
            // A second registration for an already registered code returns false and keeps the
            // first type.
            Assert.False(DebugAPI.RegisterDebugToy(ToyType.PUNK, 0x00000555u));
            Assert.Equal(ToyType.MIMI, Toys.ToyDatabase.GetToy(0x00000555u));
            Assert.Equal("letter_a", ToyTypeUtility.ToyTypeString(ToyType.LETTER_A));
            Assert.Equal(ToyType.ACTION_RED, ToyTypeUtility.StringToyType("action_red"));
            Assert.Throws<System.ArgumentException>(() => ToyTypeUtility.StringToyType("nothing"));
        }

        [Fact]
        public void TypeNamesConvertUnderATurkishCulture()
        {
            // Turkish culture lowercases "I" to a dotless i and uppercases "i" to a dotted I, so a
            // culture-sensitive conversion would miss LETTER_I; finally restores the culture for
            // later tests.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("tr-TR");
                Assert.Equal(ToyType.LETTER_I, ToyTypeUtility.StringToyType("letter_i"));
                Assert.Equal("letter_i", ToyTypeUtility.ToyTypeString(ToyType.LETTER_I));
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void ToyNodesFireOnScansAndActOnMappings()
        {
            const string N = "Toys.ScriptingNodes.";
            // The stage start registers 1000 to 1009 from mapped ID 50 and OID 777 as 9, waits for
            // a toy scan, logs "waited" and clears all mappings; events 10 to 17 log each toy
            // type, OID, mapped ID and traced letter, the toy and OID events passing their events
            // on.
            string script = "<script>\n<stage index=0 name=\"Toys\">\n" +
                Node(1, "CytaZa.StageEntrypointScriptEvent", "'onEvent':'2'") +
                Node(2, N + "RegisterMappedOIDRangeScriptAction", "'oidType':RalvonexPen", "'oidStart':1000", "'oidEnd':1009", "'mappedIDStart':50", "'onFinished':'3'") +
                Node(3, N + "RegisterMappedOIDScriptAction", "'oidType':RalvonexPen", "'oid':777", "'mappedID':9", "'onFinished':'4'") +
                Node(4, N + "WaitForToyScanScriptAction", "'onFinished':'5'") +
                Print(5, "\"waited\"", 6) + Node(6, N + "ClearMappedOIDsScriptAction") +
                Node(10, N + "ToyScanScriptEvent", "'consumeEvents':false", "'onEvent':'11'") + Print(11, "link(10:toyType)") +
                Node(12, N + "OIDScanScriptEvent", "'consumeEvents':false", "'onEvent':'13'") + Print(13, "link(12:oid)") +
                Node(14, N + "MappedOIDScanScriptEvent", "'onEvent':'15'") + Print(15, "link(14:mappedID)") +
                Node(16, N + "LetterTracedScriptEvent", "'onEvent':'17'") + Print(17, "link(16:letterChar)") +
                "</stage>\n</script>\n";
            Start(RuntimePlatform.LinuxPlayer);
            GameObject go = new GameObject("toys");
            go.SetActive(false);
            Set(go.AddComponent<CytaZa.ScriptComponent>(), "script", new CytaZa.ScriptBrowser { scriptAsset = new TextAsset(script) { name = "toys" } });
            go.SetActive(true);
            Frames(3);
            // Startup log lines are dropped so only the output of the scans is compared.
            Log.Clear();
            Pen(1003);
            Pen(777);
            Pen(420);
            Type("08FF01040102000001");
            Frames(3);
            Pen(1004);
            Frames(2);
            // Trace: 1003 logs its OID and mapped 53, 777 its OID and 9, 420 the letter d, the
            // typed tag ACTION_RED and then "waited"; after the mappings are cleared 1004 logs
            // only its OID. Lines starting with BLE or NFC are left out.
            Assert.Equal(new[] { "1003", "53", "777", "9", "d", "ACTION_RED", "waited", "1004" }, Log.Where(l => !l.StartsWith("BLE ") && !l.StartsWith("NFC ")));
        }
    }
}
