/*
 * Declares the P/Invoke surface of the native WindowsBLE library: the enums and callback
 * signatures it uses and its exported entry points. StartService turns the managed delegates in
 * Configuration into native function pointers and lays them out in RawConfiguration, whose field
 * order and packing must match the native struct. That struct is pinned while its address is
 * passed to the native start call. The other entry points are plain exports called directly by
 * RenroFenWindows.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace RenroFen.Windows
{
    static class WindowsBLE
    {
        // =========================================================================
        // ENUMS

        public enum BleDeviceData
        {
            /// <summary>
            /// Members take the default values 0 to 5, and native integers are cast straight to
            /// them, so the order must match the native values.
            /// </summary>
            Unknown,
            Nfc_V1,
            Nfc_V2,
            OID_ASCII,
            OID_Short,
            OID_GA,
        };

        /// <summary>
        /// Default values 0 to 4, cast from native ints the same way. Unsupported has no case in
        /// ConvertDeviceType and becomes Unknown.
        /// </summary>
        public enum BleDeviceType
        {
            Unknown,
            BadanamuReader,
            BadanamuPen,
            GolemArcanaPen,
            Unsupported
        };

        // =========================================================================
        // DELEGATES

        public delegate void UpdateDeviceTypeDelegate(int device, int type);
        public delegate void UpdateDeviceBatteryDelegate(int device, int battery);
        public delegate void UpdateDeviceDistanceDelegate(int device, float distance);
        public delegate void UpdateDeviceConnectedDelegate(int device, bool connected);
        public delegate void UpdateDeviceConnectingDelegate(int device, bool connecting);
        public delegate void UpdateDeviceAllDelegate(int device, int type, int battery, float distance, bool connected, bool connecting);
        public delegate void RemoveDeviceDelegate(int device);
        /// <summary>
        /// data points to length bytes in native memory. The receiving handler copies them out.
        /// </summary>
        public delegate void DeviceDataDelegate(int device, int dataType, int length, IntPtr data, int sequence);
        public delegate void MultiModeStatusDelegate(bool enabled);

        // =========================================================================
        // STRUCTURES

        public struct Configuration
        {
            /// <summary>
            /// Each field must be non-null: StartService converts every one with
            /// GetFunctionPointerForDelegate, which throws on null.
            /// </summary>
            public UpdateDeviceTypeDelegate onUpdateDeviceType;
            public UpdateDeviceBatteryDelegate onUpdateDeviceBattery;
            public UpdateDeviceDistanceDelegate onUpdateDeviceDistance;
            public UpdateDeviceConnectedDelegate onUpdateDeviceConnected;
            public UpdateDeviceConnectingDelegate onUpdateDeviceConnecting;
            public UpdateDeviceAllDelegate onUpdateDeviceAll;
            public RemoveDeviceDelegate onRemoveDevice;
            public DeviceDataDelegate onDeviceData;
            public MultiModeStatusDelegate onMultiModeStatus;
        };

        /// <summary>
        /// Sequential layout with 4-byte packing fixes the order and offsets the native side reads,
        /// so fields may not be reordered, added or removed here alone.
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

        // =========================================================================
        // NATIVE

        const string DLLName = "WindowsBLE";

        /// <summary>
        /// Private overload. Callers use the public StartService below, which builds and pins the
        /// pointer it takes.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "WinBLEStartService", CallingConvention = CallingConvention.Cdecl)]
        static extern bool StartService(IntPtr configuration);

        [DllImport(DLLName, EntryPoint = "WinBLEResumeService", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ResumeService();

        [DllImport(DLLName, EntryPoint = "WinBLEPauseService", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PauseService();

        [DllImport(DLLName, EntryPoint = "WinBLEStopService", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopService();

        [DllImport(DLLName, EntryPoint = "WinBLEIsSupported", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsBluetoothSupported();

        [DllImport(DLLName, EntryPoint = "WinBLEIsEnabled", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsBluetoothEnabled();

        [DllImport(DLLName, EntryPoint = "WinBLEEnable", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool EnableBluetooth(bool enable);

        [DllImport(DLLName, EntryPoint = "WinBLEConnectDevice", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ConnectDevice(int deviceId);

        [DllImport(DLLName, EntryPoint = "WinBLEDisconnectDevice", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DisconnectDevice(int deviceId);

        [DllImport(DLLName, EntryPoint = "WinBLESetMultiMode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMultiMode(bool enabled);

        // =========================================================================
        // IMPLEMENTATIONS

        public static void StartService(Configuration configuration)
        {
            // Each delegate becomes a native-callable pointer, valid only while that delegate is
            // not collected.
            var raw = new RawConfiguration()
            {
                onUpdateDeviceType = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceType),
                onUpdateDeviceBattery = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceBattery),
                onUpdateDeviceDistance = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceDistance),
                onUpdateDeviceConnected = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceConnected),
                onUpdateDeviceConnecting = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceConnecting),
                onUpdateDeviceAll = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceAll),
                onRemoveDevice = Marshal.GetFunctionPointerForDelegate(configuration.onRemoveDevice),
                onDeviceData = Marshal.GetFunctionPointerForDelegate(configuration.onDeviceData),
                onMultiModeStatus = Marshal.GetFunctionPointerForDelegate(configuration.onMultiModeStatus),
            };
            // Pinning stops the garbage collector from moving the struct while its address is
            // handed to native code.
            var handle = GCHandle.Alloc(raw, GCHandleType.Pinned);
            {
                var ptr = handle.AddrOfPinnedObject();
                StartService(ptr);
                // The pin lasts only for the StartService call and is released as soon as it
                // returns.
                handle.Free();
            }
        }
    }
}
