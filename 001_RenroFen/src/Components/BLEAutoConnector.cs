using System.Collections.Generic;
using UnityEngine;

namespace RenroFen.Components
{
	/// <summary>
	/// This component auto connects to devices specified in the inspector.
	/// You can have as many connectors in a scene as you want, however keep in mind that this may impose performance issues as each one evaluates devices.
	/// </summary>
	[AddComponentMenu("RenroFen/BLE Auto Connector")]
	public class BLEAutoConnector : MonoBehaviour
	{
		[Tooltip("Whenever there is an auto-connector already existing, this one replaces it.")]
		[SerializeField]
		private bool replaceOldAutoConnector = true;

		[Tooltip("If this object will survive scene loads.")]
		[SerializeField]
		private bool dontDestroyOnLoad;

		[Tooltip("If bluetooth is not enabled, ask the user to enable it.")]
		[SerializeField]
		private bool askToEnableBLE;

		[SerializeField, Tooltip("If muli-mode is used. Be aware that this only works with Ralvonex Nfc Reader currently.")]
		private bool useMultiMode;

		[Tooltip("The maximum count of allowed connections. Have in mind that some devices and platforms might have strict limitations of this.")]
		[SerializeField]
		private int maxConnectionCount = 1;

		[Tooltip("The list of device types to automatically connect to.")]
		[SerializeField]
		private BLEDeviceType[] deviceTypes;

		[Tooltip("The priority used when selecting devices to connect to.")]
		[SerializeField]
		private DevicePriority devicePriority = DevicePriority.Distance;

		[Tooltip("The maximum distance for auto-connection.")]
		[SerializeField]
		private float maximumDistance = 20;

		[SerializeField, Tooltip("The amount of seconds to timeout a device we failed to connect to before we try again.")]
		private float failedConnectTimeout = 5;

		[Tooltip("How often auto connector should update the connections (seconds).")]
		[SerializeField]
		private float evaluateTimeFrequency = 1;

		[Tooltip("Prints messages in the log.")]
		[SerializeField]
		private bool printInLog = true;

		bool isPaused;
		float lastEvaulateTime;
		bool isBLESupported;
		List<Device> discoveredDevices = new List<Device>();
		List<Device> matchedDevices = new List<Device>();
		/// <summary>
		/// Only one connector is registered here at a time. Awake decides whether a newer one
		/// replaces it.
		/// </summary>
		static BLEAutoConnector instance;



		public System.Action<BLEDevice> onConnectAttempt;

		protected void Awake()
		{
			// Destroy removes the component, not its GameObject, and the removal is delayed until
			// the end of the frame. When this component gives way and returns early,
			// isBLESupported stays false, so OnEnable subscribes to nothing.
			if (instance != null)
			{
				if (replaceOldAutoConnector)
				{
					Destroy(instance);
					PrintLog("Replacing old auto-connector.");
				}
				else
				{
					Destroy(this);
					return;
				}
			}
			instance = this;

			// Read once here. OnEnable and OnDisable both depend on this value from Awake.
			isBLESupported = BLE.IsBluetoothSupported;
			PrintLog("BLE supported: " + isBLESupported);

			// Multi-mode is set now only if Bluetooth is already on. Otherwise it is set after the
			// user approves. If Bluetooth is off and askToEnableBLE is false, it is never set.
			if (BLE.IsBluetoothEnabled)
			{
				if (useMultiMode) PrintLog("Enabling BLE multi-mode.");
				BLE.MultiMode = useMultiMode;
			}
			else if (askToEnableBLE)
			{
				PrintLog("Bluetooth was not enabled, asking user to enable it.");
				BLE.RequestEnableBluetooth(BLE_EnableResponse);
			}

			if (dontDestroyOnLoad) DontDestroyOnLoad(this);
		}

		protected void OnDestroy()
		{
			if (instance == this) instance = null;
		}

		protected void OnEnable()
		{
			if (isBLESupported)
			{
				BLE.DeviceDetected += BLE_DeviceDetected;
				BLE.DeviceRemoved += BLE_DeviceRemoved;

				// Devices found before this component was enabled are replayed through the
				// detection handler so they are tracked too.
				BLEDevice[] devices = BLE.GetDeviceList();
				for (int i = 0; i < devices.Length; i++)
				{
					BLE_DeviceDetected(devices[i]);
				}
			}
		}

