using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using CalmCentral;
using RenroFen;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>A scene with RenroFen started as the host starts it, on the given platform.</summary>
    public abstract class BleScene : Scene, IComChannelListener
    {
        protected readonly List<string> Messages = new List<string>();
        ComUser listener;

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

        /// <summary>Starts RenroFen afresh (its class constructors run again, as in a new run) with the host's scene.</summary>
        protected void Start(RuntimePlatform platform)
        {
            global::RenroFenScene.MapNativeLibraries();
            Application.platform = platform;
            RuntimeHelpers.RunClassConstructor(typeof(BLE).TypeHandle);
            Player.Reset();
            foreach (FieldInfo f in typeof(BLE).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
            foreach (FieldInfo f in typeof(RenroFen.Helpers.DeviceManagerLoader).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                if (!f.FieldType.IsPrimitive && f.FieldType != typeof(string)) f.SetValue(null, null);
            RenroFenBase.HIDSequence = 0;
            typeof(BLE).GetMethod("CreateImplementation", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            RenroFen.Helpers.DeviceManagerLoader.LoadDeviceManager(false);
            global::RenroFenScene.Build();
            listener = Communicator.RegisterUser("Test", this);
            Communicator.ListenToChannel(listener, "NFC");
            Communicator.ListenToChannel(listener, "BLE");
            Frames(2);
        }

        public override void Dispose()
        {
            base.Dispose();
            Communicator.UnregisterUser(listener);
            Communicator.UnregisterUser(Communicator.FindUserByName("Console"));
            Application.platform = RuntimePlatform.LinuxPlayer;
        }

        public void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args) { Messages.Add(channel + " " + messageID + ": " + string.Join(", ", args)); }
        public void OnComMessageReceived(ComChannel channel, ComUser sender, string messageName, object[] args) { }

        protected static void Type(string line) { Input.Feed(line + "\n"); Frames(1); }
    }

    public class RenroFenTests : BleScene
    {
        [Fact]
        public void ScannerLinesAreDecodedAndBroadcastOnNfc()
        {
            Start(RuntimePlatform.LinuxPlayer);
            Type("10FF020C0100070040E20100000000A409");
            Type("10 FF 02 0C 01 00 07 00 40 E2 01 00 00 00 00 A4 09");
            Type("zz");
            Type("08FF01040102030405");
            Assert.Equal(new[] { "NFC 2: 7, 123456", "NFC 1: 67305985, ATQXQZ" }, Messages);
            Assert.Contains("Data too short: 0", Log);
        }
    }
}
