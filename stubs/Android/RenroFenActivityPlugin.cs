// Stand-in for the RenroFen Android plugin (Java class com.galdevel.renrofen.RenroFenActivityPlugin) and
// the Bluetooth adapter it drives. It simulates the devices listed in the text file named by the
// BLE_DEVICES environment variable (the format of stubs/NativeBLE/nativeble.c; no file: no adapter) and
// reports them through the IDirectCallback proxy (the answer to an enable request by UnitySendMessage to
// _BLEInterface), as the plugin does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using com.unity3d.player;

namespace com.galdevel.renrofen
{
    public interface IDirectCallback
    {
        void onUpdateDeviceType(string address, JavaEnum type);
        void onUpdateDeviceBattery(string address, int battery);
        void onUpdateDeviceDistance(string address, float distance);
        void onUpdateDeviceConnected(string address, bool connected);
        void onUpdateDeviceConnecting(string address, bool connecting);
        void onUpdateDeviceFull(string address, JavaEnum type, int battery, float distance, bool connected, bool connecting);
        void onRemoveDevice(string address);
        void onDeviceData(string address, JavaEnum dataType, DeviceData deviceData, byte sequence);
        void onMultiModeStatus(bool enabled);
        void onDeviceShutdown(string address, JavaEnum shutdownType);
    }

    /// <summary>The plugin's Java enums (device type, data type, shutdown type), each with its id.</summary>
    public class JavaEnum
    {
        readonly int id;
        public JavaEnum(int id) { this.id = id; }
        public int getId() { return id; }
    }

    public class DeviceData
    {
        public byte[] data;
    }

    public class RenroFenActivityPlugin
    {
        const string Receiver = "_BLEInterface";
        static readonly string[] Types = { "reader", "pen", "golem" };
        static readonly string[] DataTypes = { "nfc1", "nfc2", "oid", "ga", "xy" };

        class Device { public string address; public int type, battery; public float distance; public bool present, off; public List<(int type, byte[] bytes)> data = new List<(int, byte[])>(); }

        readonly List<Device> devices = new List<Device>();
        IDirectCallback callback;
        bool attached, supported, enabled;
        int sequence;

        public void setDirectCallback(IDirectCallback callback) { this.callback = callback; }

        public void attachPlugin(UnityPlayerActivity activity)
        {
            string path = Environment.GetEnvironmentVariable("BLE_DEVICES");
            supported = enabled = path != null && File.Exists(path);
            if (supported) Load(path);
            attached = true;
            Discover();
        }

        public void detachPlugin() { attached = false; }
        public bool isBluetoothSupported() { return supported; }
        public bool isBluetoothEnabled() { return enabled; }

        /// <summary>Asks the user to switch Bluetooth on; the user agrees, and the answer goes back as OnJavaBluetoothResponse.</summary>
        public void requestEnableBluetooth()
        {
            if (supported && !enabled) { enabled = true; Discover(); }
            UnityPlayer.UnitySendMessage(Receiver, "OnJavaBluetoothResponse", enabled ? "1" : "0");
        }

        public void connectDevice(string address)
        {
            Device d = devices.FirstOrDefault(x => x.address == address && x.present);
            if (!attached || !enabled || d == null) return;
            callback.onUpdateDeviceConnecting(address, true);
            callback.onUpdateDeviceConnected(address, true);
            callback.onUpdateDeviceConnecting(address, false);
            foreach ((int type, byte[] bytes) in d.data)
                callback.onDeviceData(address, new JavaEnum(type), new DeviceData { data = bytes }, (byte)++sequence);
            if (d.off)
            {
                d.present = false;
                callback.onDeviceShutdown(address, new JavaEnum(1));
                callback.onRemoveDevice(address);
            }
        }

        public void disconnectDevice(string address)
        {
            if (attached && devices.Any(x => x.address == address && x.present))
                callback.onUpdateDeviceConnected(address, false);
        }

        public void setMultiMode(bool multiMode)
        {
            if (attached) callback.onMultiModeStatus(multiMode);
        }

        void Discover()
        {
            if (!attached || !enabled) return;
            foreach (Device d in devices.Where(x => x.present))
            {
                callback.onUpdateDeviceType(d.address, new JavaEnum(d.type));
                callback.onUpdateDeviceBattery(d.address, d.battery);
                callback.onUpdateDeviceDistance(d.address, d.distance);
            }
        }

        void Load(string path)
        {
            foreach (string raw in File.ReadAllLines(path))
            {
                string[] tok = raw.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (tok.Length == 2 && tok[0] == "bluetooth") { enabled = tok[1] != "off"; continue; }
                if (tok.Length < 4) continue;
                Device d = new Device { address = tok[0], type = Array.IndexOf(Types, tok[1]) + 1, battery = int.Parse(tok[2]),
                    distance = float.Parse(tok[3], CultureInfo.InvariantCulture), present = true };
                foreach (string item in tok.Skip(4))
                {
                    if (item == "off") { d.off = true; continue; }
                    string[] kv = item.Split(':');
                    d.data.Add((Array.IndexOf(DataTypes, kv[0]) + 1, Convert.FromHexString(kv[1])));
                }
                devices.Add(d);
            }
        }
    }
}
