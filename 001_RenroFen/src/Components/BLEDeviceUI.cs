/*
 * Hosts the device-manager screen. It owns a DeviceManager and an AutoConnectList, ticks both
 * every frame, and mirrors their events into one BLEDeviceEntry row per device address and one
 * low-battery notification object per device. Rows are created on the manager's add event, rebound
 * to the newest device object on its update event, and destroyed on its remove event. Each row's
 * toggle adds or removes the address from the auto-connect list and connects or disconnects the
 * device, while the row polls back for connection and battery state. A persisted flag turns an
 * optional BLEAutoConnector found in the scene on or off.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using RenroFen.Helpers;

namespace RenroFen.Components
{
	[AddComponentMenu("RenroFen/UI/BLE Device UI")]
	class BLEDeviceUI : MonoBehaviour
	{
		const string AUTO_MANAGE_KEY = "autoManage";

		[SerializeField] GameObject deviceEntryPrefab;
		[SerializeField] GameObject lowBatteryNotification;
		[SerializeField] GameObject deviceManagerRoot;
		[SerializeField] GameObject notificationRoot;
		[SerializeField] Transform deviceListObject;
		[SerializeField] GameObject scanningSpinner;
		[SerializeField] GameObject scanButton;
		[SerializeField] Toggle automaticToggle;

		DeviceManager deviceManager;
		AutoConnectList autoConnectList;
		BLEAutoConnector bleAutoConnector;

		/// <summary>
		/// Rows are keyed by device address, so one row stands for an address even when the manager
		/// hands over a new device object for it.
		/// </summary>
		Dictionary<string,BLEDeviceEntry> deviceEntries = new Dictionary<string,BLEDeviceEntry>();
		/// <summary>
		/// Notification objects are keyed by device object, matching how DeviceNotifications tracks
		/// devices.
		/// </summary>
		Dictionary<BLEDevice,GameObject> notificationObjects = new Dictionary<BLEDevice,GameObject>();

		// Use this for initialization
		void Awake()
		{
			// DeviceManagerLoader sets ShowOnLoad before this scene is loaded, so it decides the
			// initial visibility.
			if( DeviceManagerLoader.ShowOnLoad ) { Show(); }
			else { Hide(); }

			// check to see if EventSystem is in scene, warn if not (buttons might not activate)
			EventSystem eventSystem = FindObjectOfType<EventSystem>();
			if( eventSystem == null )
			{
				Debug.LogError("No EventSystem found in scene, input might not work as expected.", this);
			}

			// Automatic management defaults to on when nothing was stored; the stored text is the
			// bool.ToString output written by SetAutomaticManagement, for example "False".
			bool bleManageEnabled = true;
			string managedParam = PersistentStorage.GetStoredValue( AUTO_MANAGE_KEY );
			if( !string.IsNullOrEmpty( managedParam ) )
			{
				bleManageEnabled = bool.Parse( managedParam );
			}

			bleAutoConnector = FindObjectOfType<BLEAutoConnector>();
			// Without an auto-connector in the scene, the toggle is shown off regardless of the
			// stored value.
			if( bleAutoConnector == null )
			{
				bleManageEnabled = false;
			}
			automaticToggle.isOn = bleManageEnabled;

			if( bleAutoConnector != null )
			{
				bleAutoConnector.enabled = bleManageEnabled;
				bleAutoConnector.onConnectAttempt += BLEAutoConnector_onConnectAttempt;
			}

			// Handlers are attached here, before the first Update ticks the manager and the list,
			// so events raised from that first tick onward reach this component.
			deviceManager = new DeviceManager();
			deviceManager.notifications.onDisplayLowBattery += deviceNotifications_onDisplayNotification;
			deviceManager.notifications.onRemoveLowBattery += deviceNotifications_onRemoveNotification;
			

			autoConnectList = new AutoConnectList();

			deviceManager.onAddDevice += DeviceManager_onAddDevice;
			deviceManager.onRemoveDevice += DeviceManager_onRemoveDevice;
			deviceManager.onUpdateDevice += DeviceManager_onUpdateDevice;
			deviceManager.onUpdateDeviceState += DeviceManager_onUpdateDeviceState;
			deviceManager.onScanStart += DeviceManager_onScanStart;
			deviceManager.onScanStop += DeviceManager_onScanStop;

			autoConnectList.onConnectAttempt += AutoConnectList_onConnectAttempt;
		}

		void DeviceManager_onAddDevice(BLEDevice device)
		{
			if( !deviceEntries.ContainsKey( device.Address ) )
			{
				AddDevice( device );
			}
		}

		void DeviceManager_onRemoveDevice(BLEDevice device)
		{
			if( deviceEntries.ContainsKey( device.Address ) )
			{
				BLEDeviceEntry entry = deviceEntries[ device.Address ];
				Destroy( entry.gameObject );
				deviceEntries.Remove( device.Address );
			}
		}

		void DeviceManager_onUpdateDevice(BLEDevice device)
		{
			UpdateDevice( device );
		}

		void DeviceManager_onUpdateDeviceState(BLEDevice device)
		{
			if( deviceEntries.ContainsKey( device.Address ) )
			{
				UpdateDeviceState( deviceEntries[ device.Address ], device );
			}
		}

		void DeviceManager_onScanStart()
		{
			scanningSpinner.SetActive( true );
			scanButton.SetActive( false );
		}
		void DeviceManager_onScanStop()
		{
			scanningSpinner.SetActive( false );
			scanButton.SetActive( true );
		}

		void AutoConnectList_onConnectAttempt(BLEDevice device)
		{
			if( deviceEntries.ContainsKey( device.Address ) )
			{
				BLEDeviceEntry entry = deviceEntries[ device.Address ];

				entry.SetConnecting();
				entry.SetDeviceState( device.IsConnected, deviceManager.BatteryIsLow( device ) );
			}
		}

		/// <summary>
		/// Handled the same way as AutoConnectList_onConnectAttempt: SetConnecting runs first, so
		/// the following SetDeviceState shows the spinner unless the device already reports
		/// connected.
		/// </summary>
		void BLEAutoConnector_onConnectAttempt(BLEDevice device)
		{
			if( deviceEntries.ContainsKey( device.Address ) )
			{
				BLEDeviceEntry entry = deviceEntries[ device.Address ];

				entry.SetConnecting();
				entry.SetDeviceState( device.IsConnected, deviceManager.BatteryIsLow( device ) );
			}
		}

		void AddDevice( BLEDevice device )
		{
			// create device entry
			if( deviceEntryPrefab != null)
			{
				GameObject newEntryObject = GameObject.Instantiate( deviceEntryPrefab ) as GameObject;

				// SetParent keeps the world transform by default, which can alter the local scale
				// under a scaled list, so the scale is reset to one afterwards.
				newEntryObject.transform.SetParent( deviceListObject );
				newEntryObject.transform.localScale = Vector3.one;
				
				BLEDeviceEntry newEntry = newEntryObject.GetComponent<BLEDeviceEntry>();

				// The row must be registered before UpdateDevice runs, because UpdateDevice
				// ignores addresses it has no row for.
				deviceEntries.Add( device.Address, newEntry );
				UpdateDevice( device );
			}
		}

		void Update()
		{
			deviceManager.Update( Time.deltaTime );
			autoConnectList.Update( Time.deltaTime );
		}

		public void StartScan()
		{
			deviceManager.StartScanning();
		}
		
		/// <summary>
		/// Skips the call while a connection exists or is in progress, so toggling on again does
		/// not call Connect on a busy device.
		/// </summary>
		void ConnectDevice( BLEDevice device )
		{
			if( !device.IsConnected && !device.IsConnecting )
			{
				device.Connect();
			}
		}

		void UpdateDevice( BLEDevice device )
		{
			if( deviceEntries.ContainsKey( device.Address ) )
			{
				var entryComponent = deviceEntries[ device.Address ];
				entryComponent.DeviceAddressText = device.Address;

				bool enableToggle = autoConnectList.HasDevice( device.Address );

				entryComponent.EnableDeviceToggle( enableToggle );
				entryComponent.SetDeviceType( device.DeviceType );

				entryComponent.SetDeviceState( device.IsConnected, deviceManager.BatteryIsLow( device ) );

				// Both callbacks capture this device object. Because onUpdateDevice reruns
				// UpdateDevice with the replacement object, they are reassigned each time and act
				// on the latest object.
				entryComponent.onEnableToggle = delegate( bool enabled )
				{
					if( enabled )
					{
						Debug.Log( string.Format( "Adding device {0} to auto connect list.", device.Address ) );
						autoConnectList.AddDevice( device.Address );
						ConnectDevice( device );
						// Marked connecting after Connect so the row shows the spinner until a
						// connected state arrives or the entry's timeout runs out.
						entryComponent.SetConnecting();
						entryComponent.SetDeviceState( device.IsConnected, deviceManager.BatteryIsLow( device ) );
					}
					else
					{
						Debug.Log( string.Format( "Removing device {0} from auto connect list.", device.Address ) );
						autoConnectList.RemoveDevice( device.Address );
						device.Disconnect();
					}
				};
				entryComponent.onRequestState = ( BLEDeviceEntry de ) =>
				{
					UpdateDeviceState( de, device );
				};
			}

		}

		void UpdateDeviceState( BLEDeviceEntry entry, BLEDevice device )
		{
			entry.SetDeviceState( device.IsConnected, deviceManager.BatteryIsLow( device ) );
		}

		/// <summary>
		/// The choice is stored even when no auto-connector exists; on the next load Awake still
		/// forces the toggle off in that case.
		/// </summary>
		public void SetAutomaticManagement( bool automatic)
		{
			if( bleAutoConnector == null )
			{
				bleAutoConnector = FindObjectOfType<BLEAutoConnector>();
			}
			if( bleAutoConnector != null )
			{
				bleAutoConnector.enabled = automatic;
			}
            else
            {
                Debug.LogWarning( "No BLE Auto Connector found in scene. Automatic device management not available." );
                automaticToggle.isOn = false;
            }

			string param = automatic.ToString();
			PersistentStorage.StoreValue( AUTO_MANAGE_KEY, param );
		}

		public void Show()
		{
			deviceManagerRoot.SetActive( true );
		}
		public void Hide()
		{
			deviceManagerRoot.SetActive( false );
		}

		public void deviceNotifications_onDisplayNotification( BLEDevice device )
		{
			if( lowBatteryNotification == null )
			{
				return;
			}
			// instantiate and add UI for notifications
			if( !notificationObjects.ContainsKey( device ) )
			{
				// Keeps at most one notification object per device; SetParent with false keeps the
				// prefab's local layout under notificationRoot.
				GameObject note = GameObject.Instantiate( lowBatteryNotification ) as GameObject;
				note.transform.SetParent( notificationRoot.transform, false );
				notificationObjects.Add( device, note );
			}
		}

		public void deviceNotifications_onRemoveNotification( BLEDevice device )
		{
			// remove UI for notifications
			if( notificationObjects.ContainsKey( device ) )
			{
				GameObject note = notificationObjects[device];
				GameObject.Destroy( note );
				notificationObjects.Remove( device );
			}
		}
	}
}
