using System;
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// A script action that supports dynamic ports.
	/// </summary>
	public abstract class DynamicScriptAction<TIn, TOut> : ScriptAction
	{
		/// <summary>
		/// The dynamic input port cache.
		/// </summary>
		protected InputPort<TIn>[] dynamicInputs;

		/// <summary>
		/// The dynamic output port cache.
		/// </summary>
		protected OutputPort<TOut>[] dynamicOutputs;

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
		/// Returns the desired number of output ports.
		/// </summary>
		protected virtual int DesiredOutputCount { get { return DesiredOutputCountPort == null ? 0 : DesiredOutputCountPort.DefaultValue; } }

		/// <summary>
		/// The input port for the desired output port count, if using an InputPort.
		/// </summary>
		protected virtual InputPort<int> DesiredOutputCountPort { get { return null; } }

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
		/// Count ports feed layout only, so bindings are disabled and DefaultValue is what gets
		/// read.
		/// </summary>
		public DynamicScriptAction()
		{
			Flags |= NodeFlags.IsDynamic;
			if (DesiredInputCountPort != null) DesiredInputCountPort.AllowBindings = false;
			if (DesiredOutputCountPort != null) DesiredOutputCountPort.AllowBindings = false;
		}

		protected override ExtraInputPort[] GatherExtraInputPorts()
		{
			string inputName, inputDesc;
			// Negative counts clamp to zero; the stored count lets OnModified skip rebuilding when
			// nothing changed.
			int count = Mathf.Max(DesiredInputCount, 0);
			lastInputCount = count;
			
			var result = new ExtraInputPort[count];
			dynamicInputs = new InputPort<TIn>[count];
			for (int i = 0; i < count; i++)
			{
				// Ids are index-based, so existing links survive a rebuild for indices that still
				// exist.
				string uid = string.Format("param-{0}", i);
				
				var port = new InputPort<TIn>();
				OnSetupInput(i, port, out inputName, out inputDesc);
				dynamicInputs[i] = port;

				result[i] = new ExtraInputPort(port, inputName, inputDesc, uid);
			}

			return result;
		}

		protected override ExtraOutputPort[] GatherExtraOutputPorts()
		{
			// Drops the previous outputs' stage registration before they are replaced.
			if (dynamicOutputs != null)
			{
				for (int i = 0; i < dynamicOutputs.Length; i++)
					Stage.UnregisterPort(dynamicOutputs[i]);
			}
			
			string outputName, outputDesc;
			int count = Mathf.Max(DesiredOutputCount, 0);
			lastOutputCount = count;

			var result = new ExtraOutputPort[count];
			dynamicOutputs = new OutputPort<TOut>[count];
			for (int i = 0; i < count; i++)
			{
				string uid = string.Format("return-{0}", i);
				
				var port = new OutputPort<TOut>();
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

		/// <summary>
		/// Port types are fixed by TIn and TOut, so unlike the non-generic version setup only names
		/// the port.
		/// </summary>
		protected virtual void OnSetupInput(int index, InputPort<TIn> inputPort, out string portName, out string portDescription)
		{
			portName = string.Format("input{0}", index + 1);
			portDescription = string.Format("Input #{0}", index + 1);
		}

		protected virtual void OnSetupOutput(int index, OutputPort<TOut> outputPort, out string portName, out string portDescription)
		{
			portName = string.Format("output{0}", index + 1);
			portDescription = string.Format("Output #{0}", index + 1);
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
			
			if (newInputCount != lastInputCount || newOutputCount != lastOutputCount)
			{
				lastInputCount = newInputCount;
				lastOutputCount = newOutputCount;
				// Only count changes trigger a rebuild; the types are fixed by the generic
				// arguments.
				ResetPorts();
			}
		}
	}
}
