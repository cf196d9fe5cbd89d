/*
 * Action node that sets the BLE service's multi mode from its input flag, true to enable and false
 * to disable. It finishes in the same step without checking whether the change took effect.
 */
using RenroFen;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	[ScriptNode(
		 path: "Actions/BLE/Set Multi Mode",
		 description:"Set multi mode status of bluetooth service. IMPORTANT: Currently 'BLE Reader' is the only device supporting multi mode.")]
	internal class BluetoothSetMultiModeNode : ScriptAction
	{
		#region Ports

		[ScriptPort(
			 name: "multiMode",
			 description: "Enable(true) or disable(false) multi mode.")]
		private InputPort<bool> inMultiMode = new InputPort<bool>();

		#endregion

		#region Script

		protected override void OnExecuted()
		{
			BLE.MultiMode = inMultiMode.GetValue ();
			SetAsDone();
		}

		#endregion
	}
}
