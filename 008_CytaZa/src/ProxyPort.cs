using System;

namespace CytaZa
{

	/// <summary>
	/// Represents a proxy of an input with type info - use to refer to
	/// the linked (actual) types.
	/// </summary>
	public class InputProxyPort<T> : InputPort<T>
	{
		/// <summary>
		/// Every state member below forwards here; the proxy's own base fields stay at their
		/// construction values.
		/// </summary>
		private InputPort<T> linkedPort;
	
		/// <summary>
		/// The input port being exposed as a proxy.
		/// </summary>
		public InputPort<T> LinkedPort
		{
			get
			{
				return linkedPort;
			}
		}

		#region InputPort Overrides
		
		//
		// variable override
		/// <summary>
		/// Port to a variable in a script.
		/// </summary>
		/// <value>The variable in a script.</value>
		public override ScriptVariable<T> Variable {
			get
			{
				return linkedPort.Variable;
			}
			
			set
			{
				// Binding through the proxy changes the linked port; the link is registered
				// against the linked port, not the proxy.
				linkedPort.Variable = value;
			}
		}
		
		//
		// variable general override
		/// <summary>
		///Port to a general variable in a script.
		/// </summary>
		/// <value>The general variable in a script.</value>
		public override IScriptVariable VariableGeneral {
			get
			{
				return linkedPort.VariableGeneral;
			}
			
			set
			{
				linkedPort.VariableGeneral = value;
			}
		}
		
		//
		// port override
		/// <summary>
		/// Port to an output port in a script.
		/// </summary>
		/// <value>The output port in a script.</value>
		public override OutputPort<T> Port {
			get
			{
				return linkedPort.Port;
			}
			
			set
			{
				linkedPort.Port = value;
			}
		}
		
		//
		// general port override
		/// <summary>
		/// Port to an general output port in a script.
		/// </summary>
		/// <value>The general output port in a script.</value>
		public override OutputPort PortGeneral {
			get
			{
				return linkedPort.PortGeneral;
			}
			
			set
			{
				linkedPort.PortGeneral = value;
			}
		}
		
		//
		// default value override
		/// <summary>
		/// Gets or sets the default value of the data port.
		/// </summary>
		/// <value>The default value.</value>
		public override T DefaultValue {
			get
			{
				return linkedPort.DefaultValue;
			}
			
			set
			{
				linkedPort.DefaultValue = value;
			}
		}
		
		//
		// original value override
		/// <summary>
		/// Gets the original value of the defaultValue.
		/// </summary>
		/// <value>The original value of the data port.</value>
		public override T OriginalValue {
			get
			{
				return linkedPort.OriginalValue;
			}
		}

		//
		// has variable override
		/// <summary>
		/// Gets a value indicating whether this data port has a variable bound to it.
		/// </summary>
		/// <value><c>true</c> if this data port has a variable bound; otherwise, <c>false</c>.</value>
		public override bool HasVariableBound {
			get
			{
				return linkedPort.HasVariableBound;
			}
		}

		//
		// has port override
		/// <summary>
		/// Gets a value indicating whether this data port has an output port connected to it.
		/// </summary>
		/// <value><c>true</c> if this data port has an output port connected; otherwise, <c>false</c>.</value>
		public override bool HasPortBound {
			get
			{
				return linkedPort.HasPortBound;
			}
		}
		
		// has default override
		/// <summary>
		/// Gets a value indicating whether this data port uses a default value.
		/// </summary>
		/// <value><c>true</c> if this port uses a default value; otherwise, <c>false</c>.</value>
		public override bool HasDefaultValue {
			get
			{
				return linkedPort.HasDefaultValue;
			}
		}

		//
		// port type override
		public override Type InputType {
			get
			{
				return linkedPort.InputType;
			}
		}
		
		//
		// port type code override
		public override TypeCode InputTypeCode {
			get
			{
				return linkedPort.InputTypeCode;
			}
		}

