/*
 * Remembers which devices currently have a low-battery notification, so onDisplayLowBattery and
 * onRemoveLowBattery each fire once per transition, however often DeviceManager repeats its
 * per-frame display or remove calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RenroFen.Helpers
{
	class DeviceNotifications
	{
		List<BLEDevice> lowBatteryNotifications = new List<BLEDevice>();

		// notifications
		public Action<BLEDevice> onDisplayLowBattery;
		public Action<BLEDevice> onRemoveLowBattery;

		public void DisplayLowBatteryNotification( BLEDevice device )
		{
			if( !lowBatteryNotifications.Contains( device ) )
			{
				lowBatteryNotifications.Add( device );
				onDisplayLowBattery( device );
			}
		}

		public void RemoveLowBatteryNotification( BLEDevice device )
		{
			if( lowBatteryNotifications.Contains( device ) )
			{
				onRemoveLowBattery( device );
				lowBatteryNotifications.Remove( device );
			}
		}
	}
}
