/*
 * Action node that copies the BLE service's current multi mode flag to its output port and
 * finishes at once. The value is read only when the node executes.
 */
using RenroFen;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	[ScriptNode(
		 path: "Actions/BLE/Get Multi Mode",
		 description:"Get multi mode status of bluetooth service.")]
	internal class BluetoothGetMultiModeNode : ScriptAction
	{
		#region Ports

		[ScriptPort(
			 name: "multiMode",
			 description: "True if multi mode is enabled.")]
		private OutputPort<bool> outMultiMode = new OutputPort<bool>();

		#endregion

		#region Script

		protected override void OnExecuted()
		{
			outMultiMode.Value = BLE.MultiMode;
			SetAsDone();
		}

		#endregion
	}
}