		protected void OnDisable()
		{
			if (isBLESupported)
			{
				BLE.DeviceDetected -= BLE_DeviceDetected;
				BLE.DeviceRemoved -= BLE_DeviceRemoved;
			}

			lock (discoveredDevices)
			{
				discoveredDevices.Clear();
			}
		}

		protected void OnApplicationFocus(bool focusState)
		{
			isPaused = !focusState;
		}

		protected void Update()
		{
			if (isPaused) return;

			// Uses unscaled time so timeScale does not slow evaluation. lastEvaulateTime starts at
			// 0, so with a frequency of 1 the first evaluation happens once unscaledTime reaches
			// 1.
			float dt = Time.unscaledTime - lastEvaulateTime;
			if (dt >= evaluateTimeFrequency)
			{
				EvaluateDevices();
			}
		}

		void BLE_DeviceDetected(BLEDevice device)
		{
			PrintLog("Discovered device: " + device.Address + " (" + device.DeviceType + ")");

			device.Connected += device_Connected;
			device.Disconnected += device_Disconnected;
			device.FailedToConnect += device_FailedToConnect;

			lock (discoveredDevices)
			{
				// No duplicate check is made before adding.
				discoveredDevices.Add(new Device(device));
			}

			//sometimes in windows the found device gets already auto-connected
			//try connect when device becomes connected to fix this
			if (device.IsConnected)
			{
				// Calls the same handler a later connection would, so a device that is already
				// connected gets the same handling.
				device_Connected(device);
			}
		}

		void BLE_DeviceRemoved(BLEDevice device)
		{
			PrintLog("Lost device: " + device.Address);

			device.Connected -= device_Connected;
			device.Disconnected -= device_Disconnected;
			device.FailedToConnect -= device_FailedToConnect;

			Device d = FindDevice(device);
			if (d != null)
			{
				lock (discoveredDevices)
				{
					discoveredDevices.Remove(d);
				}
			}
		}

		//response from user if he wants to use bluetooth
		//this may also be triggered when we have previously requested him to enable bluetooth, and it gets enabled by anyone
		void BLE_EnableResponse(bool approved)
		{
			if (approved)
			{
				PrintLog("User approved request to enable bluetooth.");
				if (useMultiMode) PrintLog("Enabling BLE multi-mode.");
				BLE.MultiMode = useMultiMode;
			}
			else
			{
				PrintLog("User denied request to enable bluetooth.");
			}
		}

		void device_Connected(BLEDevice device)
		{
			PrintLog("Connected to device: " + device.Address);
		}

		void device_Disconnected(BLEDevice device)
		{
			PrintLog("Disconnected from device: " + device.Address);
		}

		void device_FailedToConnect(BLEDevice device)
		{
			PrintLog("Failed to connect to device: " + device.Address);

			//add a small timeout to our device in-case another auto connector is attempting to connect
			//this would prevent a ping-pong effect
			Device d = FindDevice(device);
			if (d != null)
			{
				// With a 5 second timeout, a failure at 30 s makes the device eligible again from
				// 35 s.
				d.AddTimeout(failedConnectTimeout);
			}
		}

		void EvaluateDevices()
		{
			if (isPaused)
				return;

			lastEvaulateTime = Time.unscaledTime;


			//get amount of connected devices
			int totalConnectedDevices = 0;
			lock (discoveredDevices)
			{
				for (int i = 0; i < discoveredDevices.Count; i++)
				{
					// Devices still connecting count toward the limit, so pending attempts cannot
					// push the total past maxConnectionCount.
					if (discoveredDevices[i].IsConnected || discoveredDevices[i].IsConnecting)
					{
						totalConnectedDevices++;
					}
				}
			}

			// In multi-mode no connections are attempted. The count above is not used.
			if (useMultiMode) return;

			//see if we have reached the maximum allowed amount of devices
			if (totalConnectedDevices >= maxConnectionCount)
			{
				return;
			}

			//add all devices we can connect to
			matchedDevices.Clear();
			float time = Time.unscaledTime;
			lock (discoveredDevices)
			{
				// A device is eligible when it is neither connected nor connecting, its type is in
				// deviceTypes, it is within maximumDistance and its timeout has passed. A device
				// that never timed out has a timeout of 0, so it is eligible at once.
				for (int i = 0; i < discoveredDevices.Count; i++)
				{
					Device device = discoveredDevices[i];

					//skip devices in a timeout period
					//these are devices that we last failed to connected to
					if (!device.IsConnecting && !device.IsConnected && ContainsDevice(device.DeviceType) && device.Distance <= maximumDistance && device.Timeout <= time)
					{
						matchedDevices.Add(device);
					}
				}
			}

			//sort matched devices
			if (matchedDevices.Count > 0)
			{
				// List.Sort is not stable. With DevicePriority.None every pair compares equal, so
				// the connect order is not defined.
				matchedDevices.Sort((x, y) => CompareDevices(x, y));

				//connect to devices
				for (int i = 0; i < matchedDevices.Count && totalConnectedDevices < maxConnectionCount; i++)
				{
					// Only successful attempts count toward the limit. For example, with a limit
					// of 2, one device already connected and three matched, attempts continue down
					// the list until one succeeds.
					if (ConnectDevice(matchedDevices[i]))
					{
						//calls the on connect attempt event
						if (onConnectAttempt != null)
							onConnectAttempt(matchedDevices[i].InternalDevice);

						totalConnectedDevices++;
					}
				}
			}
		}

