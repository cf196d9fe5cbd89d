/*
 * Tracks the Bluetooth devices this UI knows about, keyed by address, and turns low-level BLE
 * events and timed polling into add, update, remove and state events for its listener. Devices
 * become known when they connect, when a running scan polls the BLE device list, or on detection
 * if AutoAddDevices is set. Update must be called each frame: it advances a scan started by
 * StartScanning and checks every known device's battery. Those checks drive the low-battery
 * notifications through DeviceNotifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RenroFen.Helpers
{
	class DeviceManager
	{
		public Action<BLEDevice> onAddDevice;
		public Action<BLEDevice> onRemoveDevice;
		public Action<BLEDevice> onUpdateDevice;
		public Action<BLEDevice> onUpdateDeviceState;
		// scanning state triggers
		public Action onScanStart;
		public Action onScanStop;

		Dictionary<string, BLEDevice> knownDevices = new Dictionary<string, BLEDevice>();
		
		/// <summary>
		/// The two thresholds form a band: a warning appears below 25 and is cleared only above 35
		/// or on disconnect. So a level of 20 shows it, 30 keeps whatever state it had, and 36
		/// hides it.
		/// </summary>
		float lowBatteryThreshold = 25;
		float highBatteryThreshold = 35;

		bool scanning = false;
		float scanTimer = 0;
		float scanIntervalTimer = 0;

		//  defaults
		public float ScanLength { get; set; }
		/// <summary>
		/// ScanInterval is not set here, so unless a caller sets it, it stays 0 and a running scan
		/// polls the device list on every Update.
		/// </summary>
		public float ScanInterval { get; set; }
		public bool AutoAddDevices { get ; set; }
            
        public DeviceNotifications notifications;

        public DeviceManager()
		{
			notifications = new DeviceNotifications();

			AutoAddDevices = false;
			ScanLength = 10;

            // Each handler below catches and logs its own exceptions, so a failing listener is not
            // thrown back into the BLE event source.
            BLE.DeviceDetected += BLE_DeviceDetected;
            BLE.DeviceRemoved += BLE_DeviceRemoved;
            BLE.DeviceConnected += BLE_DeviceConnected;
            BLE.DeviceDisconnected += BLE_DeviceDisconnected;
            BLE.DeviceFailedToConnect += BLE_DeviceFailedToConnect;
		}

		void BLE_DeviceRemoved( BLEDevice device)
        {
            try
            {
                // Remove device from devices list (device no longer available)
                if (knownDevices.ContainsKey(device.Address))
                {
                    // allow device manager to remove notification list if device is in it
                    HideBatteryWarning(device);
                    knownDevices.Remove(device.Address);
                    if (onRemoveDevice != null) { onRemoveDevice(device); }
                }

            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

		void BLE_DeviceDetected(BLEDevice device)
		{
            try
            {
                // Add device to list
                if (AutoAddDevices)
                {
                    UpdateKnownDevice(device);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
		}

        void BLE_DeviceConnected( BLEDevice device)
        {
            try
            {
                UpdateKnownDevice(device);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        void BLE_DeviceDisconnected( BLEDevice device )
        {
            try
            {
                if( knownDevices.ContainsKey( device.Address ) )
                {
                    if( onUpdateDeviceState != null ) { onUpdateDeviceState( device ); }
                }
            }
            catch( Exception e )
            {
                Debug.LogException( e );
            }
        }

        void BLE_DeviceFailedToConnect( BLEDevice device )
        {
            try
            {
                if( knownDevices.ContainsKey( device.Address ) )
                {
                    if( onUpdateDeviceState != null ) { onUpdateDeviceState( device ); }
                }
            }
            catch( Exception e )
            {
                Debug.LogException( e );
            }
        }

		public void Update( float dt )
		{
            if( scanning )
			{
                scanIntervalTimer -= dt;
                if( scanIntervalTimer <= 0 )
                {
					// look for new devices
                    BLEDevice[] devices = BLE.GetDeviceList();
                    foreach( var device in devices )
					{
						UpdateKnownDevice( device );
					}
					scanIntervalTimer = ScanInterval;
				}
					
				scanTimer += dt;
				// ScanLength counts seconds accumulated since StartScanning, 10 by default; at 60
				// frames per second that is about 600 frames.
				if( scanTimer >= ScanLength )
				{
					scanning = false;
					if( onScanStop != null )
					{
						onScanStop();
					}
				}
			}
			// check battery state for all known devices
			int batteryLevel;
			foreach( var device in knownDevices.Values )
			{
				// only check devices that are connected
				batteryLevel = device.Battery;
				if( device.IsConnected && BatteryIsLow( device ) )
				{
					// turn on low battery warning
					DisplayBatteryWarning( device );
				}
				// remove MANUAL battery level in the case where we disconnect from the device
				// OR the device's battery level increases above threshold
				else if( !device.IsConnected || batteryLevel > highBatteryThreshold )
				{
					HideBatteryWarning( device );
				}
			}
		}

		void DisplayBatteryWarning( BLEDevice device )
		{
            notifications.DisplayLowBatteryNotification(device);
		}
		void HideBatteryWarning( BLEDevice device )
		{
            notifications.RemoveLowBatteryNotification(device);
		}

		/// <summary>
		/// A level of 0 or less never counts as low, so such a device shows no warning.
		/// </summary>
		public bool BatteryIsLow( BLEDevice device )
		{
			return ( device.Battery > 0 && device.Battery < lowBatteryThreshold );
		}

		/// <summary>
		/// A call while a scan is running is ignored. Only scanTimer is reset, so the interval
		/// timer carries over from the previous scan.
		/// </summary>
		public void StartScanning()
		{
			if( !scanning )
			{
				scanTimer = 0;
				scanning = true;
				if( onScanStart != null ) { onScanStart(); }
			}
		}

		void UpdateKnownDevice( BLEDevice device )
		{
			if( !knownDevices.ContainsKey( device.Address ) )
			{
				// add device
				knownDevices.Add( device.Address, device );
				if( onAddDevice != null )
				{
					onAddDevice( device );
				}
			}
			else
			{ 
				// Compares object references: the same address with a new device object replaces
				// the stored one and raises onUpdateDevice, while the same object raises nothing.
				if( knownDevices[device.Address] != device )
				{
					knownDevices[device.Address] = device;
					// update device reference (connection status, battery, etc.
					if( onUpdateDevice != null )
					{
						onUpdateDevice( device );
					}
				}
			}
		}
	}
}
