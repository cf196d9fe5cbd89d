using System;
using System.Runtime.InteropServices;


namespace RenroFen.iOS
{
    class iOSBLE
    {
        /// <summary>
        /// Field order and packing must match the native configuration struct exactly, since native
        /// code reads the callbacks by position. Pack = 4 keeps the layout aligned with what the
        /// native side expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        struct RawConfiguration
        {
            public IntPtr onUpdateDeviceType;
            public IntPtr onUpdateDeviceBattery;
            public IntPtr onUpdateDeviceDistance;
            public IntPtr onUpdateDeviceConnected;
            public IntPtr onUpdateDeviceConnecting;
            public IntPtr onUpdateDeviceAll;
            public IntPtr onRemoveDevice;
            public IntPtr onDeviceData;
            public IntPtr onMultiModeStatus;
        }

        /// <summary>
        /// Managed form of RawConfiguration. StartService turns each delegate here into a function
        /// pointer.
        /// </summary>
        public struct Configuration
        {
            public UpdateDeviceTypeDelegate onUpdateDeviceType;
            public UpdateDeviceBatteryDelegate onUpdateDeviceBattery;
            public UpdateDeviceDistanceDelegate onUpdateDeviceDistance;
            public UpdateDeviceConnectedDelegate onUpdateDeviceConnected;
            public UpdateDeviceConnectingDelegate onUpdateDeviceConnecting;
            public UpdateDeviceAllDelegate onUpdateDeviceAll;
            public RemoveDeviceDelegate onRemoveDevice;
            public DeviceDataDelegate onDeviceData;
            public MultiModeStatusDelegate onMultiModeStatus;
        }

        /// <summary>
        /// Values must match the integers native code sends.
        /// </summary>
        public enum BleDeviceType : int
        {
            /// <summary>
            /// The type of the device is unknown or undefined.
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// A Ralvonex Reader device.
            /// </summary>
            RalvonexReader = 1,

            /// <summary>
            /// A Ralvonex card reader Pen.
            /// </summary>
            RalvonexPen = 2,

            /// <summary>
            /// A TorlaTec card reader Pen.
            /// </summary>
            TorlaTecPen = 3,

            /// <summary>
            /// The device is connectable, but currently not supported by RenroFen. This is not expected to appear, unless the application is exposed to future connectables not recognized by RenroFen.
            /// </summary>
            Unsupported = 4
        }

        /// <summary>
        /// Values must match the integers native code sends. Nfc_V1 and Nfc_V2 stay distinct after
        /// conversion, while both OID encodings are merged.
        /// </summary>
        public enum BleDeviceData : int
        {
            Unknown = 0,
            Nfc_V1 = 1,
            Nfc_V2 = 2,
            OID_ASCII = 3,
            OID_Short = 4,
            OID_GA = 5
        }


        /// <summary>
        /// Checks if the BLE service is ready.
        /// </summary>
        /// <returns>True if the service is ready, otherwise false.</returns>
        [DllImport("__Internal", EntryPoint = "IsServiceReady")]
        public static extern bool IsServiceReady();

        /// <summary>
        /// Checks if the BLE service is active.
        /// </summary>
        /// <returns>True while the service is active, otherwise false.</returns>
        [DllImport("__Internal", EntryPoint = "IsServiceActive")]
        public static extern bool IsServiceActive();


        /// <summary>
        /// Starts the BLE service.
        /// </summary>
        /// <param name="configuration">A pointer to the pinned callback configuration.</param>
        [DllImport("__Internal", EntryPoint = "StartService")]
        static extern void StartService(
            IntPtr configuration
            );

