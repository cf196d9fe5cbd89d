/*
 * Abstract base for function parameter nodes, drawn with a pale green background;
 * SetOverrideInputInternal and OnFunctionExecutedInternal let other code in the assembly reach the
 * protected SetOverrideInput and OnFunctionExecuted that each subclass implements.
 */
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// An abstract script node class for function parameters.
	/// </summary>
	public abstract class FuncParamScriptNode : ScriptNode
	{
		public override Color BackgroundColor { get { return new Color(0.8f, 1.0f, 0.8f, 1.0f); } }

		public abstract bool IsOriginal { get; }
		public abstract FuncParamScriptNode OriginalPort { get; }

		public abstract InputPort<string> NameInput { get; }
		public abstract InputPort<string> DescInput { get; }

		public abstract InputPort DefaultValueInput { get; }
		public abstract InputPort ParamInput { get; }

		protected abstract bool SetOverrideInput(InputPort input);
		protected abstract void OnFunctionExecuted();

		internal bool SetOverrideInputInternal(InputPort input)
		{
			return this.SetOverrideInput(input);
		}

		internal void OnFunctionExecutedInternal()
		{
			this.OnFunctionExecuted();
		}
	}
}
