/*
 * Action node that snapshots BLE.GetDeviceList and keeps the devices that pass the type, distance
 * and status filters. It outputs them as a new array, with counts of kept and excluded devices.
 * Two lists are reused between runs. allDevices is emptied at the end of each run and in OnInit
 * and OnDeinit, because OnExecuted appends to it without clearing first.
 */
using System.Collections.Generic;
using RenroFen;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	[ScriptNode(
		 path: "Actions/BLE/Device List",
		 description:"Get list of detected bluetooth devices.")]
	internal class BluetoothDeviceListAction : ScriptAction 
	{
		#region Folding

		/// <summary>
		/// Status filter values. Each maps to a test of IsConnected and IsConnecting in
		/// deviceMatchStatus.
		/// </summary>
		public enum DeviceStatusFilter 
		{
			All,
			Connected,
			Disconnected,
			Connecting,
			DisconnectedOrConnecting,
			ConnectedOrConnecting
		}

		#endregion

		#region Ports

		[ScriptPort(
			 name: "statusFilter",
			 description: "Only get devices matching this status.")]
		private InputPort<DeviceStatusFilter> inStatusFilter = new InputPort<DeviceStatusFilter>(DeviceStatusFilter.All);

		[ScriptPort(
			 name: "typeFilter",
			 description: "Only get devices matching this type (Unknown means all).")]
		private InputPort<BLEDeviceType> inTypeFilter = new InputPort<BLEDeviceType>(BLEDeviceType.Unknown);

		[ScriptPort(
			 name: "distanceFilter",
			 description: "Only get devices within this distance (0.0f means all).")]
		private InputPort<float> inDistanceFilter = new InputPort<float>(0.0f);

		[ScriptPort(
			 name: "devices",
			 description: "Array of matching devices.")]
		private OutputPort<BLEDevice[]> outDevices = new OutputPort<BLEDevice[]>();

		[ScriptPort(
			 name: "deviceCount",
			 description: "Count of devices.")]
		private OutputPort<int> outDeviceCount = new OutputPort<int>();

		[ScriptPort(
			 name: "filteredCount",
			 description: "Count of filtered devices.")]
		private OutputPort<int> outFilteredCount = new OutputPort<int>();

		#endregion

		List<BLEDevice>	allDevices = new List<BLEDevice> (5); 
		List<BLEDevice> matchingDevices = new List<BLEDevice> (5);

		#region Script

		protected override void OnInit(bool stage) 
		{
			allDevices.Clear ();
			base.OnInit (stage);
		}

		protected override void OnDeinit(bool stage) 
		{
			allDevices.Clear ();
			base.OnDeinit (stage);
		}

		private bool deviceMatchStatus(BLEDevice device, DeviceStatusFilter status)
		{
			var match = false;

			switch (status) 
			{
				case DeviceStatusFilter.All:
					match = true;
					break;

				case DeviceStatusFilter.Connected:
					match = device.IsConnected;
					break;

				case DeviceStatusFilter.ConnectedOrConnecting:
					match = device.IsConnected || device.IsConnecting;
					break;

				case DeviceStatusFilter.Connecting:
					match = device.IsConnecting;
					break;

				case DeviceStatusFilter.Disconnected:
					// Disconnected requires neither flag, so a device that is still connecting is
					// excluded.
					match = !device.IsConnected && !device.IsConnecting;
					break;

				case DeviceStatusFilter.DisconnectedOrConnecting:
					match = !device.IsConnected || device.IsConnecting;
					break;
			}

			return match;
		}

		/// <summary>
		/// A zero distance disables the check. Otherwise the test is strict, so a filter of 2.0
		/// rejects a device at exactly 2.0.
		/// </summary>
		private bool deviceMatchDistance(BLEDevice device, float distance)
		{
			var match = false;

			if (distance == 0.0f) 
			{
				match = true;
			} 
			else 
			{
				match = device.Distance < distance;
			}

			return match;
		}

		/// <summary>
		/// Unknown acts as a wildcard and matches every device type.
		/// </summary>
		private bool deviceMatchType(BLEDevice device, BLEDeviceType type)
		{
			return device.DeviceType == type || type == BLEDeviceType.Unknown;
		}

        protected override void OnExecuted()
		{
			allDevices.AddRange (BLE.GetDeviceList ());
			matchingDevices.Clear ();

			var statusFilter = inStatusFilter.GetValue ();
			var typeFilter = inTypeFilter.GetValue ();
			var distanceFilter = inDistanceFilter.GetValue ();

			for (var i = 0; i < allDevices.Count; i++) 
			{
				// Filters are tested in the order type, distance, status, and && stops at the
				// first one that fails.
				if (	deviceMatchType (allDevices [i], typeFilter) 
					&& 	deviceMatchDistance (allDevices [i], distanceFilter) 
					&& 	deviceMatchStatus (allDevices [i], statusFilter))
				{
					matchingDevices.Add (allDevices [i]);
				}
			}

			// ToArray gives the port its own array, so clearing matchingDevices on the next run
			// does not change this output.
			outDevices.Value = matchingDevices.ToArray();
			outDeviceCount.Value = matchingDevices.Count;
			// This is the number of excluded devices: with 5 devices and 2 matches, filteredCount
			// is 3.
			outFilteredCount.Value = allDevices.Count - matchingDevices.Count;

			allDevices.Clear ();

			SetAsDone ();
        }

		#endregion
	}
}
