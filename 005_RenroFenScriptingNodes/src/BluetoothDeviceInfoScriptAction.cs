/*
 * Action node that copies one BLE device's state onto its output ports in a single step and then
 * finishes. The state covers connection flags, address, battery, data flags, sequence, distance
 * and type. A null input logs a warning and writes fixed defaults instead, so downstream nodes
 * never read values left over from an earlier device.
 */
using RenroFen;
using CytaZa;

namespace RenroFen.ScriptingNodes
{
	[ScriptNode(
		 path: "Actions/BLE/Device Information",
		 description:"Get information about bluetooth device.")]
	internal class BluetoothDeviceInfoScriptAction : ScriptAction
	{
		#region Ports

		[ScriptPort(
			 name: "device",
			 description: "Device to get information from.")]
		private InputPort<BLEDevice> inDevice = new InputPort<BLEDevice>();

		[ScriptPort(
			 name: "connected",
			 description: "Device connected status.")]
		private OutputPort<bool> outConnected = new OutputPort<bool>();

		[ScriptPort(
			 name: "connecting",
			 description: "Device connecting status.")]
		private OutputPort<bool> outConnecting = new OutputPort<bool>();

		[ScriptPort(
			 name: "distance",
			 description: "Estimated distance to device.")]
		private OutputPort<float> outDistance = new OutputPort<float>();

		[ScriptPort(
			 name: "hasData",
			 description: "True if the device received any data.")]
		private OutputPort<bool> outHasData = new OutputPort<bool>();

		[ScriptPort(
			 name: "dataSequence",
			 description: "Sequence number of last received data.")]
		private OutputPort<int> outDataSequence = new OutputPort<int>();

		[ScriptPort(
			 name: "type",
			 description: "Type of device.")]
		private OutputPort<BLEDeviceType> outType = new OutputPort<BLEDeviceType>();

		[ScriptPort(
			 name: "address",
			 description: "The unique device address.")]
		private OutputPort<string> outAddress = new OutputPort<string>();

		[ScriptPort(
			 name: "battery",
			 description: "Device battery level 0-100 (if available).")]
		private OutputPort<int> outBattery = new OutputPort<int>();

		#endregion

		#region Script

		protected override void OnExecuted()
		{
			var deviceValue = inDevice.GetValue();
			if (null != deviceValue)
			{
				// Each property is read once at execution time, and the ports hold that snapshot
				// until the node runs again.
				outConnected.Value = deviceValue.IsConnected;
				outConnecting.Value = deviceValue.IsConnecting;
				outAddress.Value = deviceValue.Address;
				outBattery.Value = deviceValue.Battery;
				outHasData.Value = deviceValue.HasData;
				outDataSequence.Value = deviceValue.DataSequence;
				outDistance.Value = deviceValue.Distance;
				outType.Value = deviceValue.DeviceType;
			}
			else
			{
				LogWarning("trying to get information from 'null' device.");

				// The defaults describe an absent device: not connected or connecting, an empty
				// address, zero battery, sequence and distance, and Unknown type.
				outConnected.Value = false;
				outConnecting.Value = false;
				outAddress.Value = "";
				outBattery.Value = 0;
				outHasData.Value = false;
				outDataSequence.Value = 0;
				outDistance.Value = 0.0f;
				outType.Value = BLEDeviceType.Unknown;
			}

			// Reached in both branches, so a null device does not stall the script.
			SetAsDone();
		}

		#endregion
	}
}
