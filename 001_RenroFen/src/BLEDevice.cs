using System;
using UnityEngine;

namespace RenroFen
{
	/// <summary>
	/// Represents a device we connect or have connected to.
	/// </summary>
	public sealed class BLEDevice
	{
		/// <summary>
		/// The identifier of this device.
		/// </summary>
		public string Id { get { return id; } }
		readonly string id;

		/// <summary>
		/// The bluetooth hardware address of the device.
		/// </summary>
		public string Address { get { return address; } internal set { address = value; } }
		string address = "";

		/// <summary>
		/// The type of reader the device is.
		/// </summary>
		public BLEDeviceType DeviceType { get { return deviceType; } internal set { deviceType = value; } }
		BLEDeviceType deviceType;

		/// <summary>
		/// Device battery amount.
		/// </summary>
		public int Battery { get { return battery; } internal set { battery = value; } }
		int battery;

		/// <summary>
		/// Current distance of the device, relative to RSSI, if supported on this platform.
		/// </summary>
		public float Distance { get { return distance; } internal set { distance = value; } }
		float distance;

		/// <summary>
		/// Indicates if the device is connected or not.
		/// </summary>
		public bool IsConnected
		{
			get { return connected; }
			internal set
			{
				// Events fire only when the value actually changes. Setting the same value again
				// raises nothing.
				if (connected != value)
				{
					connected = value;
					if (connected) OnConnectedInvoke();
					else OnDisconnectedInvoke();
				}
			}
		}
		bool connected;

		/// <summary>
		/// Indicates if the device is currently attempting to connect.
		/// </summary>
		public bool IsConnecting
		{
			get { return connecting; }
			internal set
			{
				// Clearing connecting while not connected raises FailedToConnect. An
				// implementation reporting success must set IsConnected to true before it clears
				// IsConnecting. Otherwise a failure is raised first.
				if (connecting != value)
				{
					connecting = value;
					if (!connected && !connecting)
					{
						OnFailedConnectToDeviceInvoke();
					}
				}
			}
		}
		bool connecting;

		public bool HasData { get { return currentData != null; } }
		public int DataSequence { get { return currentDataSequence; } }
		public byte[] Data { get { return currentData; } }
		byte[] currentData;
		/// <summary>
		/// Starts at -1, and HasData is false until the first accepted data arrives.
		/// </summary>
		int currentDataSequence = -1;

		public event BLEDeviceCallback Connected
		{
			add
			{
				connectedInvoker += value;
			}
			remove
			{
				connectedInvoker -= value;
			}
		}

		public event BLEDeviceCallback Disconnected
		{
			add
			{
				disconnectedInvoker += value;
			}
			remove
			{
				disconnectedInvoker -= value;
			}
		}

		public event BLEDeviceCallback FailedToConnect
		{
			add
			{
				failedToConnectInvoker += value;
			}
			remove
			{
				failedToConnectInvoker -= value;
			}
		}

		public event BLEDataReceivedCallback DataReceived
		{
			add
			{
				dataReceivedInvoker += value;
			}
			remove
			{
				dataReceivedInvoker -= value;
			}
		}

		internal BLEDevice(string id)
		{
			this.id = id;
		}

		/// <summary>
		/// Returns false and keeps the previous data when the type is not supported for this device
		/// type. It does the same for a reader payload matching the HID sequence and data.
		/// Otherwise the order is: store, broadcast, device handlers, then global BLE handlers.
		/// </summary>
		internal bool OnReceivedData(DeviceDataType dataType, int sequence, byte[] data)
		{
			if (!SupportsDataType(dataType))
			{
				Debug.LogError("Received unsupported data type for device [" + deviceType + "]: " + dataType);
				return false;
			}

			if (deviceType == BLEDeviceType.RalvonexReader)
			{
				// Both the sequence and the bytes must match for the payload to be dropped. A
				// match changes no state and raises no event.
				if (RenroFenBase.HIDSequence == sequence && RenroFenBase.CompareData(data, RenroFenBase.HIDData))
				{
					return false;
				}
			}

			currentDataSequence = sequence;
			// The array is stored as received, so Data and every handler see the same array.
			currentData = data;

			CommunicationHelper.BroadcastBLEData(dataType, data);
			OnDataReceivedInvoke(dataType, sequence, data);
			return true;
		}

		bool SupportsDataType(DeviceDataType dataType)
		{
			if (deviceType == BLEDeviceType.RalvonexReader)
			{
				return dataType == DeviceDataType.NFCv1 || dataType == DeviceDataType.NFCv2;
			}
			else if (deviceType == BLEDeviceType.RalvonexPen)
			{
				return dataType == DeviceDataType.RalvonexPen || dataType == DeviceDataType.PenCoordinates;
			}
			else if (deviceType == BLEDeviceType.GolemArcanaPen)
			{
				return dataType == DeviceDataType.GolemArcana;
			}
			// Any device type not listed above supports no data type, so all of its data is
			// rejected.
			return false;
		}

		/// <summary>
		/// Device handlers run first. If they throw, the exception is logged and the global BLE
		/// event is still raised.
		/// </summary>
		void OnConnectedInvoke()
		{
			try
			{
				BLEDeviceCallback callback = connectedInvoker;
				if (callback != null)
					callback(this);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			BLE.OnDeviceConnectedInvoke(this);
		}

		void OnDisconnectedInvoke()
		{
			try
			{
				BLEDeviceCallback callback = disconnectedInvoker;
				if (callback != null)
					callback(this);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			BLE.OnDeviceDisconnectedInvoke(this);
		}

		void OnFailedConnectToDeviceInvoke()
		{
			try
			{
				BLEDeviceCallback callback = failedToConnectInvoker;
				if (callback != null)
					callback(this);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			BLE.OnDeviceFailedToConnectInvoke(this);
		}

		void OnDataReceivedInvoke(DeviceDataType dataType, int sequence, byte[] data)
		{
			try
			{
				BLEDataReceivedCallback callback = dataReceivedInvoker;
				if (callback != null)
					callback(this, dataType, sequence, data);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			BLE.OnDeviceDataReceivedInvoke(this, dataType, sequence, data);
		}

		/// <summary>
		/// Connect to device.
		/// If we are already connected or attempting to connect, this does nothing.
		/// Then there are also some platform-specified issues that prevent from using this method.
		/// </summary>
		/// <returns>Returns true if attempt to connect to device is successful.</returns>
		public bool Connect()
		{
			if (!connected && !connecting)
			{
				// The field is set directly rather than through the property, so starting an
				// attempt raises no event. A false return leaves the state unchanged.
				bool success = BLE.ConnectDevice(this);
				if (success)
					connecting = true;
				return success;
			}
			return false;
		}

		/// <summary>
		/// Disconnect from device.
		/// </summary>
		public void Disconnect()
		{
			if (connected || connecting)
			{
				// Does not change connected or connecting itself. They change only when the
				// implementation sets the properties.
				BLE.DisconnectDevice(this);
			}
		}

		public override string ToString()
		{
			return string.Format("{0} [{1}]", address, deviceType);
		}

		BLEDeviceCallback connectedInvoker;
		BLEDeviceCallback disconnectedInvoker;
		BLEDeviceCallback failedToConnectInvoker;
		BLEDataReceivedCallback dataReceivedInvoker;
	}
}