		#endregion

		
		/// <summary>
		/// Initializes a new instance of the data input port.
		/// </summary>
		public InputProxyPort(InputPort<T> linkedPort) : base(linkedPort.DefaultValue)
		{
			// The base constructor has already read linkedPort.DefaultValue, so linkedPort must
			// not be null.
			this.linkedPort = linkedPort;
		}

		#region InputValue Overrides
		
		//
		// variable override
		/// <summary>
		/// Get an IScriptVariable bound to the data port.
		/// </summary>
		/// <returns>The bound variable.</returns>
		public override IScriptVariable GetBoundVariable()
		{
			return linkedPort.GetBoundVariable();
		}

		//
		// port override
		/// <summary>
		/// Get an OutputPort bound to the data port.
		/// </summary>
		/// <returns>The bound port.</returns>
		public override OutputPort GetBoundPort()
		{
			return linkedPort.GetBoundPort();
		}
			
		//
		// default value override
		public override object GetDefaultValue()
		{
			return linkedPort.GetDefaultValue();
		}

		//
		// variable override
		/// <summary>
		/// Sets the variable bound to the data port.
		/// </summary>
		/// <param name="variable">The input variable.</param>
		public override void SetBoundVariable(IScriptVariable variable)
		{
			linkedPort.SetBoundVariable(variable);
		}

		//
		// port override
		/// <summary>
		/// Sets the port to the data port.
		/// </summary>
		/// <param name="port">The input port.</param>
		public override void SetBoundPort(OutputPort port)
		{
			linkedPort.SetBoundPort(port);
		}
					
		//
		// default value override
		/// <summary>
		/// Sets the default value of the input port and unbinds and variable
		/// or port currently bound to it.
		/// Converts the default value to the input port's type.
		/// If the input port's type is not set the default value will have
		/// port's type and the type will be updated to match.
		/// </summary>
		/// <param name="defaultValue">The default value.  will unbind and variable or port that is bound to the port.</param>
		public override void SetDefaultValue(object defaultValue)
		{
			linkedPort.SetDefaultValue(defaultValue);
		}
		
		//
		// default value override
		/// <summary>
		/// Sets the default value of the input port to 0 (int), 0.0f (float), or null.
		/// This depends on the current type of the input port.
		/// Unbinds and variable or port bound to this port.
		/// </summary>
		public override void SetDefaultZeroNull()
		{
			linkedPort.SetDefaultZeroNull();
		}

		//
		// variable override
		/// <summary>
		/// Check if a variable can be bound to this port.
		/// </summary>
		/// <param name="variable">Check if this variable can bind.</param>
		/// <returns>True if the variable can be bound to this port.</returns>
		public override bool CanBind(IScriptVariable variable)
		{
			return linkedPort.CanBind(variable);
		}

		//
		// port override
		/// <summary>
		/// Check if an output port can be bound to this port.
		/// </summary>
		/// <param name="port">Check if this port can bind.</param>
		/// <returns>True if the output port can be bound to this port.</returns>
		public override bool CanBind(OutputPort port)
		{
			return linkedPort.CanBind(port);
		}
		
		#endregion

		public override string ToString()
		{
			// Shares the linked port's label and cache.
			return linkedPort.ToString();
		}
	}
	
	/// <summary>
	/// Represents a tunnel to a linked input port, with its own value that
	/// can be copied to the linked (actual) port.
	/// </summary>
	public class InputTunnelPort<T> : InputPort<T>, IInputLinkedPort
	{
		/// <summary>
		/// Unlike the proxy, the tunnel keeps its own value and bindings; only type and bind checks
		/// go to the linked port.
		/// </summary>
		private InputPort<T> linkedPort;
		
		/// <summary>
		/// The input port the tunnel is pointed at.
		/// </summary>
		public InputPort<T> LinkedPort {
			get
			{
				return linkedPort;
			}
		}
		
		#region InputPort Overrides

		//
		// port type override
		public override Type InputType {
			get
			{
				return linkedPort.InputType;
			}
		}
		
