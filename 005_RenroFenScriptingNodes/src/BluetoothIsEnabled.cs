/*
 * Branch action that runs the true branch when BLE reports Bluetooth as enabled at the moment of
 * execution, and the false branch otherwise.
 */
using RenroFen;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	[ScriptNode(
		 path: "Actions/BLE/Bluetooth IsEnabled",
		 description: "A branch of whether bluetooth is enabled on this device or not.")]
	internal class BluetoothIsEnabled : BranchScriptAction 
	{
		#region Script

		protected override void OnExecuted() 
		{
			if (BLE.IsBluetoothEnabled) 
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