		bool ConnectDevice(Device device)
		{
			PrintLog("Attempting to connect to device: " + device.Address);

			// A false return puts the device on timeout, so it is not retried on every evaluation.
			bool successfulAttempt = device.Connect();

			//if it failed to happen (such as permissions not granted, or a connection attempt was already made)
			//then we have to consider to use this device, as it hasn't connected or failed to connect
			//prevent from spamming tge logs with "failed to connect" calls
			if (!successfulAttempt)
				device.AddTimeout(failedConnectTimeout);

			return successfulAttempt;
		}

		bool ContainsDevice(BLEDeviceType deviceType)
		{
			for (int i = 0; i < deviceTypes.Length; i++)
			{
				if (deviceTypes[i] == deviceType)
				{
					return true;
				}
			}
			return false;
		}

		Device FindDevice(BLEDevice device)
		{
			lock (discoveredDevices)
			{
				for (int i = 0; i < discoveredDevices.Count; i++)
				{
					if (discoveredDevices[i].InternalDevice == device)
						return discoveredDevices[i];
				}
			}
			return null;
		}

		int DeviceTypeIndex(BLEDeviceType deviceType)
		{
			for (int i = 0; i < deviceTypes.Length; i++)
			{
				if (deviceTypes[i] == deviceType)
				{
					return i;
				}
			}
			// A type not in the list gets index Length, which sorts after every listed type.
			return deviceTypes.Length;
		}

		int CompareDevices(Device x, Device y)
		{
			// TopFirst orders devices by their position in deviceTypes, then nearest first.
			// Distance orders nearest first. None leaves them unordered.
			if (devicePriority == DevicePriority.TopFirst)
			{
				int ix = DeviceTypeIndex(x.DeviceType);
				int iy = DeviceTypeIndex(y.DeviceType);
				int r = ix.CompareTo(iy);
				if (r != 0) return r;
				return x.Distance.CompareTo(y.Distance);
			}

			if (devicePriority == DevicePriority.Distance)
			{
				return x.Distance.CompareTo(y.Distance);
			}

			return 0;
		}

		void PrintLog(string message)
		{
			if (printInLog)
				Debug.Log(message, this);
		}

		public enum DevicePriority
		{
			None = 0,
			TopFirst = 1,
			Distance = 2,
		}

		/// <summary>
		/// Wraps a BLEDevice with a retry timeout that belongs to this connector, so each connector
		/// keeps its own.
		/// </summary>
		class Device
		{
			readonly BLEDevice device;
			float timeout;

			public BLEDevice InternalDevice { get { return device; } }
			public string Address { get { return device.Address; } }
			public BLEDeviceType DeviceType { get { return device.DeviceType; } }
			public float Distance { get { return device.Distance; } }
			public bool IsConnected { get { return device.IsConnected; } }
			public bool IsConnecting { get { return device.IsConnecting; } }
			public float Timeout { get { return timeout; } }

			public Device(BLEDevice device)
			{
				this.device = device;
			}

			public bool Connect()
			{
				return device.Connect();
			}

			public void AddTimeout(float time)
			{
				// Sets an absolute time and replaces any earlier timeout instead of extending it.
				timeout = Time.unscaledTime + time;
			}
		}
	}
}