		//
		// port type code override
		public override TypeCode InputTypeCode {
			get
			{
				return linkedPort.InputTypeCode;
			}
		}

		#endregion
		
		/// <summary>
		/// Initializes a new instance of the data input port.
		/// </summary>
		public InputTunnelPort(InputPort<T> linkedPort) : base(linkedPort.DefaultValue)
		{
			this.linkedPort = linkedPort;
			// Replaces the copied default with the zero or null for the linked port's type, so a
			// new tunnel starts empty.
			SetDefaultZeroNull();
		}
		
		/// <summary>
		/// Initializes a new instance of the data input port.
		/// </summary>
		public InputTunnelPort(InputPort<T> linkedPort, T defaultValue) : base(defaultValue)
		{
			this.linkedPort = linkedPort;
		}

		/// <summary>
		/// Pushes the tunnel's current value, bound or default, into the linked port as a fixed
		/// default, which unbinds the linked port.
		/// </summary>
		public void UpdateLinkedPort()
		{
			linkedPort.DefaultValue = GetValue();
		}

		#region InputValue Overrides

		//
		// variable override
		/// <summary>
		/// Sets the variable bound to the data port.
		/// </summary>
		/// <param name="variable">The input variable.</param>
		public override void SetBoundVariable(IScriptVariable variable)
		{
			// variable must not be null; InputType is read directly.
			if (InputType.IsAssignableFrom(variable.InputType))
			{
				VariableGeneral = variable;
			}
		}

		//
		// port override
		/// <summary>
		/// Sets the port to the data port.
		/// </summary>
		/// <param name="port">The input port.</param>
		public override void SetBoundPort(OutputPort port)
		{
			if (InputType.IsAssignableFrom(port.OutputType))
			{
				PortGeneral = port;
			}
		}
					
		//
		// default value override
		/// <summary>
		/// Sets the default value of the input port and unbinds and variable
		/// or port currently bound to it.
		/// Converts the default value to the input port's type.
		/// If the input port's type is not set the default value will have
		/// port's type and the type will be updated to match.
		/// </summary>
		/// <param name="defaultValue">The default value.  will unbind and variable or port that is bound to the port.</param>
		public override void SetDefaultValue(object defaultValue)
		{
			// check if the defaultValue can be converted
			if (defaultValue != null)
			{
				Type valueType = defaultValue.GetType();
				// Both checks are needed: T may be broader than the linked port's run-time type,
				// as with a dynamic linked port.
				if ((defaultValue is T) && InputType.IsAssignableFrom(valueType))
				{
					DefaultValue = (T)defaultValue;
				}
				else
				{
					SetDefaultZeroNull();
				}
			}
			else
			{
				SetDefaultZeroNull();
			}
		}
		
		//
		// default value override
		/// <summary>
		/// Sets the default value of the input port to 0 (int), 0.0f (float), or null.
		/// This depends on the current type of the input port.
		/// Unbinds and variable or port bound to this port.
		/// </summary>
		public override void SetDefaultZeroNull()
		{
			object value = TypeExtensions.GetDefaultValue(InputType);
			// The linked type's default may not be a T, so default(T) is used then.
			if (value is T)
			{
				DefaultValue = (T)value;
			}
			else
			{
				DefaultValue = default(T);
			}
		}

		//
		// variable override
		/// <summary>
		/// Check if a variable can be bound to this port.
		/// </summary>
		/// <param name="variable">Check if this variable can bind.</param>
		/// <returns>True if the variable can be bound to this port.</returns>
		public override bool CanBind(IScriptVariable variable)
		{
			return linkedPort.CanBind(variable);
		}
		
		//
		// port override
		/// <summary>
		/// Check if an output port can be bound to this port.
		/// </summary>
		/// <param name="port">Check if this port can bind.</param>
		/// <returns>True if the output port can be bound to this port.</returns>
		public override bool CanBind(OutputPort port)
		{
			return linkedPort.CanBind(port);
		}
		
		#endregion
	}

}
