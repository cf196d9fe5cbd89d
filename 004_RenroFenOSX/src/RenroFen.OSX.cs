/*
 * Connects the RenroFenLib platform layer to the native macOS Bluetooth LE service for player and
 * editor builds. Initialize registers instance methods as native callbacks and starts the service.
 * Each callback logs its arguments, converts native type codes to the library's enums and queues
 * an event through PushEvent. A device is identified by its native integer id, which is published
 * as a decimal string address that ConnectDevice and DisconnectDevice parse back. Focus changes
 * pause and resume the service, and failures in native calls are logged rather than thrown.
 */
using System;
using UnityEngine;
using System.Text;


namespace RenroFen.OSX {


[RenroFenPlatformImplAttribute(RuntimePlatform.OSXPlayer, RuntimePlatform.OSXEditor)]
[AddComponentMenu("")]
internal sealed class RenroFenOSX : RenroFenLib
{
	/// <summary>
	/// Held in a field so the callback delegates stay reachable while the service runs, because the
	/// native function pointers made from them do not keep them alive.
	/// </summary>
	private OSXBLE.Configuration configuration;

	public override void Initialize()
	{
		try {
			// Create native configuration struct
			configuration = new OSXBLE.Configuration();

			configuration.onUpdateDeviceAll = OnNativeUpdateDeviceAll;
			configuration.onUpdateDeviceBattery = OnNativeUpdateDeviceBattery;
			configuration.onUpdateDeviceConnected = OnNativeUpdateDeviceConnected;
			configuration.onUpdateDeviceConnecting = OnNativeUpdateDeviceConnecting;
			configuration.onUpdateDeviceDistance = OnNativeUpdateDeviceDistance;
			configuration.onUpdateDeviceType = OnNativeUpdateDeviceType;
			configuration.onRemoveDevice = OnNativeRemoveDevice;
			configuration.onDeviceData = OnNativeDeviceData;
			configuration.onMultiModeStatus = OnNativeMultiModeStatus;

			// Start service
			OSXBLE.StartService(configuration);
		}
		catch (Exception e) {
			Debug.LogException(e);
		}
	}

	public override void Uninitialize()
	{
		try {
			// Stop service
			OSXBLE.StopService();
		}
		catch (Exception e) {
			Debug.LogException(e);
		}
	}

	public override bool IsBluetoothSupported()
	{
		try {
			return (OSXBLE.IsBluetoothSupported());
		}
		catch (Exception e) {
			Debug.LogException(e);
			return false;
		}

	}

	public override bool IsBluetoothEnabled()
	{
		try {
			return (OSXBLE.IsBluetoothEnabled());
		}
		catch (Exception e) {
			Debug.LogException(e);
			return false;
		}
	}

	public override bool ConnectDevice(BLEDevice device)
	{
		// The null check sits outside the try, so a null device reaches the caller as
		// ArgumentNullException instead of a logged false.
		if (device == null) {
			throw new ArgumentNullException("device");
		}

		try {
			// The address is the decimal id pushed by the native callbacks: device 7 becomes "7"
			// and parses back to 7. A non-numeric address throws FormatException, which is logged
			// and returns false. A true result only means the native call returned; connection
			// state arrives later through OnNativeUpdateDeviceConnected.
			OSXBLE.ConnectDevice(Int32.Parse(device.Address));
			return true;
		}
		catch (Exception e) {
			Debug.LogException(e);
			return false;
		}
	}

	public override void DisconnectDevice(BLEDevice device)
	{
		if (device == null) {
			throw new ArgumentNullException("device");
		}

		try {
			OSXBLE.DisconnectDevice(Int32.Parse(device.Address));
		}
		catch (Exception e) {
			Debug.LogException(e);
		}
	}

	public override void SetMultiMode(bool enabled)
	{
		try {
			OSXBLE.SetMultiMode(enabled);
		}
		catch (Exception e) {
			Debug.LogException(e);
		}
	}

	protected override void OnGainedFocus()
	{
		try {
			// Resume service
			OSXBLE.ResumeService();
		}
		catch (Exception e) {
			Debug.LogException(e);
		}
	}

	protected override void OnLostFocus()
	{
		try {
			// Pause service
			OSXBLE.PauseService();
		}
		catch (Exception e) {
			Debug.LogException(e);
		}
	}

	private static BLEDeviceType ConvertDeviceType(int deviceType)
	{
		return ConvertDeviceType((OSXBLE.BleDeviceType)deviceType);
	}

	/// <summary>
	/// Unknown, Unsupported and any unlisted number all collapse to BLEDeviceType.Unknown.
	/// </summary>
	private static BLEDeviceType ConvertDeviceType(OSXBLE.BleDeviceType deviceType)
	{
		switch (deviceType) {
			case OSXBLE.BleDeviceType.RalvonexReader:
				return BLEDeviceType.RalvonexReader;

			case OSXBLE.BleDeviceType.RalvonexPen:
				return BLEDeviceType.RalvonexPen;

			case OSXBLE.BleDeviceType.GolemArcanaPen:
				return BLEDeviceType.GolemArcanaPen;

			default:
				return BLEDeviceType.Unknown;
		}
	}

	private static DeviceDataType ConvertDataType(int dataType)
	{
		return ConvertDataType((OSXBLE.BleDeviceData)dataType);
	}

