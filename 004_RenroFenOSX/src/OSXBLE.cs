/*
 * Declares the calls into the native osxble library and a wrapper that hands it a table of
 * callbacks. The caller fills a Configuration with delegates. StartService turns each delegate
 * into a native function pointer, lays the pointers out in RawConfiguration, pins that struct,
 * passes its address to the native start call, and then unpins it. The other calls (pause, resume,
 * connect or disconnect by integer id, multi mode) go straight to native code, and their results
 * come back only through those callbacks.
 */
using System;
using System.Runtime.InteropServices;

namespace RenroFen.OSX {


internal class OSXBLE
{
	//==============================================================================================
	// DLL
	private const string DLLName = "osxble";


	[DllImport(DLLName)]
	public static extern bool IsServiceReady();

	[DllImport(DLLName)]
	public static extern bool IsServiceActive();

	/// <summary>
	/// Kept private so callers must use the StartService(Configuration) overload, which builds and
	/// pins the struct this pointer has to address.
	/// </summary>
	[DllImport(DLLName)]
	private static extern void StartService(IntPtr configuration);

	[DllImport(DLLName)]
	public static extern void ResumeService();

	[DllImport(DLLName)]
	public static extern void PauseService();

	[DllImport(DLLName)]
	public static extern void StopService();

	[DllImport(DLLName)]
	public static extern bool IsBluetoothSupported();

	[DllImport(DLLName)]
	public static extern bool IsBluetoothEnabled();

	[DllImport(DLLName)]
	public static extern void ConnectDevice(int deviceId);

	[DllImport(DLLName)]
	public static extern void DisconnectDevice(int deviceId);

	[DllImport(DLLName)]
	public static extern void SetMultiMode(bool enabled);

	//==============================================================================================
	// Managed mirror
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
	};

	//==============================================================================================
	// Types
	public enum BleDeviceType : int
	{
		/// <summary>
		/// Native callbacks deliver these values as plain ints that are cast to this enum, so each
		/// number must keep matching what the native side sends; an unlisted number still casts and
		/// lands in the caller's default case.
		/// </summary>
		Unknown = 0,
		RalvonexReader = 1,
		RalvonexPen = 2,
		GolemArcanaPen = 3,
		Unsupported = 4
	}

	public enum BleDeviceData : int
	{
		Unknown = 0,
		Nfc_V1 = 1,
		Nfc_V2 = 2,
		OID_ASCII = 3,
		OID_Short = 4,
		OID_GA = 5
	}

	// Update delegates
	public delegate void UpdateDeviceTypeDelegate(int device, int type);

	public delegate void UpdateDeviceBatteryDelegate(int device, int battery);

	public delegate void UpdateDeviceDistanceDelegate(int device, float distance);

	public delegate void UpdateDeviceConnectedDelegate(int device, bool connected);

	public delegate void UpdateDeviceConnectingDelegate(int device, bool connecting);

	public delegate void UpdateDeviceAllDelegate(int device, int type, int battery, float distance, bool connected, bool connecting);

	public delegate void RemoveDeviceDelegate(int device);

	/// <summary>
	/// LayoutKind.Sequential places fields in declaration order with 4-byte packing, so this order
	/// is the layout native code reads; reordering or inserting a field shifts every callback slot
	/// after it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	private struct RawConfiguration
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
	};

	/// <summary>
	/// data points to length bytes of native memory; RenroFenOSX.OnNativeDeviceData copies them
	/// into a managed array before queuing anything.
	/// </summary>
	public delegate void DeviceDataDelegate(int device, int dataType, int length, IntPtr data, int sequence);

	public delegate void MultiModeStatusDelegate(bool enabled);

	//==============================================================================================
	// Service management
	public static void StartService(Configuration configuration)
	{
		// Create raw configuration
		RawConfiguration rawConfiguration;

		// GetFunctionPointerForDelegate throws ArgumentNullException for a null delegate, so every
		// Configuration field must be set before starting. The pointers it returns do not keep
		// their delegates alive, so the caller must hold the Configuration for as long as native
		// code may call back.
		rawConfiguration.onDeviceData = Marshal.GetFunctionPointerForDelegate(configuration.onDeviceData);
		rawConfiguration.onMultiModeStatus = Marshal.GetFunctionPointerForDelegate(configuration.onMultiModeStatus);
		rawConfiguration.onRemoveDevice = Marshal.GetFunctionPointerForDelegate(configuration.onRemoveDevice);
		rawConfiguration.onUpdateDeviceAll = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceAll);
		rawConfiguration.onUpdateDeviceBattery = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceBattery);
		rawConfiguration.onUpdateDeviceConnected = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceConnected);
		rawConfiguration.onUpdateDeviceConnecting = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceConnecting);
		rawConfiguration.onUpdateDeviceDistance = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceDistance);
		rawConfiguration.onUpdateDeviceType = Marshal.GetFunctionPointerForDelegate(configuration.onUpdateDeviceType);

		// Prepare raw configuration on heap
		GCHandle pinnedConfiguration = GCHandle.Alloc(rawConfiguration, GCHandleType.Pinned);

		// Pinning keeps the boxed struct at a fixed address while native code reads it; the handle
		// is freed right after the call, so the address is usable only during
		// StartService(IntPtr).
		IntPtr pinnedPointer = pinnedConfiguration.AddrOfPinnedObject();

		// Call service start
		StartService(pinnedPointer);

		// Release
		pinnedConfiguration.Free();
	}
}

} // RenroFen.OSX
