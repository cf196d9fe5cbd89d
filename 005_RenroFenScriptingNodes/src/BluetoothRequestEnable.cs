/*
 * Action node that asks to enable Bluetooth when it is off. It stays unfinished until the response
 * callback sets hasResponded, which Update polls before writing the result and finishing.
 */
using RenroFen;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	[ScriptNode(
		 path: "Actions/BLE/Bluetooth Request Enable",
		 description:"Asks for permission to enable bluetooth.")]
	internal class BluetoothRequestEnable : ScriptAction 
	{
		#region Ports

		[ScriptPort(
			 name: "approved",
			 description: "If the request to enable bluetooth was approved.")]
		private OutputPort<bool> approved = new OutputPort<bool>();

		#endregion

		private bool hasResponded;
		private bool wasApproved;

		#region Script

		protected override void OnExecuted() 
		{
			// Reset on each execution so that a response from an earlier run does not finish this
			// one at once.
			hasResponded = false;
			wasApproved = false;
			
			if (!BLE.IsBluetoothEnabled) 
			{			
				BLE.RequestEnableBluetooth (OnBluetoothEnableResponse);
			} 
			else 
			{
				// Bluetooth that is already enabled counts as approved, and no request is made.
				approved.Value = true;
				SetAsDone ();
			}
		}
		
		public override void Update(float dt)
		{
			if (hasResponded) 
			{
				approved.Value = wasApproved;
				SetAsDone ();
			}
		}

		void OnBluetoothEnableResponse(bool approved)
		{
			hasResponded = true;
			wasApproved = approved;
		}

		#endregion
	}
}
