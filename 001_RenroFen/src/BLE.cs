using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;
using CalmCentral;
using RenroFen.Helpers;

namespace RenroFen
{
	//Exists to present RenroFen to CalmCentral.
	//CalmCentral will call Initialize to create the object in the scene.
	//We use a seperate class so inside of we can keep the public API clean.
	[CommunicationInitializer]
	public static class BLE
	{
		private static GameObject implGO = null;
		private static RenroFenBase impl = null;

		public static bool IsBluetoothSupported { get { return impl.IsBluetoothSupported(); } }
		public static bool IsBluetoothEnabled { get { return impl.IsBluetoothEnabled(); } }

		/// Enable/disable multi-mode
		public static bool MultiMode
		{
			get
			{
				return impl.MultiMode;
			}
			set
			{
				impl.SetMultiMode(value);
			}
		}

		//Enable/disabled HID device input.
		public static bool HIDInput
		{
			get
			{
				return impl.HIDInput;
			}
			set
			{
				impl.HIDInput = value;
			}
		}

		public static bool HasUsedHID
		{
			get { return impl.HasUsedHID; }
		}

		public static event BLEDeviceCallback DeviceDetected
		{
			add
			{
				deviceDetectedInvoker += value;
			}
			remove
			{
				deviceDetectedInvoker -= value;
			}
		}

		public static event BLEDeviceCallback DeviceRemoved
		{
			add
			{
				deviceRemovedInvoker += value;
			}
			remove
			{
				deviceRemovedInvoker -= value;
			}
		}

		public static int DeviceCount { get { return impl.DeviceCount; } }

		/// <summary>
		/// The device has connected.
		/// </summary>
		public static event BLEDeviceCallback DeviceConnected
		{
			add
			{
				deviceConnectedInvoker += value;
			}
			remove
			{
				deviceConnectedInvoker -= value;
			}
		}

		/// <summary>
		/// The device is disconnected.
		/// This is not an event that has to happen as the result of <see cref="BLEDevice.Disconnect()"/>.
		/// </summary>
		public static event BLEDeviceCallback DeviceDisconnected
		{
			add
			{
				deviceDisconnectedInvoker += value;
			}
			remove
			{
				deviceDisconnectedInvoker -= value;
			}
		}

		/// <summary>
		/// Failed while attempting to connect to a device.
		/// This is not an event that has to happen as the result of <see cref="BLEDevice.Connect()"/>.
		/// This event can go off unexpectedly.
		/// </summary>
		public static event BLEDeviceCallback DeviceFailedToConnect
		{
			add
			{
				deviceFailedToConnectInvoker += value;
			}
			remove
			{
				deviceFailedToConnectInvoker -= value;
			}
		}

		/// <summary>
		/// We received device data.
		/// This is called after we do <see cref="CommunicationHelper.BroadcastBLEData(DeviceDataType, byte[])"/>.
		/// Some platforms may not have more than 1 data type variation per device.
		/// </summary>
		public static event BLEDataReceivedCallback DeviceDataReceived
		{
			add
			{
				deviceDataReceivedInvoker += value;
			}
			remove
			{
				deviceDataReceivedInvoker -= value;
			}
		}

		/// <summary>
		/// The static constructor runs before any BLE member is used, so impl is set before a
		/// property, event or method can forward to it. The implementation is created before
		/// LoadDeviceManager runs.
		/// </summary>
		static BLE()
		{
			CreateImplementation();

			DeviceManagerLoader.LoadDeviceManager(false);
		}

		private static void CreateImplementation()
		{
			// If no implementation matches this platform, EmptyBlueImpl is used instead, so impl
			// is still set and the forwarding members have a target.
			Type implType = FindImplementationType();
			if (implType == null)
			{
				RuntimePlatform platform = Application.platform;
				Debug.LogWarning("Unable to find RenroFen implementation for current platform: " + platform);
				implType = typeof(EmptyBlueImpl);
			}

			//create cb object
			implGO = new GameObject("_BLEInterface");
			// The interface object is hidden in the hierarchy, not saved with editor scenes and
			// not editable in the inspector.
			implGO.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable;

			impl = implGO.AddComponent(implType) as RenroFenBase;
		}