	private static DeviceDataType ConvertDataType(OSXBLE.BleDeviceData dataType)
	{
		switch (dataType) {
			case OSXBLE.BleDeviceData.Nfc_V1:
				return DeviceDataType.NFCv1;

			case OSXBLE.BleDeviceData.Nfc_V2:
				return DeviceDataType.NFCv2;

			// Both OID encodings map to RalvonexPen (the pen's OID) because OnNativeDeviceData turns ASCII payloads
			// into the same two-byte form.
			case OSXBLE.BleDeviceData.OID_ASCII:
			case OSXBLE.BleDeviceData.OID_Short:
				return DeviceDataType.RalvonexPen;

			case OSXBLE.BleDeviceData.OID_GA:
				return DeviceDataType.GolemArcana;

			default:
				return DeviceDataType.Unknown;
		}
	}

	// Native callbacks
	private void OnNativeUpdateDeviceType(int device, int type)
	{
		Debug.Log(String.Format("OnNativeUpdateDeviceType {0} {1}", device, type));

		BLEDeviceType bleType = ConvertDeviceType(type);
		PushEvent(new BLEDeviceTypeEvent(device, bleType));
		// Every type update is followed by an address event holding the id's decimal string, which
		// gives ConnectDevice an address it can parse for each device seen.
		PushEvent(new BLEDeviceAddressEvent(device, device.ToString()));
	}

	private void OnNativeUpdateDeviceBattery(int device, int battery)
	{
		Debug.Log(String.Format("OnNativeUpdateDeviceBattery {0} {1}", device, battery));

		PushEvent(new BLEDeviceBatteryEvent(device, battery));
	}

	private void OnNativeUpdateDeviceDistance(int device, float distance)
	{
		Debug.Log(String.Format("OnNativeUpdateDeviceDistance {0} {1}", device, distance));

		PushEvent(new BLEDeviceDistanceEvent(device, distance));
	}

	private void OnNativeUpdateDeviceConnected(int device, bool connected)
	{
		Debug.Log(String.Format("OnNativeUpdateDeviceConnected {0} {1}", device, connected));

		PushEvent(new BLEDeviceConnectedEvent(device, connected));
	}

	private void OnNativeUpdateDeviceConnecting(int device, bool connecting)
	{
		Debug.Log(String.Format("OnNativeUpdateDeviceConnecting {0} {1}", device, connecting));

		PushEvent(new BLEDeviceConnectingEvent(device, connecting));
	}

	private void OnNativeUpdateDeviceAll(int device, int type, int battery, float distance, bool connected, bool connecting)
	{
		Debug.Log(String.Format("OnNativeUpdateDeviceAll {0} {1} {2} {3} {4} {5}", device, type, battery, distance, connected, connecting));

		BLEDeviceType bleType = ConvertDeviceType(type);
		PushEvent(new BLEDeviceFullEvent(device, bleType, battery, distance, connected, connecting));
		PushEvent(new BLEDeviceAddressEvent(device, device.ToString()));
	}

	private void OnNativeRemoveDevice(int device)
	{
		Debug.Log(String.Format("OnNativeRemoveDevice {0}", device));

		PushEvent(new BLEDeviceRemovedEvent(device));
	}

	private void OnNativeDeviceData(int device, int dataType, int length, IntPtr data, int sequence)
	{
		Debug.Log(String.Format("OnNativeDeviceData {0} {1} {2}", device, dataType, length));

		try {
			// Convert type
			DeviceDataType type = ConvertDataType(dataType);

			// Copy data to managed buffer
			byte[] dataCopy = new byte[length];
			// The bytes are copied before the callback returns. A length of 0 yields an empty
			// array, and a negative length makes the allocation above throw, so the catch logs it
			// and no event is pushed.
			System.Runtime.InteropServices.Marshal.Copy(data, dataCopy, 0, length);

			// Process data for backwards compatibility
			byte[] oidData = dataCopy;

			// Only OID_ASCII payloads are rewritten; every other data type is passed on as the raw
			// copied bytes.
			switch ((OSXBLE.BleDeviceData)dataType) {
				case OSXBLE.BleDeviceData.OID_ASCII:
					// Parse ASCII to short value
					string asciiData = Encoding.ASCII.GetString(dataCopy);
					asciiData = asciiData.Trim();

					int oidValue = 0;
					// TryParse leaves oidValue at 0 when the trimmed text is not a number, so bad
					// input becomes [0, 0] rather than an exception.
					Int32.TryParse(asciiData, out oidValue);

					oidData = new byte[2];
					// The value is stored little-endian and only bits 0 to 15 are kept: " 1234 "
					// trims to 1234 = 0x04D2, giving [0xD2, 0x04], while 70000 loses its upper
					// bits.
					oidData[0] = (byte)(oidValue & 0xFF);
					oidData[1] = (byte)(oidValue >> 8);
					break;

			}

			PushEvent(new BLEDeviceDataEvent(device, type, oidData, sequence));
		}
		catch (Exception e) {
			Debug.LogException(e);
		}
	}

	private void OnNativeMultiModeStatus(bool enabled)
	{
		Debug.Log(String.Format("OnNativeMultiModeStatus {0}", enabled));

		PushEvent(new BLEMultiModeEvent(enabled));
	}
}

} // RenroFen.OSX
