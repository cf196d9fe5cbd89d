/*
 * Script action node that closes the device manager window through DeviceManagerLoader, then marks
 * itself done at once so the script continues.
 */
using RenroFen.Helpers;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	[ScriptNode(
		 path: "Actions/BLE/Close Device Manager",
		 description:"Close the device manager window.")]
	internal class BluetoothCloseDeviceManager : ScriptAction 
	{
		#region Script

		protected override void OnExecuted() 
		{
			DeviceManagerLoader.CloseDeviceManager();
			SetAsDone();
		}

		#endregion
	}
}
