/*
 * Branch action that looks for the first connected device. It searches the deviceList input or,
 * when that input is null, the full BLE device list. It writes the device it finds to the device
 * output and runs the true branch, or runs the false branch if none is connected.
 */
using RenroFen;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	[ScriptNode(
		 path: "Actions/BLE/Any Device Connected Branch",
		 description:"True if any device is connected, false if no device is connected.")]
	internal class BluetoothDeviceAnyConnectedNode : BranchScriptAction
	{
		#region Ports

		[ScriptPort(
			 name: "deviceList",
			 description: "Only devices provided in deviceList will be checked. All detected devices will be checked if deviceList is set to null.")]
		private InputPort<BLEDevice[]> inDeviceList = new InputPort<BLEDevice[]>(null);

		[ScriptPort(
			 name: "device",
			 description: "Reference to the first detected connected device.")]
		private OutputPort<BLEDevice> outDeviceResult = new OutputPort<BLEDevice>();

		#endregion

		#region Script

		protected override void OnExecuted()
		{
			var anyConnected = false;

			// Cleared first so that a false result leaves null rather than a device from an
			// earlier run.
			outDeviceResult.Value = null;

			var devices = inDeviceList.GetValue();

			if (null == devices)
			{
				var deviceList = BLE.GetDeviceList ();
				for (var i = 0; i < deviceList.Length; i++)
				{
					if (deviceList [i].IsConnected) {
						outDeviceResult.Value = deviceList [i];
						anyConnected = true;
						break;
					}
				}
			}
			else
			{
				for (var i = 0; i < devices.Length; i++)
				{
					// Null entries in the input array are skipped, and an empty array leads to the
					// false branch.
					if (null != devices [i] && devices [i].IsConnected) 
					{
						outDeviceResult.Value = devices [i];
						anyConnected = true;
						break;
					}
				}
			}

			if (anyConnected) 
			{
				ExecuteOnTrue ();
			}
			else 
			{
				ExecuteOnFalse ();
			}

		}

		#endregion
	}
}
