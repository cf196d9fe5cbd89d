/*
 * Branch action that runs the true branch when BLE reports Bluetooth as supported at the moment of
 * execution, and the false branch otherwise.
 */
using RenroFen;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	[ScriptNode(
		 path: "Actions/BLE/Bluetooth IsSupported",
		 description: "A branch of whether bluetooth is supported on this device or not.")]
	internal class BluetoothIsSupported : BranchScriptAction 
	{
		#region Script

		protected override void OnExecuted() 
		{
			if (BLE.IsBluetoothSupported) 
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
