/*
 * Defines the parameter nodes of a script function graph. Each typed node has name, description,
 * default value and hidden input ports, and when the function runs it copies the argument value
 * into its output. SetOverrideInput can point a node at another parameter node's input port. The
 * node then reads its value from that port and shows a proxy of it in its visible port list. While
 * such an override is set, only the name port is checked for errors and warnings. The sealed
 * classes at the end fix the value type and register each node under its own menu path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// A parameter node that can read the values passed to a function.
	/// </summary>
	public abstract class FuncParamScriptNode<T> : FuncParamScriptNode
	{
		[StrictString(true, true, false, false, false)]
		[ScriptPort("name", "The name of this parameter.")]
		protected InputPort<string> name = new InputPort<string>();

		[ScriptPort("desc", "The description of this parameter.")]
		protected InputPort<string> desc = new InputPort<string>();

		[AllowNull]
		[ScriptPort("defaultValue", "The default value of this parameter.")]
		protected InputPort<T> defaultValue = new InputPort<T>();

		/// <summary>
		/// Hidden port through which the passed function argument arrives; OnFunctionExecuted reads
		/// it only while no override is set.
		/// </summary>
		[AllowNull]
		[ScriptPort("notdisplayed", "The input of this parameter.", IsVisible = false)]
		protected InputPort<T> input = new InputPort<T>();

		/// <summary>
		/// Shown to the graph under the key "input" although it is an output; it holds the value
		/// copied in by OnFunctionExecuted.
		/// </summary>
		[ScriptPort("input", "The input parameter value for this function.")]
		protected OutputPort<T> output = new OutputPort<T>();
		/// <summary>
		/// Null while this node is the original; when set, the node mirrors another parameter
		/// node's input port.
		/// </summary>
		private InputPort<T> overrideInput = null;

		/// <summary>
		/// Replaces the base port list in VisibleInputPorts while an override is set;
		/// SetOverrideInput rebuilds or clears it.
		/// </summary>
		private InputPort[] overrideDisplayInputs = null;

		public override bool IsOriginal
		{
			get { return (overrideInput == null); }
		}

		/// <summary>
		/// The `as` cast yields null when the override port's owner is not a parameter node, as
		/// well as for an original node.
		/// </summary>
		public override FuncParamScriptNode OriginalPort
		{
			get
			{
				if (overrideInput != null)
				{
					return (overrideInput.parentNode as FuncParamScriptNode);
				}

				return null;
			}
		}

		public override InputPort<string> NameInput
		{
			get
			{
				return name;
			}
		}

		public override InputPort<string> DescInput
		{
			get
			{
				return desc;
			}
		}

		public override InputPort DefaultValueInput
		{
			get
			{
				return defaultValue;
			}
		}

		public override InputPort ParamInput
		{
			get
			{
				return input;
			}
		}

		public override InputPort[] VisibleInputPorts
		{
			get
			{
				if (overrideDisplayInputs == null)
				{
					return base.VisibleInputPorts;
				}
				else
				{
					return overrideDisplayInputs;
				}
			}
		}

		/// <summary>
		/// The name, description and default value can't take bindings, so they keep the values set
		/// on the node itself; the hidden input is left as it is.
		/// </summary>
		public FuncParamScriptNode()
		{
			name.AllowBindings = false;
			desc.AllowBindings = false;
			defaultValue.AllowBindings = false;
		}

		/// <summary>
		/// Returns true when the override was set, or cleared by a null port. Returns false for a
		/// port of another value type, and any existing override is dropped in that case too.
		/// </summary>
		protected override bool SetOverrideInput(InputPort input)
		{
			if (input != null && input is InputPort<T>)
			{
				overrideInput = (input as InputPort<T>);
				// Both arrays are read at the same positions, so the new list takes its length
				// from the other node's ports and its entries from the same places in ours.
				var ourPorts = base.VisibleInputPorts;
				InputPort[] overridePorts = overrideInput.parentNode.VisibleInputPorts;
				overrideDisplayInputs = new InputPort[overridePorts.Length];

				for (int i = 0; i < overridePorts.Length; ++i)
				{
					// Skip parameter input, so we leave that as our own.
					if (i == 1) // input port is always index 1.
					{
						// Position 1 gets a proxy of the other node's port, made for this node's
						// Stage, and every other position keeps this node's own port. With four
						// ports, the list becomes ours 0, proxy 1, ours 2, ours 3.
						overrideDisplayInputs[i] = overridePorts[i].CreateProxy(Stage, this);
					}
					else
					{
						overrideDisplayInputs[i] = ourPorts[i];
					}
				}

				return true;
			}
			else
			{
				overrideInput = null;
				overrideDisplayInputs = null;
				return (input == null);
			}
		}

		protected override void OnFunctionExecuted()
		{
			// Check if we have an override.
			if (overrideInput == null)
			{
				// Read the input value for the parameter from the passed function arguments.
				output.Value = input.GetValue();
			}
			else
			{
				// Read the override input for the parameter.
				// This is output from another function's parameter.
				output.Value = overrideInput.GetValue();
			}
		}

		/// <summary>
		/// Without an override the base checks apply. With one, only the name port is checked, and
		/// both out values are set to null when it passes.
		/// </summary>
		protected override bool EvaluateErrors(out string errorParam, out string errorText)
		{
			if (overrideInput == null)
			{
				return base.EvaluateErrors(out errorParam, out errorText);
			}

			if (EvaluateInputErrors(GetEvaluationPorts(), out errorParam, out errorText))
			{
				return true;
			}

			errorParam = null;
			errorText = null;
			return false;
		}

		/// <summary>
		/// Same split as EvaluateErrors, applied to warnings.
		/// </summary>
		protected override bool EvaluateWarnings(out string errorParam, out string errorText)
		{
			if (overrideInput == null)
			{
				return base.EvaluateWarnings(out errorParam, out errorText);
			}

			if (EvaluateInputWarnings(GetEvaluationPorts(), out errorParam, out errorText))
			{
				return true;
			}

			errorParam = null;
			errorText = null;
			return false;
		}

		private IEnumerable<InputPort> GetEvaluationPorts()
		{
			yield return name;
		}
	}

	/// <summary>
	/// Every concrete node below only fixes T, adds a menu path and description, and sets
	/// AllowInStages to false.
	/// </summary>
	[ScriptNode("Actions/CytaZa/Functions/Parameters/Boolean Parameter", "A boolean input parameter for a function.", AllowInStages = false)]
	internal sealed class FuncBoolParamScriptNode : FuncParamScriptNode<bool>
	{
	}

	[ScriptNode("Actions/CytaZa/Functions/Parameters/Integer Parameter", "An integer input parameter for a function.", AllowInStages = false)]
	internal sealed class FuncIntParamScriptNode : FuncParamScriptNode<int>
	{
	}

	[ScriptNode("Actions/CytaZa/Functions/Parameters/Float Parameter", "A float input parameter for a function.", AllowInStages = false)]
	internal sealed class FuncFloatParamScriptNode : FuncParamScriptNode<float>
	{
	}

	[ScriptNode("Actions/CytaZa/Functions/Parameters/String Parameter", "A string input parameter for a function.", AllowInStages = false)]
	internal sealed class FuncStringParamScriptNode : FuncParamScriptNode<string>
	{
	}

	[ScriptNode("Actions/CytaZa/Functions/Parameters/Vector2 Parameter", "A 2D Vector input parameter for a function.", AllowInStages = false)]
	internal sealed class FuncVec2ParamScriptNode : FuncParamScriptNode<Vector2>
	{
	}

	[ScriptNode("Actions/CytaZa/Functions/Parameters/Vector3 Parameter", "A 3D Vector input parameter for a function.", AllowInStages = false)]
	internal sealed class FuncVec3ParamScriptNode : FuncParamScriptNode<Vector3>
	{
	}

	[ScriptNode("Actions/CytaZa/Functions/Parameters/Actor Parameter", "An actor input parameter for a function.", AllowInStages = false)]
	internal sealed class FuncActorParamScriptNode : FuncParamScriptNode<ScriptActor>
	{
	}

	[ScriptNode("Actions/CytaZa/Functions/Parameters/Game Object Parameter", "A game object input parameter for a function.", AllowInStages = false)]
	internal sealed class FuncGameObjaramScriptNode : FuncParamScriptNode<GameObject>
	{
	}

	[ScriptNode("Actions/CytaZa/Functions/Parameters/Transform Parameter", "A transform input parameter for a function.", AllowInStages = false)]
	internal sealed class FuncTransformParamScriptNode : FuncParamScriptNode<Transform>
	{
	}

	[ScriptNode("Actions/CytaZa/Functions/Parameters/Object Parameter", "A unity object input parameter for a function. Has to be casted.", AllowInStages = false)]
	internal sealed class FuncUnityObjParamScriptNode : FuncParamScriptNode<UnityEngine.Object>
	{
	}

	[ScriptNode("Actions/CytaZa/Functions/Parameters/Raw Parameter", "A raw object input parameter for a function. Can be anything. Has to be casted.", AllowInStages = false)]
	internal sealed class FuncRawObjParamScriptNode : FuncParamScriptNode<object>
	{
	}
}
