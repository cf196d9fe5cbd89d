using System;
using System.Collections.Generic;
using System.Reflection;

namespace CytaZa
{
	/// <summary>
	/// Base class to unify data output ports.
	/// </summary>
	public abstract class OutputPort
	{
		// NOTE: remove in v0.15
		[Obsolete("Remove in CytaZa 0.15")]
		private ulong id;
		// END NOTE segment
		
		protected Type outputType;
		/// <summary>
		/// Computed once from outputType; dynamic subclasses override the getters instead.
		/// </summary>
		protected TypeCode outputTypeCode;

		/// <summary>
		/// Null when nothing is linked; LinkCount and RemoveLink treat null as empty, and Links
		/// then returns null.
		/// </summary>
		protected List<InputPort> linkedInputList;

		internal ScriptNode parentNode;
		internal int portIndex;
		internal string fieldName;
		internal string displayName;
		internal string description;

		#region Overridables

		/// <summary>
		/// Gets a value indicating whether this output port has a variable bound to it.
		/// </summary>
		/// <value><c>true</c> if this output port has a variable bound; otherwise, <c>false</c>.</value>
		public abstract bool HasVariableBound { get; }

		/// <summary>
		/// Gets the value of this output port.
		/// </summary>
		/// <returns>The value.</returns>
		public abstract object GetValue();

		#endregion

		#region Variables
		
		/// <summary>
		/// Get an IScriptVariable bound to the data port.
		/// </summary>
		/// <returns>The bound variable.</returns>
		public abstract IScriptVariable GetBoundVariable();
		
		/// <summary>
		/// Sets the variable bound to the data port.
		/// </summary>
		/// <param name="variable">The input variable.</param>
		public abstract void SetBoundVariable(IScriptVariable variable);
		
		/// <summary>
		/// Check if a variable can be bound to this port.
		/// </summary>
		/// <param name="variable">Check if this variable can bind.</param>
		/// <returns>True if the variable can be bound to this port.</returns>
		public abstract bool CanBind(IScriptVariable variable);
		
		/// <summary>
		/// Sets the variable to its default value.
		/// </summary>
		public abstract void SetDefaultValue();
		
		/// <summary>
		/// Reset to default value.
		/// Unbinds variable and unregisters all connected input ports.
		/// </summary>
		public abstract void Reset(bool setModified);
		
		public abstract void ResetValue();
		
		#endregion

		#region Proxies and Tunnels

		public abstract OutputPort CreateProxy(ScriptStage stage);
		
		public abstract OutputPort CreateTunnel(ScriptStage stage);

		#endregion

		#region Properties

		// NOTE: remove in v0.15
		[Obsolete("Remove in CytaZa 0.15")]
		public ulong InternalID {
			get {
				return id;
			}
		}
		// END NOTE segment

		/// <summary>
		/// Gets the type of the output data port.
		/// </summary>
		/// <value>The type of data.</value>
		public virtual Type OutputType {
			get
			{
				return outputType;
			}
		}
		
		/// <summary>
		/// Gets the TypeCode of the output data port.
		/// </summary>
		/// <value>The type code of the data.</value>
		public virtual TypeCode OutputTypeCode {
			get
			{
				return outputTypeCode;
			}
		}

		/// <summary>
		/// Gets the script node this output port is in.
		/// </summary>
		/// <value>The script node this output port is in.</value>
		public ScriptNode ParentNode {
			get
			{
				return parentNode;
			}
		}
		
		/// <summary>
		/// Gets the index of the output data port.
		/// </summary>
		/// <value>The index of the output port in the ports array.</value>
		public int PortIndex {
			get
			{
				return portIndex;
			}
		}
		
		/// <summary>
		/// Gets the field name of the output data port.
		/// </summary>
		/// <value>The name of the output port field.</value>
		public string FieldName {
			get
			{
				return fieldName;
			}
		}
		
		/// <summary>
		/// Gets the display name of the output data port.
		/// </summary>
		/// <value>The display name of the output port.</value>
		public string DisplayName {
			get
			{
				return displayName;
			}
		}
		
		/// <summary>
		/// Gets the string that identifies which node and port this port is in.
		/// </summary>
		/// <value>A string which identifies which node and port this port is in.</value>
		public string ConnectString {
			get
			{
				return ScriptUtility.GetConnectionString(parentNode, fieldName);
			}
		}

