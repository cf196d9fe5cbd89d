/*
 * Runs the NFC system against reader and tag contents written to a temporary file named by the
 * PCSC_READERS environment variable, or by ANDROID_NFC for the Android path. StartNfc sets the
 * platform and invokes the non-public CreateImplementation through reflection. The tests then step
 * frames and check what arrives on the communicator's "NFC" channel, through SubscribeReadEvents
 * and ReadersUpdated, or in a script's scan event. In the test data, each line is a reader name,
 * optionally followed by a bar and the bytes on the tag it holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using CalmCentral;
using Nfc;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class NfcTests : Scene
    {
        // Pages 0-3 of a tag (UID, lock bytes, capability container), then the record from page 4.
        const string Head = "04 A1 B2 97 C3 D4 E5 F6 00 00 00 00 E1 10 12 00 ";
        const string V2Record = "01 00 02 01 39 30 00 00 00 00 00 53 00 00 00 00 00 00 00";   // toy type 258, code 12345
        /// <summary>
        /// Identical to V2Record except for one byte; no broadcast comes from a tag holding it.
        /// </summary>
        const string V2BadCheck = "01 00 02 01 39 30 00 00 00 00 00 54 00 00 00 00 00 00 00";
        const string V1Record = "12 34 56 78 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00";

        /// <summary>
        /// A fresh name for each test instance, so tests never share a readers file.
        /// </summary>
        readonly string readersFile = Path.Combine(Path.GetTempPath(), "nfc-readers-" + Guid.NewGuid().ToString("N"));

        class Listener : IComChannelListener
        {
            public readonly List<string> Received = new List<string>();
            /// <summary>
            /// Registers under a new random user name and listens on the "NFC" channel. Each
            /// numeric message is kept as its id, a colon and the comma-joined arguments.
            /// </summary>
            public Listener() { Communicator.ListenToChannel(Communicator.RegisterUser(Guid.NewGuid().ToString(), this), "NFC"); }
            public void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args)
            { Received.Add(messageID + ":" + string.Join(",", args)); }
            public void OnComMessageReceived(ComChannel channel, ComUser sender, string messageName, object[] args) { }
        }

        public NfcTests()
        {
            // Makes sure the static constructor has already run, so its own start-up cannot happen
            // later, inside a test, after PCSC_READERS points at this test's file.
            RuntimeHelpers.RunClassConstructor(typeof(Nfc.Nfc).TypeHandle);
            Player.Reset();
            Environment.SetEnvironmentVariable("PCSC_READERS", readersFile);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Restores the platform and removes the variable and the file, so the next test starts
            // without readers.
            Application.platform = RuntimePlatform.LinuxPlayer;
            Environment.SetEnvironmentVariable("PCSC_READERS", null);
            File.Delete(readersFile);
        }

        /// <summary>Starts the NFC system's implementation for the platform, as its static constructor does.</summary>
        static void StartNfc(RuntimePlatform platform)
        {
            Application.platform = platform;
            typeof(Nfc.Nfc).GetMethod("CreateImplementation", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        /// <summary>
        /// Rewriting the file replaces the whole reader state; the tests use it to plug readers in
        /// and out and to place or lift tags.
        /// </summary>
        void Readers(params string[] lines) { File.WriteAllLines(readersFile, lines); }

        [Fact]
        public void DesktopReadersBroadcastTheRecordOfEachValidTag()
        {
            // Four readers: two hold the version-2 record, one holds a version-1 record, and the
            // last holds the record with the altered byte.
            Readers("ACS ACR122U PICC Interface 00 00 | " + Head + "02 " + V2Record,
                    "SCR3310 v2.0 USB SC Reader 00 00 | " + Head + "03 " + V2Record,
                    "DUALi DE-620 Combi 00 00 | " + Head + "01 " + V1Record,
                    "ACS ACR122U PICC Interface 01 00 | " + Head + "02 " + V2BadCheck);
            Listener listener = new Listener();
            StartNfc(RuntimePlatform.WindowsPlayer);
            Frames(40);

            // One message per valid tag: id 2 for the two version-2 tags and 1 for the version-1
            // tag. The record with the altered byte is not broadcast.
            Assert.Equal(new[] { "2:258,12345", "2:258,12345", "1:2018915346,BQFRSK" }, listener.Received);
        }

        [Fact]
        public void V2ToyCodeTakesAllSevenCodeBytes()
        {
            Readers("ACS ACR122U PICC Interface 00 00 | " + Head + "02 01 00 07 00 40 E2 01 80 CD AB 00 6C 00 00 00 00 00 00 00");
            Listener listener = new Listener();
            StartNfc(RuntimePlatform.WindowsPlayer);
            Frames(40);

            // The expected code exceeds the 32-bit range, so it is carried as a wider integer.
            Assert.Equal(new[] { "2:7,188899104252480" }, listener.Received);
        }

        [Fact]
        public void ReadersUpdatedFiresWhenReadersChangeAndATagIsReadOncePerPlacing()
        {
            Readers("ACS ACR122U PICC Interface 00 00");
            StartNfc(RuntimePlatform.LinuxPlayer);
            int updates = 0;
            Nfc.Nfc.ReadersUpdated += () => updates++;
            List<NfcRecord> records = new List<NfcRecord>();
            Nfc.Nfc.SubscribeReadEvents(records.Add);
            Frames(40);
            // The first reader list counts as one update.
            Assert.Equal(1, updates);

            Readers("ACS ACR122U PICC Interface 00 00 | " + Head + "02 " + V2Record);
            Frames(90);
            // The tag stays on the reader for 90 frames but is read only once.
            Assert.Single(records);
            Assert.Equal(Nfc.Version.VERSION_V2, records[0].Version);

            Readers("ACS ACR122U PICC Interface 00 00", "SCR3310 v2.0 USB SC Reader 00 00");
            Frames(40);
            // Adding a second reader raises a second update.
            Assert.Equal(2, updates);
            Readers("ACS ACR122U PICC Interface 00 00 | " + Head + "02 " + V2Record, "SCR3310 v2.0 USB SC Reader 00 00");
            Frames(40);
            // The earlier line without the tag lifted it, so putting it back is a new placing and
            // gives a second record.
            Assert.Equal(2, records.Count);
            // A reader plugged in leaves the tags lying on the others unread.
            Readers("ACS ACR122U PICC Interface 00 00 | " + Head + "02 " + V2Record, "SCR3310 v2.0 USB SC Reader 00 00", "DUALi DE-620 Combi 00 00");
            Frames(40);
            Assert.Equal(2, records.Count);
        }

        [Fact]
        public void AndroidBroadcastsTheRecordsThePluginReads()
        {
            // Each line is a version byte followed by the record. The version-2 records are cut to
            // 35 characters, which is their first 12 bytes.
            File.WriteAllLines(readersFile, new[] { "02 " + V2Record.Substring(0, 35), "02 " + V2BadCheck.Substring(0, 35), "01 12 34 56 78" });
            Environment.SetEnvironmentVariable("ANDROID_NFC", readersFile);
            try
            {
                Listener listener = new Listener();
                StartNfc(RuntimePlatform.Android);
                Frames(120);
                // As on desktop, the record with the altered byte is dropped.
                Assert.Equal(new[] { "2:258,12345", "1:2018915346,BQFRSK" }, listener.Received);
            }
            finally { Environment.SetEnvironmentVariable("ANDROID_NFC", null); }
        }

        [Fact]
        public void ScanEventNodeHandsTheScriptEachRecordsBytesAndVersion()
        {
            Readers("ACS ACR122U PICC Interface 00 00 | " + Head + "02 " + V2Record, "DUALi DE-620 Combi 00 00 | " + Head + "01 " + V1Record);
            StartNfc(RuntimePlatform.LinuxPlayer);
            // Node 1 fires for each scanned record. Node 2 turns the record's bytes into
            // dash-separated hex, node 3 logs that text, and node 4 logs the version.
            string script = "<script>\n<stage index=0 name=\"Scan\">\n" +
                Node(1, "Nfc.ScriptingNodes.NfcScanScriptEvent", "'onEvent':'2'") +
                Node(2, "CytaZa.ReflectionCallMethodScriptAction", "'reflectionType':'System.BitConverter',\n'methodName':'ToString(byte[])',\n'param-value':link(1:bytes),\n'onFinished':'3'") +
                Node(3, "CytaZa.ReflectionCallMethodScriptAction", "'reflectionType':'UnityEngine.Debug',\n'methodName':'Log(object)',\n'param-message':link(2:result),\n'onFinished':'4'") +
                Node(4, "CytaZa.ReflectionCallMethodScriptAction", "'reflectionType':'UnityEngine.Debug',\n'methodName':'Log(object)',\n'param-message':link(1:version)") +
                "</stage>\n</script>\n";
            GameObject go = new GameObject("nfc");
            go.SetActive(false);
            Set(go.AddComponent<CytaZa.ScriptComponent>(), "script", new CytaZa.ScriptBrowser { scriptAsset = new TextAsset(script) { name = "nfc" } });
            go.SetActive(true);
            Frames(40);

            // Records arrive in reader order, and the version-2 bytes logged are the first 12 of
            // the record.
            Assert.Equal(new[] { "01-00-02-01-39-30-00-00-00-00-00-53", "VERSION_V2", "12-34-56-78", "VERSION_V1" }, Log);
        }

        [Fact]
        public void ReaderNamesPickTheFirstMatchingDriver()
        {
            Assert.IsType<ReaderACS>(ReaderFactory.CreateReaderForName("ACS ACR122U PICC Interface 00 00"));
            // This name and the DUALi name both pick ReaderSC.
            Assert.IsType<ReaderSC>(ReaderFactory.CreateReaderForName("SCR3310 v2.0 USB SC Reader"));
            Assert.IsType<ReaderSC>(ReaderFactory.CreateReaderForName("DUALi DE-620 Combi"));
            // A name that no driver matches gives null.
            Assert.Null(ReaderFactory.CreateReaderForName("Generic Smart Card"));
        }
    }
}