		/// <summary>
		/// Returns the first concrete, non-generic subclass of RenroFenBase that carries exactly
		/// one RenroFenPlatformImplAttribute supporting the current platform. Assemblies are
		/// checked in GetAssemblies order, so if two types match, the first one found wins. Returns
		/// null if nothing matches or the scan throws.
		/// </summary>
		private static Type FindImplementationType()
		{
			try
			{
				var baseType = typeof(RenroFenBase);
				RuntimePlatform platform = Application.platform;

				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					// The check is a substring match, so any assembly with "Editor" anywhere in
					// its full name is skipped.
					if (assembly.FullName.Contains("Editor") || assembly.FullName.StartsWith("SyntaxTree.VisualStudio.Unity"))
						continue;

					// Each assembly has its own try, so a failure in one is logged and the scan
					// goes on with the next.
					try
					{
						//check types in assembly
						Type[] assemblyTypes = GetAssemblyTypes(assembly);
						foreach (Type type in assemblyTypes)
						{
							if (type.IsAbstract || type.IsGenericType || !type.IsSubclassOf(baseType))
								continue;

							// With inherit set to false, the attribute must be declared on the
							// type itself; one on a base class does not count.
							object[] attrs = type.GetCustomAttributes(typeof(RenroFenPlatformImplAttribute), false);
							if (attrs == null || attrs.Length != 1)
								continue;

							RenroFenPlatformImplAttribute attr = attrs[0] as RenroFenPlatformImplAttribute;
							if (attr.SupportsPlatform(platform))
							{
								return type;
							}
						}
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>
		/// GetTypes throws ReflectionTypeLoadException when some types fail to load. The
		/// exception's Types array holds the loaded types, with null entries for the ones that
		/// failed.
		/// </summary>
		private static Type[] GetAssemblyTypes(Assembly assembly)
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
				return types;
			}
			catch (ReflectionTypeLoadException e)
			{
				Type[] loaderTypes = e.Types;
				List<Type> foundTypes = new List<Type>();

				for (int i = 0; i < loaderTypes.Length; i++)
				{
					// Only non-null entries that belong to this assembly are kept. An entry that
					// throws while being checked is skipped.
					try
					{
						if (loaderTypes[i] != null && loaderTypes[i].Assembly == assembly)
						{
							foundTypes.Add(loaderTypes[i]);
						}
					}
					catch { }

				}

				return foundTypes.ToArray();
			}
		}

		internal static bool ConnectDevice(BLEDevice device)
		{
			return impl.ConnectDevice(device);
		}

		internal static void DisconnectDevice(BLEDevice device)
		{
			impl.DisconnectDevice(device);
		}

		/// Invoke events

		internal static void OnDeviceDetectedInvoke(BLEDevice device)
		{
			// The delegate is copied to a local so the null check and the call use the same value.
			// If a handler throws, the exception is logged and the call ends, so handlers later in
			// the list do not run.
			try
			{
				BLEDeviceCallback callback = deviceDetectedInvoker;
				if (callback != null)
					callback(device);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static void OnDeviceRemovedInvoke(BLEDevice device)
		{
			try
			{
				BLEDeviceCallback callback = deviceRemovedInvoker;
				if (callback != null)
					callback(device);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static void OnDeviceConnectedInvoke(BLEDevice device)
		{
			try
			{
				BLEDeviceCallback callback = deviceConnectedInvoker;
				if (callback != null)
					callback(device);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static void OnDeviceDisconnectedInvoke(BLEDevice device)
		{
			try
			{
				BLEDeviceCallback callback = deviceDisconnectedInvoker;
				if (callback != null)
					callback(device);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static void OnDeviceFailedToConnectInvoke(BLEDevice device)
		{
			try
			{
				BLEDeviceCallback callback = deviceFailedToConnectInvoker;
				if (callback != null)
					callback(device);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static void OnDeviceDataReceivedInvoke(BLEDevice device, DeviceDataType dataType, int sequence, byte[] data)
		{
			try
			{
				BLEDataReceivedCallback callback = deviceDataReceivedInvoker;
				if (callback != null)
					callback(device, dataType, sequence, data);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Requests user to enable bluetooth.
		/// </summary>
		public static void RequestEnableBluetooth()
		{
			// Passes null, which means no response callback.
			impl.RequestEnableBluetooth(null);
		}

		/// <summary>
		/// Requests user to enable bluetooth.
		/// </summary>
		/// <param name="callback">Callback to handle user response.</param>
		public static void RequestEnableBluetooth(BluetoothResponseCallback callback)
		{
			impl.RequestEnableBluetooth(callback);
		}

		/// <summary>
		/// Get all known devices.
		/// </summary>
		public static BLEDevice[] GetDeviceList()
		{
			return impl.GetDeviceList();
		}

		#region Events

		static BLEDeviceCallback deviceDetectedInvoker;
		static BLEDeviceCallback deviceRemovedInvoker;
		static BLEDeviceCallback deviceConnectedInvoker;
		static BLEDeviceCallback deviceDisconnectedInvoker;
		static BLEDeviceCallback deviceFailedToConnectInvoker;
		static BLEDataReceivedCallback deviceDataReceivedInvoker;

		#endregion
	}
}
