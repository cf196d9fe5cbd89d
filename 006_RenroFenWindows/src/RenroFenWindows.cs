/*
 * Bridges a native Windows Bluetooth LE library to the RenroFenLib base class. Initialize hands
 * the native service a set of callbacks. Each native callback logs what it received, converts
 * native ids, enums and buffers into the library's own types, and queues them as events through
 * PushEvent. Calls from the base class, such as connect, disconnect, enable and multi-mode, go to
 * WindowsBLE. Failures there are logged and turned into false or no-ops instead of exceptions.
 * Devices are addressed by the native integer id, which travels as its decimal string in
 * BLEDeviceAddressEvent and is parsed back by int.Parse when connecting or disconnecting.
 */
using System;
using System.Text;
using UnityEngine;

namespace RenroFen.Windows
{
    /// <summary>
    /// Registered for both the Windows player and the Windows editor, and the empty
    /// AddComponentMenu path keeps the component out of Unity's Add Component menu.
    /// </summary>
    [RenroFenPlatformImpl(RuntimePlatform.WindowsPlayer, RuntimePlatform.WindowsEditor)]
    [AddComponentMenu("")]
    sealed class RenroFenWindows : RenroFenLib
    {
        /// <summary>
        /// Holding the configuration in a field keeps its delegates reachable for the component's
        /// lifetime, which the native function pointers made from them depend on.
        /// </summary>
        WindowsBLE.Configuration configuration;

        public override void Initialize()
        {
            try
            {
                // Each delegate is bound to an instance method here, so native callbacks reach
                // this object and its PushEvent queue.
                configuration = new WindowsBLE.Configuration()
                {
                    onUpdateDeviceAll = OnNativeUpdateDeviceAll,
                    onUpdateDeviceBattery = OnNativeUpdateDeviceBattery,
                    onUpdateDeviceConnected = OnNativeUpdateDeviceConnected,
                    onUpdateDeviceConnecting = OnNativeUpdateDeviceConnecting,
                    onUpdateDeviceDistance = OnNativeUpdateDeviceDistance,
                    onUpdateDeviceType = OnNativeUpdateDeviceType,
                    onRemoveDevice = OnNativeRemoveDevice,
                    onDeviceData = OnNativeDeviceData,
                    onMultiModeStatus = OnNativeMultiModeStatus,
                };
                WindowsBLE.StartService(configuration);
            }
            catch (Exception e)
            {
                // Any failure here, including a missing native DLL or a null delegate, is only
                // logged, so the component stays alive with no service running.
                Debug.LogException(e);
            }
        }

