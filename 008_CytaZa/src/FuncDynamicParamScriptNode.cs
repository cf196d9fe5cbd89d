/*
 * Defines a function parameter whose value type is picked on the node and which can stand in for
 * another dynamic parameter's input. When SetOverrideInput receives another node's
 * DynamicInputPort, this node shows proxies of that node's ports, takes its type and joins its
 * linkedNodes, so type changes on the original cascade through OnModified to each linked node. On
 * function execution the output takes the value of either its own hidden input or the overriding
 * input.
 */
using System;
using System.Collections.Generic;

namespace CytaZa
{
	/// <summary>
	/// A dynamic input parameter script node for functions.
	/// </summary>
	[ScriptNode("Actions/CytaZa/Functions/Parameters/Dynamic Parameter", "A dynamic input parameter for a function.", AllowInStages = false)]
	sealed class FuncDynamicParamScriptNode : FuncParamScriptNode
	{
		[StrictString(true, true, false, false, false)]
		[ScriptPort("name", "The name of this parameter.")]
		internal InputPort<string> name = new InputPort<string>();
		[ScriptPort("desc", "The description of this parameter.")]
		internal InputPort<string> desc = new InputPort<string>();

		[AllowNull]
		[ScriptPort("defaultValue", "The default value of this parameter.")]
		private DynamicInputPort defaultValue = new DynamicInputPort();
		[AllowNull]
		[ScriptPort("notdisplayed", "Not displayed.", IsVisible = false)]
		private DynamicInputPort input = new DynamicInputPort();

		[ScriptPort("inputType", "The input type of this parameter.")]
		private InputPort<Type> inputType = new InputPort<Type>();
		
		[ScriptPort("input", "The input parameter value for this function.")]
		private DynamicOutputPort output = new DynamicOutputPort();

		/// <summary>
		/// Non-null while this node stands in for another parameter; it decides the value source,
		/// the type, the shown ports and which error checks run.
		/// </summary>
		private DynamicInputPort overrideInput;
		private InputPort[] overrideDisplayInputs;

		/// <summary>
		/// Nodes currently overriding this node's input; created on first link and reset to null
		/// when the last one is removed.
		/// </summary>
		private List<FuncDynamicParamScriptNode> linkedNodes = null;

		public override bool IsOriginal { get { return this.overrideInput == null; } }
		public override FuncParamScriptNode OriginalPort
		{
			get
			{
				if(this.overrideInput == null)
					return null;
				else
					return this.overrideInput.parentNode as FuncParamScriptNode;
			}
		}

		public override InputPort<string> NameInput { get { return this.name; } }
		public override InputPort<string> DescInput { get { return this.desc; } }

		public override InputPort DefaultValueInput { get { return this.defaultValue; } }
		public override InputPort ParamInput { get { return this.input; } }

		public override InputPort[] VisibleInputPorts
		{
			get
			{
				if(this.overrideDisplayInputs == null)
					return base.VisibleInputPorts;
				else
					return this.overrideDisplayInputs;
			}
		}

		/// <summary>
		/// These inputs can't be bound to other ports, so their values are set on the node itself.
		/// </summary>
		public FuncDynamicParamScriptNode()
		{
			this.name.AllowBindings = false;
			this.desc.AllowBindings = false;
			this.defaultValue.AllowBindings = false;
			this.inputType.AllowBindings = false;
		}

		protected override void OnDisposing()
		{
			// Unlinks from the overridden node so its cascade no longer reaches this disposed
			// node.
			if(this.overrideInput != null)
			{
				FuncDynamicParamScriptNode overrideNode = this.overrideInput.parentNode as FuncDynamicParamScriptNode;
				if(overrideNode != null)
					overrideNode.RemoveLink(this);
			}

			base.OnDisposing();
		}

