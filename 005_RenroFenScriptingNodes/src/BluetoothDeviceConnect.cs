/*
 * Action node that calls Connect on the device from its input port and logs a warning when that
 * input is null. Either way it marks itself done right after, without waiting on the connection.
 */
using RenroFen;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	[ScriptNode(
		 path: "Actions/BLE/Device Connect",
		 description:"Connects to a bluetooth device.")]
	internal class BluetoothDeviceConnect : ScriptAction
	{
		#region Ports

		[ScriptPort(
			 name: "device",
			 description: "Device to connect to.")]
		private InputPort<BLEDevice> device = new InputPort<BLEDevice>();

		#endregion

		#region Script

		protected override void OnExecuted()
		{
			var deviceValue = device.GetValue();
			if (null != deviceValue)
			{
				deviceValue.Connect();
			}
			else
			{
				LogWarning("Attempting to connect to 'null' device.");
			}
			SetAsDone();
		}

		#endregion
	}
}