		/// <summary>
		/// Gets the description of the output data port.
		/// </summary>
		/// <value>The description of the output port.</value>
		public string Description {
			get
			{
				return description;
			}
		}
		
		/// <summary>
		/// Gets if any input ports are connected to this port.
		/// </summary>
		/// <value>Number of input ports connected.</value>
		public int LinkCount {
			get
			{
				if (linkedInputList == null)
				{
					return 0;
				}
				else
				{
					return linkedInputList.Count;
				}
			}
		}
		
		/// <summary>
		/// Gets the linked/connected input ports for this output port.
		/// </summary>
		/// <value>The input ports connected to this output port.</value>
		public IEnumerable<InputPort> Links {
			get
			{
				return linkedInputList;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the data output port.
		/// </summary>
		public OutputPort(Type outputType)
		{
			this.outputType = outputType;
			this.outputTypeCode = Type.GetTypeCode(outputType);
		}

		#endregion

		#region InterfaceFunctions

		/// <summary>
		/// Gets the value of this output port formatted as a string.
		/// </summary>
		/// <returns>The value as a string.</returns>
		public string GetValueString()
		{
			return ScriptUtility.GetValueString(outputType, GetValue());
		}

		/// <summary>
		/// Copies the variable or port to. (Works only for the same types at the moment)
		/// </summary>
		/// <param name="stage">Stage.</param>
		/// <param name="port">Port.</param>
		public void CopyTo(ScriptStage stage, OutputPort port)
		{
			if (HasVariableBound)
			{
				IScriptVariable portVariable = GetBoundVariable();
				if (portVariable.IsLocal)
				{
					// A local variable belongs to its stage, so the target binds to the same-named
					// variable in the given stage; no match leaves it unbound.
					IScriptVariable stageVariable = stage.FindVariable(portVariable.Name);
					if (stageVariable != null)
					{
						port.SetBoundVariable(stageVariable);
					}
				}
				else
				{
					if (portVariable.IsGlobal)
					{
						port.SetBoundVariable(portVariable);
					}
					else
					{
						// A variable without a library is looked up by name in the stage's
						// library.
						ScriptLibrary library = portVariable.Library;
						if (library == null)
						{
							library = stage.Library;
						}
						IScriptVariable libraryVariable = library.FindVariable(portVariable.Name);
						if (libraryVariable != null)
						{
							port.SetBoundVariable(libraryVariable);
						}
					}
				}
			}
		}
		
		// NOTE: remove in v0.15
		[Obsolete("Remove in CytaZa 0.15")]
		internal void SetInternalID(ulong id)
		{
			this.id = id;
		}
		
		internal void AddLink(InputPort inputPort)
		{
			if (linkedInputList == null)
			{
				linkedInputList = new List<InputPort>();
			}
			// No duplicate check; the InputPort setters avoid double adds by comparing before they
			// call.
			linkedInputList.Add(inputPort);
		}
		
		internal void RemoveLink(InputPort inputPort)
		{
			if (linkedInputList != null)
			{
				linkedInputList.Remove(inputPort);
				if (linkedInputList.Count == 0)
				{
					// Emptied lists go back to null so LinkCount and Links see no links.
					linkedInputList = null;
				}
			}
		}

		protected void ClearLinks()
		{
			if (linkedInputList != null)
			{
				linkedInputList.Clear();
				linkedInputList = null;
			}
		}

		#endregion
	}

	/// <summary>
	/// Typed data output port.
	/// </summary>
	/// <typeparam name="T">Output type.</typeparam>
	public class OutputPort<T> : OutputPort
	{
		protected T val;

		private ScriptVariable<T> variable;
		private IScriptVariable generalVariable;
		
		private string cachedString;
		private string oldNameValue;

		/// <summary>
		/// Gets or sets the value of the data port.
		/// </summary>
		/// <value>The value of the data port.</value>
		public virtual T Value {
			get
			{
				return val;
			}
			
			set
			{
				// Stores locally and writes through to a bound variable, preferring the typed one.
				val = value;
				if (variable != null)
				{
					variable.Value = val;
				}
				else if (generalVariable != null)
				{
					generalVariable.SetValue(val);
				}
			}
		}
		
		/// <summary>
		/// The variable bound to this output port.
		/// </summary>
		/// <value>The variable or null if there is not one bound.</value>
		public virtual ScriptVariable<T> Variable {
			get
			{
				return variable;
			}
			
			set
			{
				if (variable != value)
				{
					variable = value;
					// Both fields are set together so HasVariableBound and GetBoundVariable see
					// typed bindings too.
					generalVariable = value;
					cachedString = null;
					
					// parentNode must be set before binding a variable.
					parentNode.SetModifiedInternal();
				}
			}
		}
		
		/// <summary>
		/// The variable bound to this output port.
		/// </summary>
		/// <value>The general variable or null if there is not one bound.</value>
		public virtual IScriptVariable VariableGeneral {
			get
			{
				return generalVariable;
			}
			
			set
			{
				if (generalVariable != value)
				{
					if (value is ScriptVariable<T>)
					{
						Variable = value as ScriptVariable<T>;
					}
					else
					{
						variable = null;
						generalVariable = value;
						cachedString = null;
						
						parentNode.SetModifiedInternal();
					}
				}
			}
		}

		#region OutputPort Overrides
		
		public override bool HasVariableBound {
			get
			{
				return (generalVariable != null);
			}
		}
		
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the data output port.
		/// </summary>
		public OutputPort() : base(typeof(T))
		{
		}
		
		#endregion
		
		#region OutputPort Overrides

		public override object GetValue()
		{
			return val;
		}

		public override IScriptVariable GetBoundVariable()
		{
			return generalVariable;
		}
		
		public override void SetBoundVariable(IScriptVariable variable)
		{
			if (variable is ScriptVariable<T>)
			{
				Variable = variable as ScriptVariable<T>;
			}
			else if ((variable != null) && (variable.InputType.IsAssignableFrom(outputType)))
			{
				VariableGeneral = variable;
			}
			else if (variable == null)
			{
				// Null unbinds; an incompatible variable is ignored and the current binding stays.
				VariableGeneral = null;
			}
		}
		
		public override bool CanBind(IScriptVariable variable)
		{
			// check if it is an inherited variable (which is allowed)
			return (variable is ScriptVariable<T>) || (variable.InputType.IsAssignableFrom(outputType));
		}
		
		public override void SetDefaultValue()
		{
			Value = default(T);
		}
					
		public override void Reset(bool setModified)
		{
			val = default(T);
			variable = null;
			generalVariable = null;
			cachedString = null;
			
			if (setModified)
			{
				parentNode.SetModifiedInternal();
			}
			
			if (linkedInputList != null)
			{
				// Copied first because SetDefaultValue calls RemoveLink on this port and would
				// change the list mid-loop.
				InputPort[] objArray = linkedInputList.ToArray();
				object defaultValue;
				foreach(InputPort obj in objArray)
				{
					defaultValue = obj.GetDefaultValue();
					// Re-setting each input's own default unbinds it from this port while keeping
					// its value.
					obj.SetDefaultValue(defaultValue);
				}
			}
			// Inputs have already removed themselves; this clears anything left.
			ClearLinks();
		}
	
		/// <summary>
		/// Keeps the bound variable and links, unlike Reset.
		/// </summary>
		public override void ResetValue()
		{
			val = default(T);
			cachedString = null;
		}
		
		#endregion
		
		/// <summary>
		/// Creates a proxy data output port.
		/// </summary>
		/// <returns>The new proxy port.</returns>
		public override OutputPort CreateProxy(ScriptStage stage)
		{
			return new OutputProxyPort<T>(this){fieldName = this.fieldName,
												displayName = this.displayName,
												description = this.description};
		}
		
		/// <summary>
		/// Creates a tunnel data output port.
		/// </summary>
		/// <returns>The new tunnel port.</returns>
		public override OutputPort CreateTunnel(ScriptStage stage)
		{
			return new OutputTunnelPort<T>(this){fieldName = this.fieldName,
											   displayName = this.displayName,
											   description = this.description};
		}

		public override string ToString()
		{
			// detect name change to clear cache
			if (generalVariable != null)
			{
				if (!string.Equals(generalVariable.Name,oldNameValue))
				{
					oldNameValue = generalVariable.Name;
					cachedString = null;
				}
			}
			
			// most strings stay the same, so generate it on-the-fly
			if (cachedString == null)
			{
				cachedString = GenerateString();
			}
			
			return cachedString;
		}
		
		private string GenerateString()
		{
			// output port is using a variable
			// the inputs to the output port just displays the connected variable's name.
			if (generalVariable != null)
			{
				// const cannot be local so exclude that check
				if (generalVariable.IsGlobal)
				{
					return displayName + "->" + generalVariable.Name;
				}
				if (parentNode.Library == generalVariable.Library)
				{
					return displayName + "->" + generalVariable.Name;
				}
				return displayName + "->" + generalVariable.LibraryPath;
			}

			// the output port is just the name
			else
			{
				return displayName;
			}
		}
	}

	
	/// <summary>
	/// Dynamic output port that can change type at runtime.
	/// </summary>
	public class DynamicOutputPort : OutputPort<object>
	{
		/// <summary>
		/// Only reported through IsDynamicArray; ChangeType does not use it.
		/// </summary>
		bool isDynamicArray;

		/// <summary>
		/// Gets a value indicating whether this port stores an array of objects.
		/// </summary>
		/// <value><c>true</c> if this instance is dynamic array; otherwise, <c>false</c>.</value>
		public bool IsDynamicArray
		{
			get
			{
				return isDynamicArray;
			}
		}

		public override Type OutputType {
			get
			{
				return dynamicType;
			}
		}
		
		public override TypeCode OutputTypeCode {
			get
			{
				return dynamicTypeCode;
			}
		}
		
		
		Type dynamicType = typeof(object);
		TypeCode dynamicTypeCode = TypeCode.Object;
		
		/// <summary>
		/// Initializes a new instance of the Dynamic data output port.
		/// </summary>
		public DynamicOutputPort() : base()
		{
			isDynamicArray = false;
		}
		
		/// <summary>
		/// Initializes a new instance of the Dynamic data output port.
		/// </summary>
		/// <param name="isArray">If set to <c>true</c> is dynamic array.</param>
		public DynamicOutputPort(bool isArray) : base()
		{
			isDynamicArray = isArray;
		}
		
		/// <summary>
		/// Changes the type of the dynamic output port.
		/// </summary>
		/// <param name="newType">The new type.</param>
		public void ChangeType(Type newType)
		{
			if ((newType != null) && (newType != dynamicType))
			{
				dynamicType = newType;
				dynamicTypeCode = Type.GetTypeCode(newType);
				
				// VariableGeneral will be unbound if it cannot be bound to the new type
				if (VariableGeneral != null)
				{
					// CanBind here checks the variable type against the new dynamic type.
					if (!CanBind(VariableGeneral))
					{
						VariableGeneral = null;
					}
				}
				
				// reset the dynamic value
				val = null;
				if (linkedInputList != null)
				{
					// Copied because SetDefaultValue and SetBoundPort change the link list during
					// the loop.
					InputPort[] objArray = linkedInputList.ToArray();
					object defaultValue;
					foreach(InputPort obj in objArray)
					{
						if (!obj.CanBind(this))
						{
							// unregister in-port and set default value instead
							defaultValue = obj.GetDefaultValue();
							obj.SetDefaultValue(defaultValue);
						}
						else
						{
							// Compatible inputs are unbound and then rebound, so each rechecks the
							// new type against its own.
							obj.SetDefaultZeroNull();
							obj.SetBoundPort(this);
						}
					}
				}
			}
		}
	
		/// <summary>
		/// Sets the variable bound to the dynamic data port.
		/// </summary>
		/// <param name="variable">The input variable.</param>
		public override void SetBoundVariable(IScriptVariable variable)
		{
			// Unlike the typed port, the variable's type must fit into the dynamic type here.
			if ((variable != null) && (dynamicType.IsAssignableFrom(variable.InputType)))
			{
				VariableGeneral = variable;
			}
			else if (variable == null)
			{
				VariableGeneral = null;
			}
		}
		
		/// <summary>
		/// Check if a variable can be bound to this port.
		/// </summary>
		/// <param name="variable">Check if this variable can bind.</param>
		/// <returns>True if the variable can be bound to this port.</returns>
		public override bool CanBind(IScriptVariable variable)
		{
			// check if it is an inherited variable (which is allowed)
			return dynamicType.IsAssignableFrom(variable.InputType);
		}
		
		/// <summary>
		/// Sets the variable to the current dynamic port type's default,
		/// 0 (int) or 0.0f or null, or the Value type defined currently.
		/// </summary>
		public override void SetDefaultValue()
		{
			// Setting Value also writes the default into any bound variable.
			Value = TypeExtensions.GetDefaultValue(dynamicType);
		}
	}
}