		protected override bool SetOverrideInput(InputPort input)
		{
			// Leaves the previous original first so this node is not registered with two originals
			// at once.
			if(this.overrideInput != null)
			{
				FuncDynamicParamScriptNode overrideNode = this.overrideInput.parentNode as FuncDynamicParamScriptNode;
				if(overrideNode != null)
					overrideNode.RemoveLink(this);
			}

			if(input != null && input is DynamicInputPort)
			{
				this.overrideInput = (DynamicInputPort)input;
				
				FuncDynamicParamScriptNode overrideNode = this.overrideInput.parentNode as FuncDynamicParamScriptNode;
				if(overrideNode != null)
					overrideNode.AddLink(this);

				// The display keeps this node's own first port and proxies the rest of the
				// original's visible ports; this needs base.VisibleInputPorts to be non-empty
				// whenever the original has any visible ports.
				InputPort[] realInputs = base.VisibleInputPorts;
				InputPort[] overrideInputs = this.overrideInput.parentNode.VisibleInputPorts;

				int overrideInputCount = overrideInputs.Length;
				this.overrideDisplayInputs = new InputPort[overrideInputCount];

				for(int i = 0; i < overrideInputCount; ++i)
				{
					// First port is for the input name.
					if(i == 0)
						this.overrideDisplayInputs[i] = realInputs[i];
					else
						this.overrideDisplayInputs[i] = overrideInputs[i].CreateProxy(this.Stage, this);
				}

				this.OnModified();
				return true;
			}
			else
			{
				this.overrideInput = null;
				this.overrideDisplayInputs = null;

				this.OnModified();
				// A null input clears the override and succeeds; any other non-dynamic port also
				// clears it but returns false.
				return input == null;
			}
		}

		protected override void OnFunctionExecuted()
		{
			if(this.overrideInput == null)
				this.output.Value = this.input.GetValue();
			else
				this.output.Value = this.overrideInput.GetValue();
		}

		[System.ObsoleteAttribute("Remove this next version.")]
		protected override void ParseProperties(ScriptStage stage, System.Collections.Generic.Dictionary<string, string> properties, bool delaybindTriggers)
		{
			base.ParseProperties(stage, properties, delaybindTriggers);

			string prevArray;
			// An "isArray" value of "true" turns a stored default type into its array type, e.g.
			// int becomes int[]; with no default or a null type nothing changes.
			if(properties.TryGetValue("isArray", out prevArray) && string.Equals(prevArray, "true"))
			{
				if(this.inputType.HasDefaultValue)
				{
					Type type = inputType.DefaultValue;
					if(type != null)
					{
						type = type.MakeArrayType();
						inputType.SetDefaultValue(type);
					}
				}
			}
		}

		protected override bool EvaluateErrors(out string errorParam, out string errorText)
		{
			if(this.overrideInput == null)
				return base.EvaluateErrors(out errorParam, out errorText);

			// While overriding, only the name and type inputs are checked, in that order, instead
			// of the base checks.
			if(EvaluateInputErrors(this.GetEvaluationPorts(), out errorParam, out errorText))
				return true;

			errorParam = null;
			errorText = null;
			return false;
		}

		protected override bool EvaluateWarnings(out string errorParam, out string errorText)
		{
			if(this.overrideInput == null)
				return base.EvaluateWarnings(out errorParam, out errorText);

			if(EvaluateInputWarnings(this.GetEvaluationPorts(), out errorParam, out errorText))
				return true;

			errorParam = null;
			errorText = null;
			return false;
		}

		private IEnumerable<InputPort> GetEvaluationPorts()
		{
			yield return this.name;
			yield return this.inputType;
		}

		protected override void OnModified()
		{
			Type type;
			if(this.overrideInput != null)
				type = this.overrideInput.InputType;
			else
				type = this.inputType.GetValue();

			// Falls back to object when neither source gives a type.
			if(type == null)
				type = typeof(object);

			this.input.ChangeType(type);
			this.output.ChangeType(type);
			this.defaultValue.ChangeType(type);

			// Copies the adopted type into this node's type input so that input reports the
			// original's type.
			if(this.overrideInput != null && type != this.inputType.DefaultValue)
				this.inputType.DefaultValue = type;
			
			// Cascades to overriding nodes, which read their type again from this node's port.
			if(this.linkedNodes != null)
			{
				int linkCount = this.linkedNodes.Count;
				for(int i = 0; i < linkCount; ++i)
					this.linkedNodes[i].OnModified();
			}
		}

		private void AddLink(FuncDynamicParamScriptNode node)
		{
			// To allow dynamic input nodes to understand if changes have been made to their
			// original parameter.
			if(this.linkedNodes == null)
				this.linkedNodes = new List<FuncDynamicParamScriptNode>();
			// Prevents duplicate entries, which would repeat the cascade for the same node.
			if(!this.linkedNodes.Contains(node))
				this.linkedNodes.Add(node);
		}

		private void RemoveLink(FuncDynamicParamScriptNode node)
		{
			if(this.linkedNodes != null)
			{
				this.linkedNodes.Remove(node);
				if(this.linkedNodes.Count == 0)
					this.linkedNodes = null;
			}
		}
	}
}
