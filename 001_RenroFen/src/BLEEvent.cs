/*
 * Carries device notifications as small objects whose readonly fields are fixed when constructed.
 * Calling Execute with a RenroFenLib hands those values to exactly one handler on it, chosen by
 * the concrete type. Every device event has two constructors: the int form turns the id into a
 * string and chains to the string form, so handlers always receive string ids. Nothing here checks
 * ranges or nulls; values are passed on as given.
 */
namespace RenroFen
{
	/// <summary>
	/// This event is used to pass information about bluetooth actions to the <see cref="RenroFenLib"/> object overtime.
	/// This is required to pass information back to the main thread, because messages from Wrappers (such as Android or iOS) can only accept invocations on the main thread.
	/// </summary>
	internal abstract class BLEEvent
	{
		/// <summary>
		/// Runs on the main thread, where RenroFenLib handlers can be called.
		/// </summary>
		public abstract void Execute(RenroFenLib callbackObject);
	}

	/// <summary>
	/// Pairs a device id with its hardware address string for OnDeviceAddressEvent.
	/// </summary>
	internal class BLEDeviceAddressEvent : BLEEvent
	{
		readonly string device;
		readonly string address;

		/// <summary>
		/// The id is converted with ToString, so device 7 arrives as "7", the same key a caller
		/// passing "7" directly would produce.
		/// </summary>
		public BLEDeviceAddressEvent(int device, string address)
			: this(device.ToString(), address)
		{ }

		public BLEDeviceAddressEvent(string device, string address)
		{
			this.device = device;
			this.address = address;
		}

		public override void Execute(RenroFenLib callbackObject)
		{
			callbackObject.OnDeviceAddressEvent(device, address);
		}
	}

	/// <summary>
	/// Carries a battery reading; no clamping or range check happens before OnDeviceBatteryEvent.
	/// </summary>
	internal class BLEDeviceBatteryEvent : BLEEvent
	{
		readonly string device;
		readonly int battery;

		public BLEDeviceBatteryEvent(int device, int battery)
			: this(device.ToString(), battery)
		{ }

		public BLEDeviceBatteryEvent(string device, int battery)
		{
			this.device = device;
			this.battery = battery;
		}

		public override void Execute(RenroFenLib callbackObject)
		{
			callbackObject.OnDeviceBatteryEvent(device, battery);
		}
	}

	/// <summary>
	/// Both true and false go to the same handler, OnDeviceConnectedEvent, which must branch on the
	/// flag.
	/// </summary>
	internal class BLEDeviceConnectedEvent : BLEEvent
	{
		readonly string device;
		readonly bool connected;

		public BLEDeviceConnectedEvent(int device, bool connected)
			: this(device.ToString(), connected)
		{ }

		public BLEDeviceConnectedEvent(string device, bool connected)
		{
			this.device = device;
			this.connected = connected;
		}

		public override void Execute(RenroFenLib callbackObject)
		{
			callbackObject.OnDeviceConnectedEvent(device, connected);
		}
	}

	/// <summary>
	/// Reports the connecting state; like the connected event, both values share one handler.
	/// </summary>
	internal class BLEDeviceConnectingEvent : BLEEvent
	{
		readonly string device;
		readonly bool connecting;

		public BLEDeviceConnectingEvent(int device, bool connecting)
			: this(device.ToString(), connecting)
		{ }

		public BLEDeviceConnectingEvent(string device, bool connecting)
		{
			this.device = device;
			this.connecting = connecting;
		}

		public override void Execute(RenroFenLib callbackObject)
		{
			callbackObject.OnDeviceConnectingEvent(device, connecting);
		}
	}

	internal class BLEDeviceDataEvent : BLEEvent
	{
		readonly string device;
		readonly DeviceDataType dataType;
		readonly int sequence;
		readonly byte[] data;

		/// <summary>
		/// The constructors take data before sequence, but Execute passes sequence before data, so
		/// keep the two orders in mind when editing either side.
		/// </summary>
		public BLEDeviceDataEvent(int device, DeviceDataType dataType, byte[] data, int sequence)
			: this(device.ToString(), dataType, data, sequence)
		{ }