        public override void Uninitialize()
        {
            try
            {
                WindowsBLE.StopService();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected override void OnGainedFocus()
        {
            Debug.Log("Resume BLE");
            // The base handler runs before the native service is resumed, and OnLostFocus keeps
            // the same order before pausing.
            base.OnGainedFocus();
            WindowsBLE.ResumeService();
        }

        protected override void OnLostFocus()
        {
            Debug.Log("Pause BLE");
            base.OnLostFocus();
            WindowsBLE.PauseService();
        }

        /// <summary>
        /// Exceptions from the native call report false, so callers see an unusable adapter instead
        /// of a crash.
        /// </summary>
        public override bool IsBluetoothSupported()
        {
            try
            {
                return WindowsBLE.IsBluetoothSupported();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        public override bool IsBluetoothEnabled()
        {
            try
            {
                return WindowsBLE.IsBluetoothEnabled();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Every path ends in a call to OnBluetoothResponse: true if the adapter was already on,
        /// the native enable result if it was off, and false if Bluetooth is unsupported or
        /// enabling throws.
        /// </summary>
        protected override void RequestEnableBluetooth()
        {
            if (IsBluetoothSupported())
            {
                bool enabled = IsBluetoothEnabled();
                if (!enabled)
                {
                    try
                    {
                        bool enable = WindowsBLE.EnableBluetooth(true);
                        OnBluetoothResponse(enable);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        OnBluetoothResponse(false);
                    }
                }
                else
                {
                    OnBluetoothResponse(true);
                }
            }
            else
            {
                OnBluetoothResponse(false);
            }
        }

        public override bool ConnectDevice(BLEDevice device)
        {
            // A null device is rejected before the try block, so this exception reaches the caller
            // instead of being logged.
            if (device == null)
                throw new ArgumentNullException("device");
            try
            {
                // The address must be the decimal native id, for example "7" connects id 7. A
                // non-numeric address throws FormatException, which is logged and returns false.
                return WindowsBLE.ConnectDevice(int.Parse(device.Address));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        public override void DisconnectDevice(BLEDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            try
            {
                // Same id parsing as ConnectDevice, but a failure here is only logged.
                WindowsBLE.DisconnectDevice(int.Parse(device.Address));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override void SetMultiMode(bool enabled)
        {
            try
            {
                WindowsBLE.SetMultiMode(enabled);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Reinterprets the raw native int as the native enum. Values outside the enum fall through
        /// to Unknown in the switch below.
        /// </summary>
        static BLEDeviceType ConvertDeviceType(int deviceType)
        {
            return ConvertDeviceType((WindowsBLE.BleDeviceType)deviceType);
        }

        static BLEDeviceType ConvertDeviceType(WindowsBLE.BleDeviceType deviceType)
        {
            switch (deviceType)
            {
                case WindowsBLE.BleDeviceType.BadanamuReader: return BLEDeviceType.RalvonexReader;
                case WindowsBLE.BleDeviceType.BadanamuPen: return BLEDeviceType.RalvonexPen;
                case WindowsBLE.BleDeviceType.GolemArcanaPen: return BLEDeviceType.GolemArcanaPen;
            }
            // Unknown, Unsupported and any unlisted value all end here.
            return BLEDeviceType.Unknown;
        }

        /// <summary>
        /// Casts the raw native data-type int the same way the device-type overload does.
        /// </summary>
        static DeviceDataType ConvertDataType(int dataType)
        {
            return ConvertDataType((WindowsBLE.BleDeviceData)dataType);
        }

        /// <summary>
        /// Both printed-code forms, ASCII and Short, map to RalvonexPen. The GA form maps to GolemArcana.
        /// Unknown or unlisted values give Unknown.
        /// </summary>
        static DeviceDataType ConvertDataType(WindowsBLE.BleDeviceData dataType)
        {
            switch (dataType)
            {
                case WindowsBLE.BleDeviceData.Nfc_V1: return DeviceDataType.NFCv1;
                case WindowsBLE.BleDeviceData.Nfc_V2: return DeviceDataType.NFCv2;
                case WindowsBLE.BleDeviceData.OID_ASCII: return DeviceDataType.RalvonexPen;
                case WindowsBLE.BleDeviceData.OID_Short: return DeviceDataType.RalvonexPen;
                case WindowsBLE.BleDeviceData.OID_GA: return DeviceDataType.GolemArcana;
            }
            return DeviceDataType.Unknown;
        }

        void OnNativeUpdateDeviceType(int device, int type)
        {
            Debug.Log(string.Format("OnNativeUpdateDeviceType {0} {1}", device, type));
            var dtype = ConvertDeviceType(type);
            PushEvent(new BLEDeviceTypeEvent(device, dtype));
            // The address event carries the id as a string, for example 12 becomes "12", which
            // ConnectDevice and DisconnectDevice later parse back.
            PushEvent(new BLEDeviceAddressEvent(device, device.ToString()));
        }

        void OnNativeUpdateDeviceBattery(int device, int battery)
        {
            Debug.Log(string.Format("OnNativeUpdateDeviceBattery {0} {1}", device, battery));
            PushEvent(new BLEDeviceBatteryEvent(device, battery));
        }

        void OnNativeUpdateDeviceDistance(int device, float distance)
        {
            Debug.Log(string.Format("OnNativeUpdateDeviceDistance {0} {1}", device, distance));
            PushEvent(new BLEDeviceDistanceEvent(device, distance));
        }

        void OnNativeUpdateDeviceConnected(int device, bool connected)
        {
            Debug.Log(string.Format("OnNativeUpdateDeviceConnected {0} {1}", device, connected));
            PushEvent(new BLEDeviceConnectedEvent(device, connected));
        }

        void OnNativeUpdateDeviceConnecting(int device, bool connecting)
        {
            Debug.Log(string.Format("OnNativeUpdateDeviceConnecting {0} {1}", device, connecting));
            PushEvent(new BLEDeviceConnectingEvent(device, connecting));
        }

        /// <summary>
        /// Reports type, battery, distance and both connection flags as one event, then the same
        /// address event as the type-only update.
        /// </summary>
        void OnNativeUpdateDeviceAll(int device, int type, int battery, float distance, bool connected, bool connecting)
        {
            Debug.Log(string.Format("OnNativeUpdateDeviceAll {0} {1} {2} {3} {4} {5}", device, type, battery, distance, connected, connecting));
            var dtype = ConvertDeviceType(type);
            PushEvent(new BLEDeviceFullEvent(device, dtype, battery, distance, connected, connecting));
            PushEvent(new BLEDeviceAddressEvent(device, device.ToString()));
        }

        void OnNativeRemoveDevice(int device)
        {
            Debug.Log(string.Format("OnNativeRemoveDevice {0}", device));
            PushEvent(new BLEDeviceRemovedEvent(device));
        }

        void OnNativeDeviceData(int device, int dataType, int length, System.IntPtr data, int sequence)
        {
            Debug.Log(string.Format("OnNativeDeviceData {0} {1} {2}", device, dataType, length));
            try
            {
                var ntype = ConvertDataType(dataType);
                // A negative length makes this allocation throw, and the catch below logs it and
                // drops the event.
                var buf = new byte[length];
                // Copies length bytes out of native memory, so the event owns a managed array.
                System.Runtime.InteropServices.Marshal.Copy(data, buf, 0, length);
                var oidData = buf;
                // Only OID_ASCII payloads are rewritten. Every other type passes its raw bytes
                // through unchanged.
                switch ((WindowsBLE.BleDeviceData)dataType)
                {
                    case WindowsBLE.BleDeviceData.OID_ASCII:
                        string sData = System.Text.Encoding.ASCII.GetString(buf);
                        // Trim removes surrounding whitespace such as padding or line endings
                        // before parsing. If parsing fails, number stays 0.
                        sData = sData.Trim();
                        int number = 0;
                        int.TryParse(sData, out number);
                        // Packs the low 16 bits little-endian. For example "1234" is 0x04D2,
                        // giving { 0xD2, 0x04 }. Bits above 16 are dropped by the byte casts.
                        oidData = new byte[] { (byte)(number & 0xFF), (byte)(number >> 8) };
                        break;
                }
                PushEvent(new BLEDeviceDataEvent(device, ntype, oidData, sequence));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        void OnNativeMultiModeStatus(bool enabled)
        {
            Debug.Log(string.Format("OnNativeMultiModeStatus {0}", enabled));
            PushEvent(new BLEMultiModeEvent(enabled));
        }
    }
}
