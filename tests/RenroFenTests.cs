/*
 * BleScene starts RenroFen for a test as the host's scene does, on a chosen platform with a
 * simulated device list, and records every NFC and BLE channel message as text. Start repeats the
 * work of BLE's one-time class constructor on cleared static state, builds the host scene, then
 * registers the test as a channel listener, so tests call Devices before Start and drive input
 * with Type and Frames. RenroFenTests covers scanner lines, the BLE facade, the device manager
 * screen, remembered devices, battery notices, muting and the Bluetooth script nodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using CalmCentral;
using CytaZa;
using RenroFen;
using RenroFen.Components;
using RenroFen.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>A scene with RenroFen started as the host starts it, on the given platform.</summary>
    public abstract class BleScene : Scene, IComChannelListener
    {
        /// <summary>
        /// Each NFC or BLE channel message as "channel id: args", for example "NFC 2: 7, 123456".
        /// </summary>
        protected readonly List<string> Messages = new List<string>();

        /// <summary>
        /// Removes the Test and Console users when present, so Start can register Test again and
        /// the next scene begins without them.
        /// </summary>
        static void Unregister()
        {
            foreach (string name in new[] { "Test", "Console" })
                if (Communicator.FindUserByName(name) != null) Communicator.UnregisterUser(Communicator.FindUserByName(name));
        }

        /// <summary>
        /// On Unix, Environment.SetEnvironmentVariable changes only .NET's own copy of the
        /// environment, so libc setenv is called too, letting native code that reads the process
        /// environment find the device file.
        /// </summary>
        [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);

        /// <summary>Names a device file with these lines for the simulated Bluetooth adapter.</summary>
        protected static void Devices(params string[] lines)
        {
            string file = Path.Combine(Application.persistentDataPath, "devices.txt");
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(file, lines);
            Environment.SetEnvironmentVariable("BLE_DEVICES", file);
            setenv("BLE_DEVICES", file, 1);
        }

        /// <summary>Starts RenroFen afresh with the host's scene: BLE's class constructor has run once per process, so
        /// its work (the platform layer and the device-manager level) is done again on cleared state, as a new run does.</summary>
        protected void Start(RuntimePlatform platform, Action moreOfTheScene = null)
        {
            global::RenroFenScene.MapNativeLibraries();
            // Set before the class constructor and CreateImplementation run, so both see this
            // test's platform.
            Application.platform = platform;
            // Runs BLE's class constructor if it has not yet run in this process; after that the
            // call does nothing, so its work is repeated by hand below.
            RuntimeHelpers.RunClassConstructor(typeof(BLE).TypeHandle);
            Player.Reset();
            // Nulls BLE's private static delegates, dropping handlers added by earlier tests.
            foreach (FieldInfo f in typeof(BLE).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
            // Clears DeviceManagerLoader's static references (every field but primitives and
            // strings) so LoadDeviceManager builds its level anew.
            foreach (FieldInfo f in typeof(DeviceManagerLoader).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                if (!f.FieldType.IsPrimitive && f.FieldType != typeof(string)) f.SetValue(null, null);
            RenroFenBase.HIDSequence = 0;
            typeof(BLE).GetMethod("CreateImplementation", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            DeviceManagerLoader.LoadDeviceManager(false);
            Unregister();
            // Build runs only once the stale Test and Console users are gone.
            global::RenroFenScene.Build();
            ComUser listener = Communicator.RegisterUser("Test", this);
            Communicator.ListenToChannel(listener, "NFC");
            Communicator.ListenToChannel(listener, "BLE");
            // Extra scene objects are added before the first frames, so they start together with
            // the rest of the scene.
            moreOfTheScene?.Invoke();
            Frames(2);
        }

        public override void Dispose()
        {
            base.Dispose();
            Unregister();
            Application.platform = RuntimePlatform.LinuxPlayer;
        }

        public void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args) { Messages.Add(channel + " " + messageID + ": " + string.Join(", ", args)); }
        public void OnComMessageReceived(ComChannel channel, ComUser sender, string messageName, object[] args) { }

        /// <summary>
        /// Feeds one line, newline included, to the keyboard input and runs a frame so it is read.
        /// </summary>
        protected static void Type(string line) { Input.Feed(line + "\n"); Frames(1); }
    }

    public class RenroFenTests : BleScene
    {
        [Fact]
        public void ScannerLinesAreDecodedAndBroadcastOnNfc()
        {
            Start(RuntimePlatform.LinuxPlayer);
            // The spaced copy of the same line adds no second broadcast and "zz" adds none; the
            // expected log holds "Data too short: 0".
            Type("10FF020C0100070040E20100000000A409");
            Type("10 FF 02 0C 01 00 07 00 40 E2 01 00 00 00 00 A4 09");
            Type("zz");
            Type("08FF01040102030405");
            Assert.Equal(new[] { "NFC 2: 7, 123456", "NFC 1: 67305985, ATQXQZ" }, Messages);
            Assert.Contains("Data too short: 0", Log);
        }

        [Fact]
        public void ScannerLineWithoutSequenceByteIsBroadcast()
        {
            Start(RuntimePlatform.LinuxPlayer);
            Type("0FFF020C0100070040E20100000000A4");     // no trailing sequence byte
            Assert.Equal(new[] { "NFC 2: 7, 123456" }, Messages);
        }

        [Fact]
        public void ScannerV2CodeTakesAllSevenCodeBytes()
        {
            Start(RuntimePlatform.LinuxPlayer);
            Type("10FF020C0100070040E20180CDAB006C07");   // code bytes 4-10: 40 E2 01 80 CD AB 00
            Assert.Equal(new[] { "NFC 2: 7, 188899104252480" }, Messages);
        }

        [Fact]
        public void BleFacadeConnectsADeviceAndBroadcastsItsData()
        {
            Devices("1 reader 80 0.5", "2 pen 50 30 oid:000102");
            Start(RuntimePlatform.WindowsPlayer);
            List<string> events = new List<string>();
            BLE.DeviceConnected += d => events.Add("connected " + d);
            BLE.DeviceDisconnected += d => events.Add("disconnected " + d);
            BLE.DeviceDataReceived += (d, type, seq, data) => events.Add(type + " " + data.Length);
            bool? answer = null;
            BLE.RequestEnableBluetooth(ok => answer = ok);
            BLE.MultiMode = true;
            Frames(1);

            Assert.True(answer);
            Assert.True(BLE.MultiMode);
            BLEDevice pen = Array.Find(BLE.GetDeviceList(), d => d.Address == "2");
            // Only the pen's events are expected, in order: connected, one three-byte RalvonexPen
            // packet, disconnected; one BLE broadcast is expected on the channel.
            Assert.True(pen.Connect());
            Frames(1);
            pen.Disconnect();
            Frames(1);
            Assert.Equal(new[] { "connected 2 [RalvonexPen]", "RalvonexPen 3", "disconnected 2 [RalvonexPen]" }, events);
            Assert.Equal(new[] { "BLE 1: 258" }, Messages);
        }

        [Fact]
        public void DeviceManagerScreenScansListsAndTogglesAutomaticManagement()
        {
            Devices("1 reader 80 0.5", "2 pen 50 30");
            Start(RuntimePlatform.WindowsPlayer);
            Transform window = GameObject.Find("RenroFen.DeviceUI").transform.Find("DeviceManager");
            Assert.False(window.gameObject.activeSelf);
            DeviceManagerLoader.OpenDeviceManager();
            Assert.True(window.gameObject.activeSelf);

            // Scanning shows the spinner and lists both simulated addresses; the one-character
            // texts in the list are those addresses.
            window.Find("ScanButton").GetComponent<Button>().onClick.Invoke();
            Frames(1);
            Assert.True(window.Find("ScanningSpinner").gameObject.activeSelf);
            Assert.Equal(new[] { "1", "2" }, Array.ConvertAll(window.Find("DeviceList").GetComponentsInChildren<Text>(), t => t.text).Where(t => t.Length == 1));
            // Eleven seconds of frames at the default 1/60 s step, after which the scan is
            // expected to have ended.
            Frames(11 * 60);
            Assert.False(window.Find("ScanningSpinner").gameObject.activeSelf);

            BLEAutoConnector connector = UnityEngine.Object.FindObjectOfType<BLEAutoConnector>();
            // Turning automatic management off disables the auto connector at once and saves
            // "False" under the RenroFen preference key.
            window.Find("AutomaticToggle").GetComponent<Toggle>().isOn = false;
            Assert.False(connector.enabled);
            Assert.Equal("False", PlayerPrefs.GetString("com.galdevel.RenroFen.autoManage"));
            DeviceManagerLoader.CloseDeviceManager();
            Assert.False(window.gameObject.activeSelf);
        }

        [Fact]
        public void ChosenDeviceIsKeptAcrossRunsAndReconnected()
        {
            Devices("5 pen 50 30 oid:D204");
            Start(RuntimePlatform.WindowsPlayer);
            Transform list = GameObject.Find("RenroFen.DeviceUI").transform.Find("DeviceManager/DeviceList");
            DeviceManagerLoader.OpenDeviceManager();
            list.parent.Find("ScanButton").GetComponent<Button>().onClick.Invoke();
            Frames(2);
            list.GetComponentInChildren<Toggle>().isOn = true;
            Frames(1);
            Assert.Equal(new[] { "BLE 1: 1234" }, Messages);

            // Quitting the player and reloading PlayerPrefs from disk imitate a restart; the
            // second Start must reconnect the remembered device without the screen.
            Player.Quit();
            PlayerPrefs.Reload();
            Messages.Clear();
            Start(RuntimePlatform.WindowsPlayer);
            Frames(2);
            Assert.Equal(new[] { "BLE 1: 1234" }, Messages);
            Assert.True(BLE.GetDeviceList()[0].IsConnected);
        }

        [Fact]
        public void LowBatteryNoticeShowsBelow25AndClearsAbove35()
        {
            Devices("1 reader 20 0.5");
            Start(RuntimePlatform.WindowsPlayer);
            Frames(70);
            Transform notes = GameObject.Find("RenroFen.DeviceUI").transform.Find("Notifications");
            RenroFenLib impl = GameObject.Find("_BLEInterface").GetComponent<RenroFenLib>();
            int[] shown = new int[4];
            int i = 0;
            // Notice counts after each level: 20 shows one, 30 keeps it (between 25 and 35 nothing
            // changes), 40 clears it, and 30 again does not bring it back.
            foreach (int battery in new[] { 20, 30, 40, 30 })
            {
                impl.OnDeviceBatteryEvent("1", battery);
                Frames(1);
                shown[i++] = notes.childCount;
            }
            Assert.Equal(new[] { 1, 1, 0, 0 }, shown);
        }

        [Fact]
        public void MuteSystemSoundsMutesWhileItLives()
        {
            // VolumeControl keeps its mute state in a private static field, read here by
            // reflection; DestroyImmediate removes the component without waiting for a frame.
            FieldInfo muted = typeof(VolumeControl).GetField("isMuted", BindingFlags.Static | BindingFlags.NonPublic);
            MuteSystemSounds mute = new GameObject("mute").AddComponent<MuteSystemSounds>();
            Assert.True((bool)muted.GetValue(null));
            UnityEngine.Object.DestroyImmediate(mute.gameObject);
            Assert.False((bool)muted.GetValue(null));
        }

        static string Ble(int id, string type, params string[] props) { return Node(id, "RenroFen.ScriptingNodes." + type, props); }

        /// <summary>Logs the text followed by the value (nodes id and id + 50).</summary>
        static string LogNode(int id, string text, string value, int next)
        {
            // Node id calls String.Concat(object,object) on the text and value; node id + 50
            // passes that result to Debug.Log and then triggers next. The ids passed here stay
            // below 50, so the +50 partners cannot collide: 6 pairs with 56, 23 with 73.
            return Node(id, "CytaZa.ReflectionCallMethodScriptAction", "'reflectionType':'System.String'", "'methodName':'Concat(object,object)'",
                       "'param-arg0':'" + text + "'", "'param-arg1':" + value, "'onFinished':'" + (id + 50) + "'") +
                   Node(id + 50, "CytaZa.ReflectionCallMethodScriptAction", "'reflectionType':'UnityEngine.Debug'", "'methodName':'Log(object)'",
                       "'param-message':link(" + id + ":result)", "'onFinished':'" + next + "'");
        }

        [Fact]
        public void ScriptNodesQueryConnectAndDisconnectDevices()
        {
            Devices("2 pen 50 30 oid:D204", "1 reader 80 25");
            // Startup path: 1 enters the stage, 2 to 5 make sure Bluetooth is on and read it, 6
            // logs it, 7 to 9 set multi mode and log the value read back, 10 and 11 open and close
            // the device manager. Each device action (20) logs the action and battery, then lists
            // connected devices: with none, the device is connected (29); otherwise the connected
            // one is disconnected (27) and the stage exits (28).
            string text = "<script>\n<stage index=0 name=\"BLE\">\n" + Node(1, "CytaZa.StageEntrypointScriptEvent", "'onEvent':'2'") +
                Ble(2, "BluetoothIsSupported", "'onTrue':'3'") + Ble(3, "BluetoothIsEnabled", "'onTrue':'5'", "'onFalse':'4'") +
                Ble(4, "BluetoothRequestEnable", "'onFinished':'5'") + Ble(5, "BluetoothGetEnabledNode", "'onFinished':'6'") +
                LogNode(6, "enabled ", "link(5:outBluetoothEnabled)", 7) + Ble(7, "BluetoothSetMultiModeNode", "'inMultiMode':true", "'onFinished':'8'") +
                Ble(8, "BluetoothGetMultiModeNode", "'onFinished':'9'") + LogNode(9, "multi mode ", "link(8:outMultiMode)", 10) +
                Ble(10, "BluetoothOpenDeviceManager", "'onFinished':'11'") + Ble(11, "BluetoothCloseDeviceManager") +
                Ble(20, "BluetoothDeviceActionEvent", "'onEvent':'21'") + Ble(21, "BluetoothDeviceInfoScriptAction", "'inDevice':link(20:outDevice)", "'onFinished':'22'") +
                LogNode(22, "action ", "link(20:outAction)", 23) + LogNode(23, "battery ", "link(21:outBattery)", 25) +
                Ble(25, "BluetoothDeviceListAction", "'inStatusFilter':Connected", "'onFinished':'26'") +
                Ble(26, "BluetoothDeviceAnyConnectedNode", "'inDeviceList':link(25:outDevices)", "'onTrue':'27'", "'onFalse':'29'") +
                Ble(27, "BluetoothDeviceDisconnect", "'device':link(26:outDeviceResult)", "'onFinished':'28'") + Node(28, "CytaZa.StageExitScriptAction") +
                Ble(29, "BluetoothDeviceConnect", "'device':link(20:outDevice)") + "</stage>\n</script>\n";
            ScriptComponent script = null;
            // Set on each data arrival to the number of handlers on BLE's private connected-event
            // delegate that belong to script events.
            int listeners = 0;
            Start(RuntimePlatform.WindowsPlayer, () =>
            {
                GameObject go = new GameObject("ble");
                // The object stays inactive while the component is added and its script field set,
                // since Unity runs no Awake on inactive objects; activation then starts the script
                // with the field in place.
                go.SetActive(false);
                script = go.AddComponent<ScriptComponent>();
                Set(script, "script", new ScriptBrowser { scriptAsset = new TextAsset(text) { name = "ble" } });
                go.SetActive(true);
                // The engine initializes the node for the script and for the stage; it hears each device action once.
                BLE.DeviceDataReceived += (d, type, seq, data) => listeners = ((Delegate)typeof(BLE).GetField("deviceConnectedInvoker",
                    BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).GetInvocationList().Count(h => h.Target is ScriptEvent);
            });
            Frames(10);

            // The service reports the new multi mode back a frame later.
            Assert.True(BLE.MultiMode);
            // The pen (battery 50) is detected first and, with nothing connected, gets connected,
            // giving its broadcast; the reader (battery 80) then finds the pen connected, so the
            // pen is disconnected and the stage exits, leaving the script inactive.
            Assert.Equal(new[] { "enabled True", "multi mode False", "action Detected", "battery 50", "action Detected", "battery 80" },
                Log.Where(l => l.StartsWith("enabled") || l.StartsWith("multi") || l.StartsWith("action") || l.StartsWith("battery")));
            Assert.Equal(new[] { "BLE 1: 1234" }, Messages);
            Assert.Contains("Disconnected from device: 2", Log);
            Assert.Equal(1, listeners);
            Assert.False(script.Script.IsActive);
        }
    }
}