		public BLEDeviceDataEvent(string device, DeviceDataType dataType, byte[] data, int sequence)
		{
			this.device = device;
			this.dataType = dataType;
			this.sequence = sequence;
			// The array reference is stored as given, not copied, so later writes to the caller's
			// array are visible when Execute runs.
			this.data = data;
		}

		public override void Execute(RenroFenLib callbackObject)
		{
			callbackObject.OnDeviceDataEvent(device, dataType, sequence, data);
		}
	}

	internal class BLEDeviceDistanceEvent : BLEEvent
	{
		readonly string device;
		readonly float distance;

		public BLEDeviceDistanceEvent(int device, float distance)
			: this(device.ToString(), distance)
		{ }

		public BLEDeviceDistanceEvent(string device, float distance)
		{
			this.device = device;
			this.distance = distance;
		}

		public override void Execute(RenroFenLib callbackObject)
		{
			callbackObject.OnDeviceDistanceEvent(device, distance);
		}
	}

	/// <summary>
	/// Delivers a device's type, battery, distance, connected and connecting state together in one
	/// call to OnDeviceAllEvent rather than as several separate events.
	/// </summary>
	internal class BLEDeviceFullEvent : BLEEvent
	{
		readonly string device;
		readonly BLEDeviceType deviceType;
		readonly int battery;
		readonly float distance;
		readonly bool connected;
		readonly bool connecting;

		public BLEDeviceFullEvent(int device, BLEDeviceType deviceType, int battery, float distance, bool connected, bool connecting)
			: this(device.ToString(), deviceType, battery, distance, connected, connecting)
		{ }

		public BLEDeviceFullEvent(string device, BLEDeviceType deviceType, int battery, float distance, bool connected, bool connecting)
		{
			this.device = device;
			this.deviceType = deviceType;
			this.battery = battery;
			this.distance = distance;
			this.connected = connected;
			this.connecting = connecting;
		}

		public override void Execute(RenroFenLib callbackObject)
		{
			callbackObject.OnDeviceAllEvent(device, deviceType, battery, distance, connected, connecting);
		}
	}

	/// <summary>
	/// Only the device id is needed to tell the handler which device to drop.
	/// </summary>
	internal class BLEDeviceRemovedEvent : BLEEvent
	{
		readonly string device;

		public BLEDeviceRemovedEvent(int device)
			: this(device.ToString())
		{ }

		public BLEDeviceRemovedEvent(string device)
		{
			this.device = device;
		}

		public override void Execute(RenroFenLib callbackObject)
		{
			callbackObject.OnRemoveDeviceEvent(device);
		}
	}

	/// <summary>
	/// Forwards the kind of shutdown together with the device id.
	/// </summary>
	internal class BLEDeviceShutdownEvent : BLEEvent
	{
		readonly string device;
		readonly DeviceShutdownType type;

		public BLEDeviceShutdownEvent(int device, DeviceShutdownType type)
			: this(device.ToString(), type)
		{ }

		public BLEDeviceShutdownEvent(string device, DeviceShutdownType type)
		{
			this.device = device;
			this.type = type;
		}

		public override void Execute(RenroFenLib callbackObject)
		{
			callbackObject.OnDeviceShutdownEvent(device, type);
		}
	}

	/// <summary>
	/// Sets which reader type the id belongs to, through OnDeviceTypeEvent.
	/// </summary>
	internal class BLEDeviceTypeEvent : BLEEvent
	{
		readonly string device;
		readonly BLEDeviceType deviceType;

		public BLEDeviceTypeEvent(int device, BLEDeviceType deviceType)
			: this(device.ToString(), deviceType)
		{ }

		public BLEDeviceTypeEvent(string device, BLEDeviceType deviceType)
		{
			this.device = device;
			this.deviceType = deviceType;
		}

		public override void Execute(RenroFenLib callbackObject)
		{
			callbackObject.OnDeviceTypeEvent(device, deviceType);
		}
	}

	/// <summary>
	/// The only event with no device id; it reports a single setting for the whole library.
	/// </summary>
	internal class BLEMultiModeEvent : BLEEvent
	{
		readonly bool multiMode;

		public BLEMultiModeEvent(bool multiMode)
		{
			this.multiMode = multiMode;
		}

		public override void Execute(RenroFenLib callbackObject)
		{
			callbackObject.OnMultiModeEvent(multiMode);
		}
	}
}
