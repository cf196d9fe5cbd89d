using System;
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// A script action that supports dynamic ports.
	/// </summary>
	public abstract class DynamicScriptAction : ScriptAction
	{
		/// <summary>
		/// The dynamic input port cache.
		/// </summary>
		protected DynamicInputPort[] dynamicInputs;

		/// <summary>
		/// The dynamic output port cache.
		/// </summary>
		protected DynamicOutputPort[] dynamicOutputs;

		/// <summary>
		/// The dynamic trigger port cache.
		/// </summary>
		protected TriggerPort[] dynamicTriggers;

		/// <summary>
		/// Returns the desired number of input ports.
		/// </summary>
		protected virtual int DesiredInputCount { get { return DesiredInputCountPort == null ? 0 : DesiredInputCountPort.DefaultValue; } }

		/// <summary>
		/// The input port for the desired input port count, if using an InputPort.
		/// </summary>
		protected virtual InputPort<int> DesiredInputCountPort { get { return null; } }

		/// <summary>
		/// Returns the desired input port type.
		/// </summary>
		protected virtual System.Type DesiredInputType { get { return DesiredInputTypePort == null ? typeof(object) : (DesiredInputTypePort is InputPort<System.Type> ? (DesiredInputTypePort as InputPort<System.Type>).DefaultValue : DesiredInputTypePort.GetValueType()); } }

		/// <summary>
		/// The input port for the desired input port type, if using an InputPort.
		/// </summary>
		protected virtual InputPort DesiredInputTypePort { get { return null; } }

		/// <summary>
		/// Returns the desired number of output ports.
		/// </summary>
		protected virtual int DesiredOutputCount { get { return DesiredOutputCountPort == null ? 0 : DesiredOutputCountPort.DefaultValue; } }

		/// <summary>
		/// The input port for the desired output port count, if using an InputPort.
		/// </summary>
		protected virtual InputPort<int> DesiredOutputCountPort { get { return null; } }

		/// <summary>
		/// Returns the desired output port type.
		/// </summary>
		protected virtual System.Type DesiredOutputType { get { return DesiredOutputTypePort == null ? typeof(object) : (DesiredOutputTypePort is InputPort<System.Type> ? (DesiredOutputTypePort as InputPort<System.Type>).DefaultValue : DesiredOutputTypePort.GetValueType()); } }

		/// <summary>
		/// The input port for the desired output port type, if using an InputPort.
		/// </summary>
		protected virtual InputPort DesiredOutputTypePort { get { return null; } }

		/// <summary>
		/// Returns the desired number of trigger ports.
		/// </summary>
		protected virtual int DesiredTriggerCount { get { return 0; } }

		/// <summary>
		/// The last parsed input count.
		/// </summary>
		int lastInputCount = -1;

		/// <summary>
		/// The last parsed output count.
		/// </summary>
		int lastOutputCount = -1;

		/// <summary>
		/// The last parsed input type.
		/// </summary>
		Type lastInputType;

		/// <summary>
		/// The last parsed output type.
		/// </summary>
		Type lastOutputType;

		/// <summary>
		/// The count and type ports only shape the node's layout, so bindings are turned off: their
		/// DefaultValue is what gets read, never a runtime value.
		/// </summary>
		public DynamicScriptAction()
		{
			Flags |= NodeFlags.IsDynamic;
			if (DesiredInputCountPort != null) DesiredInputCountPort.AllowBindings = false;
			if (DesiredOutputCountPort != null) DesiredOutputCountPort.AllowBindings = false;
			if (DesiredInputTypePort != null) DesiredInputTypePort.AllowBindings = false;
			if (DesiredOutputTypePort != null) DesiredOutputTypePort.AllowBindings = false;
		}

		/// <summary>
		/// Only output ports are unregistered from the stage; input ports are just dropped.
		/// </summary>
		protected override void OnDisposing()
		{
			dynamicInputs = null;
			if (dynamicOutputs != null)
			{
				for (int i = 0; i < dynamicOutputs.Length; i++)
					Stage.UnregisterPort(dynamicOutputs[i]);
				dynamicOutputs = null;
			}

			base.OnDisposing();
		}

		protected override ExtraInputPort[] GatherExtraInputPorts()
		{
			string inputName, inputDesc;
			// Negative desired counts are clamped to zero, giving an empty port array.
			int count = Mathf.Max(DesiredInputCount, 0);
			lastInputCount = count;
			// Recording the count and type here lets OnModified tell a real change from a repeat
			// call.
			lastInputType = DesiredInputType;
			if (lastInputType == null) lastInputType = typeof(object);
			
			var result = new ExtraInputPort[count];
			dynamicInputs = new DynamicInputPort[count];
			for (int i = 0; i < count; i++)
			{
				// Port ids depend only on the index, so links to "param-0" and so on keep matching
				// after a rebuild as long as the index stays in range.
				string uid = string.Format("param-{0}", i);
				
				var port = new DynamicInputPort();
				OnSetupInput(i, port, out inputName, out inputDesc);
				dynamicInputs[i] = port;

				result[i] = new ExtraInputPort(port, inputName, inputDesc, uid);
			}

			return result;
		}

		protected override ExtraOutputPort[] GatherExtraOutputPorts()
		{
			// Outputs from the previous gather are unregistered before the array is replaced, so
			// stale ports don't stay registered on the stage.
			if (dynamicOutputs != null)
			{
				for (int i = 0; i < dynamicOutputs.Length; i++)
					Stage.UnregisterPort(dynamicOutputs[i]);
			}
			
			string outputName, outputDesc;
			int count = Mathf.Max(DesiredOutputCount, 0);
			lastOutputCount = count;
			lastOutputType = DesiredOutputType;
			if (lastOutputType == null) lastOutputType = typeof(object);

			var result = new ExtraOutputPort[count];
			dynamicOutputs = new DynamicOutputPort[count];
			for (int i = 0; i < count; i++)
			{
				string uid = string.Format("return-{0}", i);
				
				var port = new DynamicOutputPort();
				OnSetupOutput(i, port, out outputName, out outputDesc);
				dynamicOutputs[i] = port;
				
				result[i] = new ExtraOutputPort(port, outputName, outputDesc, uid);
			}

			return result;
		}
		
		protected override ExtraTriggerPort[] GatherExtraTriggerPorts()
		{
			string triggerName, triggerDesc;
			int count = Mathf.Max(DesiredTriggerCount, 0);
			
			var result = new ExtraTriggerPort[count];
			dynamicTriggers = new TriggerPort[count];
			for (int i = 0; i < count; i++)
			{
				string uid = string.Format("trigger-{0}", i);
				
				var port = new TriggerPort();
				OnSetupTrigger(i, port, out triggerName, out triggerDesc);
				dynamicTriggers[i] = port;

				result[i] = new ExtraTriggerPort(port, triggerName, triggerDesc, uid);
			}

			return result;
		}

		protected virtual void OnSetupInput(int index, DynamicInputPort inputPort, out string portName, out string portDescription)
		{
			portName = string.Format("input{0}", index + 1);
			portDescription = string.Format("Input #{0}", index + 1);
			// Uses lastInputType, so it must run after the gather method has set that field.
			inputPort.ChangeType(lastInputType);
		}

		protected virtual void OnSetupOutput(int index, DynamicOutputPort outputPort, out string portName, out string portDescription)
		{
			portName = string.Format("output{0}", index + 1);
			portDescription = string.Format("Output #{0}", index + 1);
			outputPort.ChangeType(lastOutputType);
		}
		
		protected virtual void OnSetupTrigger(int index, TriggerPort triggerPort, out string portName, out string portDescription)
		{
			portName = string.Format("onEvent{0}", index + 1);
			portDescription = string.Format("Event #{0}", index + 1);
		}

		protected override void OnModified()
		{
			int newInputCount = Mathf.Max(DesiredInputCount, 0);
			int newOutputCount = Mathf.Max(DesiredOutputCount, 0);
			
			// A count change rebuilds every port; only when counts are equal are the existing
			// ports retyped in place.
			if (newInputCount != lastInputCount || newOutputCount != lastOutputCount)
			{
				lastInputCount = newInputCount;
				lastOutputCount = newOutputCount;
				ResetPorts();
			}
			else
			{
				// If the input type has changed, update.
				Type newInputType = DesiredInputType;
				// Unlike the gather methods, a null type here is not replaced with object.
				Type newOutputType = DesiredOutputType;

				if (newInputType != lastInputType)
				{
					lastInputType = newInputType;
					// Assumes the gather methods have already filled these arrays; here they are
					// never null-checked.
					for (int i = 0; i < dynamicInputs.Length; i++)
					{
						dynamicInputs[i].ChangeType(newInputType);
					}
				}
				
				if (newOutputType != lastOutputType)
				{
					lastOutputType = newOutputType;
					for (int i = 0; i < dynamicOutputs.Length; i++)
					{
						dynamicOutputs[i].ChangeType(newOutputType);
					}
				}
			}
		}
	}
}