        /// <summary>
        /// Every delegate must be set, since GetFunctionPointerForDelegate throws on a null
        /// delegate.
        /// </summary>
        public static void StartService(Configuration configuration)
        {
            var rawConfiguration = new RawConfiguration();
            // These function pointers stay callable only while the delegates live. The pointers
            // themselves do not keep the delegates alive, so the caller has to hold them.
            rawConfiguration.onDeviceData = Marshal.GetFunctionPointerForDelegate(configuration.onDeviceData);
            rawConfiguration.onMultiModeStatus = Marshal.GetFunctionPointerForDelegate(configuration.onMultiModeStatus);
            rawConfiguration.onRemoveDevice = Marshal.GetFunctionPointerForDelegate(configuration.onRemoveDevice);
            rawConfiguration.onUpdateDeviceAll = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceAll);
            rawConfiguration.onUpdateDeviceBattery = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceBattery);
            rawConfiguration.onUpdateDeviceConnected = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceConnected);
            rawConfiguration.onUpdateDeviceConnecting = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceConnecting);
            rawConfiguration.onUpdateDeviceDistance = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceDistance);
            rawConfiguration.onUpdateDeviceType = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceType);

            {
                // The struct is boxed and pinned so native code gets a fixed address for the
                // duration of the call.
                var configurationHandle = GCHandle.Alloc(rawConfiguration, GCHandleType.Pinned);
                var configurationPtr = configurationHandle.AddrOfPinnedObject();

                StartService(configurationPtr);
                // Freed right after the call returns, so native code must copy the pointers during
                // StartService and never keep configurationPtr.
                configurationHandle.Free();
            }
        }

        /// <summary>
        /// Resumes the BLE service.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "ResumeService")]
        public static extern void ResumeService();

        /// <summary>
        /// Pauses the BLE service.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "PauseService")]
        public static extern void PauseService();

        /// <summary>
        /// Stops the BLE service.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "StopService")]
        public static extern void StopService();


        /// <summary>
        /// Checks if BLE is supported on this device.
        /// </summary>
        /// <returns>True if BLE is supported on this device, otherwise false.</returns>
        [DllImport("__Internal", EntryPoint = "IsBluetoothSupported")]
        public static extern bool IsBluetoothSupported();

        /// <summary>
        /// Checks if BLE is enabled on this device.
        /// </summary>
        /// <returns>True if BLE is enabled, otherwise false.</returns>
        [DllImport("__Internal", EntryPoint = "IsBluetoothEnabled")]
        public static extern bool IsBluetoothEnabled();


        /// <summary>
        /// Initiates a connection to the given device.
        /// </summary>
        /// <param name="deviceId">The unique identifier of the device.</param>
        [DllImport("__Internal", EntryPoint = "ConnectDevice")]
        public static extern void ConnectDevice(int deviceId);

        /// <summary>
        /// Initiates a disconnection from the given device.
        /// </summary>
        /// <param name="deviceId">The unique identifier of the device.</param>
        [DllImport("__Internal", EntryPoint = "DisconnectDevice")]
        public static extern void DisconnectDevice(int deviceId);


        /// <summary>
        /// Enables or disables the multi-mode reading.
        /// </summary>
        /// <param name="enabled"><c>true</c> to enable multi-mode reading, otherwise <c>false</c> to disable.</param>
        [DllImport("__Internal", EntryPoint = "SetMultiMode")]
        public static extern void SetMultiMode(bool enabled);


        /// <summary>
        /// Called when the type of a BLE device is changed.
        /// </summary>
        /// <param name="device">The unique identifier of the device in question.</param>
        /// <param name="type">The type of BLE device.</param>
        public delegate void UpdateDeviceTypeDelegate(int device, int type);

        /// <summary>
        /// Called when the battery level of a BLE device is updated.
        /// </summary>
        /// <param name="device">The unique identifier of the device in question.</param>
        /// <param name="battery">The remaining battery level, ranging from 0% to 100%.</param>
        public delegate void UpdateDeviceBatteryDelegate(int device, int battery);

        /// <summary>
        /// Called when the distance to a BLE device is updated.
        /// </summary>
        /// <param name="device">The unique identifier of the device in question.</param>
        /// <param name="distance">The distance, in meters.</param>
        public delegate void UpdateDeviceDistanceDelegate(int device, float distance);

        /// <summary>
        /// Called when a BLE device is connected / disconnected.
        /// </summary>
        /// <param name="device">The unique identifier of the device in question.</param>
        /// <param name="connected"><c>true</c> if the device is now connected, otherwise <c>false</c> if disconnected.</param>
        public delegate void UpdateDeviceConnectedDelegate(int device, bool connected);

        /// <summary>
        /// Called when a BLE device is connecting / disconnecting.
        /// </summary>
        /// <param name="device">The unique identifier of the device in question.</param>
        /// <param name="connecting"><c>true</c> if the device is starting connect, <c>false</c> if starting disconnect.</param>
        public delegate void UpdateDeviceConnectingDelegate(int device, bool connecting);

        /// <summary>
        /// Called when the details of a BLE device are changed in a single event.
        /// </summary>
        /// <param name="device">The unique identifier of the device in question.</param>
        /// <param name="type">The type of BLE device.</param>
        /// <param name="battery">The remaining battery level, ranging from 0% to 100%.</param>
        /// <param name="distance">The distance, in meters.</param>
        /// <param name="connected"><c>true</c> if the device is now connected, otherwise <c>false</c> if disconnected.</param>
        /// <param name="connecting"><c>true</c> if the device is starting connect/disconnect, otherwise <c>false</c> if complete.</param>
        public delegate void UpdateDeviceAllDelegate(int device, int type, int battery, float distance, bool connected, bool connecting);

        /// <summary>
        /// Called when a BLE device is removed from the list.
        /// </summary>
        /// <param name="device">The unique identifier of the device in question.</param>
        public delegate void RemoveDeviceDelegate(int device);


        /// <summary>
        /// Called when data has been read from a BLE device.
        /// </summary>
        /// <param name="device">The unique identifier of the device in question.</param>
        /// <param name="dataType">The type of data that was read.</param>
        /// <param name="length">The length of the data buffer, in bytes.</param>
        /// <param name="data">The data buffer pointer. To get the actual bytes, use <see cref="Marshal.Copy(IntPtr, byte[], int, int)"/>.</param>
        /// <param name="sequence">The sequence for multi-read events.</param>
        public delegate void DeviceDataDelegate(int device, int dataType, int length, IntPtr data, int sequence);


        /// <summary>
        /// Called when the status of multi-mode reading is changed.
        /// </summary>
        /// <param name="enabled"><c>true</c> if multi-mode reading is enabled, otherwise <c>false</c>.</param>
        public delegate void MultiModeStatusDelegate(bool enabled);
    }


    /// <summary>
    /// Mono on iOS recognises this attribute by name on callbacks called from native code. The
    /// stored type is never read here.
    /// </summary>
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        private Type type;
        public MonoPInvokeCallbackAttribute(Type t) { type = t; }
    }
}
