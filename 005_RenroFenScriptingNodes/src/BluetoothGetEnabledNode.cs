/*
 * Action node that reads whether the platform supports Bluetooth and whether it is enabled, writes
 * both flags to its outputs and finishes in the same step. The values are a snapshot and do not
 * follow later changes.
 */
using RenroFen;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	[ScriptNode(
		 path: "Actions/BLE/Get Bluetooth Status",
		 description:"Get status of the bluetooth service.")]
	internal class BluetoothGetEnabledNode : ScriptAction
	{
		#region Ports

		[ScriptPort(
			 name: "bluetoothEnabled",
			 description: "True if bluetooth is enabled.")]
		private OutputPort<bool> outBluetoothEnabled = new OutputPort<bool>();

		[ScriptPort(
			 name: "bluetoothSupported",
			 description: "True if bluetooth is supported.")]
		private OutputPort<bool> outBluetoothSupported = new OutputPort<bool>();

		#endregion

		#region Script

		protected override void OnExecuted()
		{
			outBluetoothEnabled.Value = BLE.IsBluetoothEnabled;
			outBluetoothSupported.Value = BLE.IsBluetoothSupported;
			SetAsDone();
		}

		#endregion
	}
}
