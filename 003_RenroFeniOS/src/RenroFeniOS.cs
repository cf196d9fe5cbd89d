using System;
using System.Runtime.InteropServices;
using System.Text;

using UnityEngine;

using iOSBLE = RenroFen.iOS.iOSBLE;


namespace RenroFen.iOS
{
    /// <summary>
    /// The iOSBLE callbacks.
    /// </summary>
    [RenroFenPlatformImpl(RuntimePlatform.IPhonePlayer)]
    [AddComponentMenu("")]
    sealed class RenroFeniOS : RenroFenLib
    {
        /// <summary>
        /// The singleton.
        /// </summary>
        static RenroFeniOS instance;

        /// <summary>
        /// Kept in a field so the delegates whose function pointers go to native code stay
        /// referenced for as long as this instance is, and are not collected while native code may
        /// still call them.
        /// </summary>
        iOSBLE.Configuration configuration;

        /// <inheritdoc/>
        public override void Initialize()
        {
            // Set before the service starts, because every static native callback pushes its event
            // through this instance.
            instance = this;

            try
            {
                configuration = new iOSBLE.Configuration();
                configuration.onUpdateDeviceAll = OnNativeUpdateDeviceAll;
                configuration.onUpdateDeviceBattery = OnNativeUpdateDeviceBattery;
                configuration.onUpdateDeviceConnected = OnNativeUpdateDeviceConnected;
                configuration.onUpdateDeviceConnecting = OnNativeUpdateDeviceConnecting;
                configuration.onUpdateDeviceDistance = OnNativeUpdateDeviceDistance;
                configuration.onUpdateDeviceType = OnNativeUpdateDeviceType;
                configuration.onRemoveDevice = OnNativeRemoveDevice;
                configuration.onDeviceData = OnNativeDeviceData;
                configuration.onMultiModeStatus = OnNativeMultiModeStatus;

                // Any failure here is logged and swallowed, so the bridge stays in place but no
                // device events will arrive.
                iOSBLE.StartService(configuration);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <inheritdoc/>
        public override void Uninitialize()
        {
            // Cleared before the service stops. A callback that still arrives after this point
            // dereferences null and throws inside the callback.
            instance = null;

            try
            {
                iOSBLE.StopService();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <inheritdoc/>
        public override bool IsBluetoothSupported()
        {
            try
            {
                return iOSBLE.IsBluetoothSupported();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
        }

        /// <inheritdoc/>
        public override bool IsBluetoothEnabled()
        {
            try
            {
                return iOSBLE.IsBluetoothEnabled();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
        }

        /// <inheritdoc/>
        public override bool ConnectDevice(BLEDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            try
            {
                // The address is parsed as a decimal int, the same id native callbacks pass as
                // "device". A non-numeric address throws here, is logged, and makes the method
                // return false.
                iOSBLE.ConnectDevice(int.Parse(device.Address));
                // True only means the native connect request was issued. The actual result arrives
                // later through the connecting and connected callbacks.
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
        }

        /// <inheritdoc/>
        public override void DisconnectDevice(BLEDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            try
            {
                // A non-numeric address throws in the parse, and the exception is logged, not
                // rethrown.
                iOSBLE.DisconnectDevice(int.Parse(device.Address));
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <inheritdoc/>
        public override void SetMultiMode(bool enabled)
        {
            try
            {
                iOSBLE.SetMultiMode(enabled);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <inheritdoc/>
        protected override void OnGainedFocus()
        {
            try
            {
                // Called when the app regains focus, pairing with the pause in OnLostFocus.
                iOSBLE.ResumeService();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <inheritdoc/>
        protected override void OnLostFocus()
        {
            try
            {
                iOSBLE.PauseService();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }


        /// <summary>
        /// Raw int from native code. Values with no matching case, including Unsupported (4), map
        /// to Unknown.
        /// </summary>
        static BLEDeviceType ConvertDeviceType(int deviceType)
        {
            return ConvertDeviceType((iOSBLE.BleDeviceType)deviceType);
        }

        static BLEDeviceType ConvertDeviceType(iOSBLE.BleDeviceType deviceType)
        {
            switch (deviceType)
            {
                case iOSBLE.BleDeviceType.RalvonexReader: return BLEDeviceType.RalvonexReader;
                case iOSBLE.BleDeviceType.RalvonexPen: return BLEDeviceType.RalvonexPen;
                case iOSBLE.BleDeviceType.TorlaTecPen: return BLEDeviceType.GolemArcanaPen;
            }

            return BLEDeviceType.Unknown;
        }

        static DeviceDataType ConvertDataType(int dataType)
        {
            return ConvertDataType((iOSBLE.BleDeviceData)dataType);
        }

        /// <summary>
        /// Both OID_ASCII and OID_Short map to RalvonexPen (the pen's OID). OID_ASCII payloads are reshaped in
        /// OnNativeDeviceData so both arrive as bytes. Unknown and out-of-range values map to
        /// Unknown.
        /// </summary>
        static DeviceDataType ConvertDataType(iOSBLE.BleDeviceData dataType)
        {
            switch (dataType)
            {
                case iOSBLE.BleDeviceData.Nfc_V1: return DeviceDataType.NFCv1;
                case iOSBLE.BleDeviceData.Nfc_V2: return DeviceDataType.NFCv2;
                case iOSBLE.BleDeviceData.OID_ASCII: return DeviceDataType.RalvonexPen;
                case iOSBLE.BleDeviceData.OID_Short: return DeviceDataType.RalvonexPen;
                case iOSBLE.BleDeviceData.OID_GA: return DeviceDataType.GolemArcana;
            }

            return DeviceDataType.Unknown;
        }


        /// <summary>
        /// Called when the type of a BLE device is changed.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="type">The type.</param>
        [MonoPInvokeCallback(typeof(iOSBLE.UpdateDeviceTypeDelegate))]
        static void OnNativeUpdateDeviceType(int device, int type)
        {
            Debug.Log("OnNativeUpdateDeviceType " + device + " " + type);

            var deviceType = ConvertDeviceType(type);

            // Throws if the service delivers this after Uninitialize, since instance is then null.
            instance.PushEvent(new BLEDeviceTypeEvent(device, deviceType));
            instance.PushEvent(new BLEDeviceAddressEvent(device, device.ToString()));
        }

        /// <summary>
        /// Called when the battery level of a BLE device is updated.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="battery">The remaining battery level, ranging from 0% to 100%.</param>
        [MonoPInvokeCallback(typeof(iOSBLE.UpdateDeviceBatteryDelegate))]
        static void OnNativeUpdateDeviceBattery(int device, int battery)
        {
            Debug.Log("OnNativeUpdateDeviceBattery " + device + " " + battery);

            instance.PushEvent(new BLEDeviceBatteryEvent(device, battery));
        }

        /// <summary>
        /// Called when the distance to a BLE device is updated.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="distance">The distance, in meters.</param>
        [MonoPInvokeCallback(typeof(iOSBLE.UpdateDeviceDistanceDelegate))]
        static void OnNativeUpdateDeviceDistance(int device, float distance)
        {
            Debug.Log("OnNativeUpdateDeviceDistance " + device + " " + distance);

            instance.PushEvent(new BLEDeviceDistanceEvent(device, distance));
        }

        /// <summary>
        /// Called when a BLE device is connected / disconnected.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="connected"><see langword="true"/> if the device is now connected; otherwise <see langword="false"/> if disconnection.</param>
        [MonoPInvokeCallback(typeof(iOSBLE.UpdateDeviceConnectedDelegate))]
        static void OnNativeUpdateDeviceConnected(int device, bool connected)
        {
            Debug.Log("OnNativeUpdateDeviceConnected " + device + " " + connected);

            instance.PushEvent(new BLEDeviceConnectedEvent(device, connected));
        }

        /// <summary>
        /// Called when a BLE device is connecting / disconnecting.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="connecting"><see langword="true"/> if the device is starting connect; <see langword="false"/> if the device is starting disconnect.</param>
        [MonoPInvokeCallback(typeof(iOSBLE.UpdateDeviceConnectingDelegate))]
        static void OnNativeUpdateDeviceConnecting(int device, bool connecting)
        {
            Debug.Log("OnNativeUpdateDeviceConnecting " + device + " " + connecting);

            instance.PushEvent(new BLEDeviceConnectingEvent(device, connecting));
        }

        /// <summary>
        /// Called when the details of a BLE device are changed in a single event.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="type">The type of BLE device.</param>
        /// <param name="battery">The remaining battery level, ranging from 0% to 100%.</param>
        /// <param name="distance">The distance, in meters.</param>
        /// <param name="connected"><see langword="true"/> if the device is now connected; otherwise <see langword="false"/> if disconnection.</param>
        /// <param name="connecting"><see langword="true"/> if the device is starting connect/disconnect; otherwise <see langword="false"/> if complete.</param>
        [MonoPInvokeCallback(typeof(iOSBLE.UpdateDeviceAllDelegate))]
        static void OnNativeUpdateDeviceAll(int device, int type, int battery, float distance, bool connected, bool connecting)
        {
            Debug.Log("OnNativeUpdateDeviceAll " + device + " " + type + " " + battery + " " + distance + " " + connected + " " + connecting);

            var deviceType = ConvertDeviceType(type);

            // The type is converted here, but battery, distance and the flags pass through
            // unchanged.
            instance.PushEvent(new BLEDeviceFullEvent(device, deviceType, battery, distance, connected, connecting));
            instance.PushEvent(new BLEDeviceAddressEvent(device, device.ToString()));
        }

        /// <summary>
        /// Called when a BLE device is removed from the list.
        /// </summary>
        /// <param name="device">The device.</param>
        [MonoPInvokeCallback(typeof(iOSBLE.RemoveDeviceDelegate))]
        static void OnNativeRemoveDevice(int device)
        {
            Debug.Log("OnNativeRemoveDevice " + device);

            instance.PushEvent(new BLEDeviceRemovedEvent(device));
        }

        /// <summary>
        /// Called when data has been read from a BLE device.
        /// </summary>
        /// <param name="device">The device that the data was read from.</param>
        /// <param name="dataType">The type of data that was read.</param>
        /// <param name="length">The length of the data buffer, in bytes.</param>
        /// <param name="data">The data buffer pointer. To get the actual bytes, use <see cref="Marshal.Copy(IntPtr, byte[], int, int)"/>.</param>
        /// <param name="sequence">The index of the data in a multi-read, or <c>0</c> if not relevant.</param>
        [MonoPInvokeCallback(typeof(iOSBLE.DeviceDataDelegate))]
        static void OnNativeDeviceData(int device, int dataType, int length, IntPtr data, int sequence)
        {
            Debug.Log("OnNativeDeviceData " + device + " " + dataType + " " + length);

            // Unlike the other callbacks, failures here are caught so a bad buffer or conversion
            // does not escape into native code.
            try
            {
                var dataTypeId = ConvertDataType(dataType);

                // The native buffer is only valid during this callback, so it is copied into
                // managed memory before the event is queued. A negative length throws and is
                // logged.
                var buffer = new byte[length];
                Marshal.Copy(data, buffer, 0, length);

                var bytes = buffer;

                switch ((iOSBLE.BleDeviceData)dataType)
                {
                    case iOSBLE.BleDeviceData.OID_ASCII:
                        // The pen sends the code as ASCII digits. Surrounding whitespace is
                        // trimmed before parsing.
                        var text = Encoding.ASCII.GetString(buffer);
                        text = text.Trim();
                        var value = 0;
                        // If parsing fails or the number overflows int, value stays 0, so the
                        // event still carries two zero bytes.
                        int.TryParse(text, out value);

                        // Repacked as 2 bytes, low byte first, matching the other OID forms. For
                        // example, "1234" (0x04D2) becomes { 0xD2, 0x04 }. Bits above 16 are
                        // dropped.
                        bytes = new byte[2];
                        bytes[0] = (byte)(value & 0xFF);
                        bytes[1] = (byte)(value >> 8);
                        break;
                }

                // Any other data type passes its raw copied bytes through unchanged.
                instance.PushEvent(new BLEDeviceDataEvent(device, dataTypeId, bytes, sequence));
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Called when the status of multi-mode reading is changed.
        /// </summary>
        /// <param name="enabled"><see langword="true"/> if multi-mode reading is enabled; otherwise <see langword="false"/>.</param>
        [MonoPInvokeCallback(typeof(iOSBLE.MultiModeStatusDelegate))]
        static void OnNativeMultiModeStatus(bool enabled)
        {
            Debug.Log("OnNativeMultiModeStatus " + enabled);

            instance.PushEvent(new BLEMultiModeEvent(enabled));
        }
    }
}
