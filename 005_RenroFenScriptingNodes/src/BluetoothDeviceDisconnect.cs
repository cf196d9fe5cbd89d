/*
 * Action node that calls Disconnect on the device from its input port and logs a warning when that
 * input is null. Either way it marks itself done right after the call.
 */
using RenroFen;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	[ScriptNode(
		 path: "Actions/BLE/Device Disconnect",
		 description:"Disconnects from a bluetooth device.")]
	internal class BluetoothDeviceDisconnect : ScriptAction
	{
		#region Ports

		[ScriptPort(
			 name: "device",
			 description: "Device to disconnect from.")]
		private InputPort<BLEDevice> device = new InputPort<BLEDevice>();

		#endregion

		#region Script

		protected override void OnExecuted()
		{
			var deviceValue = device.GetValue();
			if (null != deviceValue)
			{
				deviceValue.Disconnect();
			}
			else
			{
				LogWarning("Attempting to disconnect from 'null' device.");
			}

			SetAsDone();
		}

		#endregion
	}
}
