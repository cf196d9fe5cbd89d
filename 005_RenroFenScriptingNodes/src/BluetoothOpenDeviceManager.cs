/*
 * Script action node that opens the device manager window through DeviceManagerLoader, then marks
 * itself done at once so the script continues.
 */
using RenroFen.Helpers;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	[ScriptNode(
		 path: "Actions/BLE/Open Device Manager",
		 description:"Open the device manager window.")]
	internal class BluetoothOpenDeviceManager : ScriptAction 
	{
		#region Script

		protected override void OnExecuted() 
		{
			DeviceManagerLoader.OpenDeviceManager();
			SetAsDone();
		}

		#endregion
	}
}
