using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// Typed data input port.
	/// </summary>
	/// <typeparam name="T">Input type.</typeparam>
	public class InputPort<T> : InputPort
	{
		/// 30 Jan 15
		/// ToString uses a cachedString to avoid memory allocation every update.
		/// It might be better to avoid this on mobile platforms, as the memory-usage
		/// saving isn't that big, and the extra checks and moving parts might cause trouble.

		private ScriptVariable<T> variable;
		/// <summary>
		/// Holds the same object as variable when a ScriptVariable&lt;T&gt; is bound; holds any
		/// compatible variable otherwise, so HasVariableBound checks only this field.
		/// </summary>
		private IScriptVariable generalVariable;
		private OutputPort<T> port;
		/// <summary>
		/// Same pairing as generalVariable: mirrors port when typed, or holds a compatible untyped
		/// output port on its own.
		/// </summary>
		private OutputPort generalPort;
		private T defaultValue = default(T);
		
		/// <summary>
		/// Fixed at construction; ResetPort restores defaultValue to this, so every rebind drops
		/// any edited default.
		/// </summary>
		private readonly T originalValue;
		private string cachedString;
		private string oldNameValue;

		/// <summary>
		/// Port to a variable in a script.
		/// </summary>
		/// <value>The variable in a script.</value>
		public virtual ScriptVariable<T> Variable {
			get
			{
				return variable;
			}
			
			set
			{
				// Assigning the same variable again is a no-op, so the default value and links
				// stay as they are.
				if (variable != value)
				{
					// ResetPort must run before the new assignment, since it nulls variable,
					// generalVariable, port and generalPort.
					ResetPort();
					
					IsSceneRef = false;
					variable = value;
					generalVariable = value;
					if (parentNode != null)
					{
						parentNode.SetModifiedInternal();
					}
				}
			}
		}
		
		/// <summary>
		///Port to a general variable in a script.
		/// </summary>
		/// <value>The general variable in a script.</value>
		public virtual IScriptVariable VariableGeneral {
			get
			{
				return generalVariable;
			}
			
			set
			{
				if (generalVariable != value)
				{
					// A typed variable goes through Variable so that both fields are set and
					// GetValue takes the typed branch.
					if (value is ScriptVariable<T>)
					{
						Variable = value as ScriptVariable<T>;
					}
					else
					{
						ResetPort();
						IsSceneRef = false;
						generalVariable = value;
						if (parentNode != null)
						{
							parentNode.SetModifiedInternal();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Port to an output port in a script.
		/// </summary>
		/// <value>The output port in a script.</value>
		public virtual OutputPort<T> Port {
			get
			{
				return port;
			}
			
			set
			{
				if (port != value)
				{
					// ResetPort unregisters this input from the old output port's link list before
					// the new link is added.
					ResetPort();
					
					IsSceneRef = false;
					port = value;
					generalPort = value;
					if (port != null)
					{
						// Registers this input with the output port so the output can reset or
						// rebind it when it changes type or is reset.
						port.AddLink(this);
					}
					if (parentNode != null)
					{
						parentNode.SetModifiedInternal();
					}
				}
			}
		}
		
		/// <summary>
		/// Port to an general output port in a script.
		/// </summary>
		/// <value>The general output port in a script.</value>
		public virtual OutputPort PortGeneral {
			get
			{
				return generalPort;
			}
			
			set
			{
				if (generalPort != value)
				{
					// A typed port goes through Port so both port fields are set and the link is
					// added once, not twice.
					if (value is OutputPort<T>)
					{
						Port = value as OutputPort<T>;
					}
					else
					{
						ResetPort();
						
						IsSceneRef = false;
						generalPort = value;
						if (generalPort != null)
						{
							generalPort.AddLink(this);
						}
						if (parentNode != null)
						{
							parentNode.SetModifiedInternal();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the default value of the data port.
		/// </summary>
		/// <value>The default value.</value>
		public virtual T DefaultValue {
			get
			{
				return defaultValue;
			}
			
			set
			{
				// Runs unconditionally, so setting a default always unbinds any variable or port,
				// even when the value is unchanged.
				ResetPort();
				
				// Assigned after ResetPort, because ResetPort overwrites defaultValue with
				// originalValue.
				defaultValue = value;
				if (parentNode != null)
				{
					parentNode.SetModifiedInternal();
				}
			}
		}
		
		/// <summary>
		/// Gets the original value of the defaultValue.
		/// </summary>
		/// <value>The original value of the data port.</value>
		public virtual T OriginalValue {
			get
			{
				return originalValue;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this data port has a variable bound to it.
		/// </summary>
		/// <value><c>true</c> if this data port has a variable bound; otherwise, <c>false</c>.</value>
		public override bool HasVariableBound {
			get
			{
				return (generalVariable != null);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this data port has an output port connected to it.
		/// </summary>
		/// <value><c>true</c> if this data port has an output port connected; otherwise, <c>false</c>.</value>
		public override bool HasPortBound {
			get
			{
				return (generalPort != null);
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this data port uses a default value.
		/// </summary>
		/// <value><c>true</c> if this port uses a default value; otherwise, <c>false</c>.</value>
		public override bool HasDefaultValue {
			get
			{
				return (generalVariable == null) && (generalPort == null);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this data port can use a null value
		/// </summary>
		/// <value><c>true</c> if this port type can be null; otherwise, <c>false</c>.</value>
		public override bool CanBeNull {
			get
			{
				// && binds tighter than ||, so this reads String, or (Object and a class or
				// interface type).
				return (inputTypeCode == TypeCode.String) || (inputTypeCode == TypeCode.Object) && (inputType.IsClass || inputType.IsInterface);
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the data input port.
		/// </summary>
		public InputPort() : base(typeof(T))
		{
			originalValue = default(T);
		}
		
		public InputPort(T defaultValue) : base(typeof(T))
		{
			this.defaultValue = defaultValue;
			originalValue = defaultValue;
		}
		
		/// <summary>
		/// Implicitly returns the input port's value.
		/// </summary>
		/// <returns>The input port's value.</returns>
		/// <param name="inputPort">Input port.</param>
		public static implicit operator T(InputPort<T> inputPort)
		{
			return inputPort.GetValue();
		}

		/// <summary>
		/// Gets the value of this input port.
		/// </summary>
		/// <returns>The value.</returns>
		public T GetValue()
		{
			// Typed bindings are checked first to avoid boxing; untyped ones go through object and
			// fall back to default(T) when the stored value is not a T.
			if (variable != null)
			{
				return variable.Value;
			}
			else if (port != null)
			{
				return port.Value;
			}
			else if (generalVariable != null)
			{
				object value = generalVariable.GetValue();
				if (value is T)
				{
					return (T)value;
				}
				else
				{
					return default(T);
				}
			}
			else if (generalPort != null)
			{
				object value = generalPort.GetValue();
				if (value is T)
				{
					return (T)value;
				}
				else
				{
					return default(T);
				}
			}
			else
			{
				// Reached only when nothing is bound, matching HasDefaultValue.
				return defaultValue;
			}
		}
		
		/// <summary>
		/// Gets the value of this input port formatted as a string.
		/// </summary>
		/// <returns>The value as a string.</returns>
		public override string GetValueString()
		{
			return ScriptUtility.GetValueString(inputType, GetValue());
		}

		/// <summary>
		/// Get an IScriptVariable bound to the data port.
		/// </summary>
		/// <returns>The bound variable.</returns>
		public override IScriptVariable GetBoundVariable()
		{
			// returns generalVariable so that the user does not have to check
			// which one is being used.  Null is returned if no bound variable,
			// so calling code should have been checking this anyway.
			return generalVariable;
		}

		/// <summary>
		/// Get an OutputPort bound to the data port.
		/// </summary>
		/// <returns>The bound port.</returns>
		public override OutputPort GetBoundPort()
		{
			// returns generalPort so that the user does not have to check
			// which one is being used.  Null is returned if no bound port,
			// so calling code should have been checking this anyway.
			return generalPort;
		}
			
		/// <summary>
		/// Gets the default value of this port as an object.
		/// </summary>
		/// <returns>The default value.</returns>
		public override object GetDefaultValue()
		{
			return defaultValue;
		}
				
		/// <summary>
		/// Gets the original default value of this port as an object.
		/// </summary>
		/// <returns>The original value.</returns>
		public override object GetOriginalValue()
		{
			return originalValue;
		}
				
		/// <summary>
		/// Sets the variable bound to the data port.
		/// </summary>
		/// <param name="variable">The input variable.</param>
		public override void SetBoundVariable(IScriptVariable variable)
		{
			// check if it is an inherited variable (which is allowed)
			if (variable is ScriptVariable<T>)
			{
				Variable = variable as ScriptVariable<T>;
			}
			else if (variable != null)
			{
				// the variable check has to be the other way around
				// since variable will be the superclass of this port's
				// type
				if (inputType.IsAssignableFrom(variable.InputType))
				{
					VariableGeneral = variable;
				}
			}
		}

		/// <summary>
		/// Sets the port to the data port.
		/// </summary>
		/// <param name="port">The input port.</param>
		public override void SetBoundPort(OutputPort port)
		{
			if (port is OutputPort<T>)
			{
				Port = port as OutputPort<T>;
			}
			else if (port != null)
			{
				// the variable check has to be the other way around
				// since variable will be the superclass of this port's
				// type
				if (inputType.IsAssignableFrom(port.OutputType))
				{
					PortGeneral = port;
				}
			}
		}
					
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
			if (defaultValue is T)
			{
				// A value that is not a T, including null, falls back to default(T) rather than
				// throwing.
				DefaultValue = (T)defaultValue;
			}
			else
			{
				DefaultValue = default(T);
			}
		}

		/// <summary>
		/// Resets to the original data type and default value of the port
		/// unbinds and variable or port to the port.
		/// (defined at scriptwriting time).
		/// </summary>
		public override void ResetToOriginal()
		{
			// Goes through DefaultValue, so any binding is dropped as well.
			DefaultValue = originalValue;
		}
		
		/// <summary>
		/// Sets the default value of the input port to 0 (int), 0.0f (float), or null.
		/// This depends on the current type of the input port.
		/// Unbinds and variable or port bound to this port.
		/// </summary>
		public override void SetDefaultZeroNull()
		{
			DefaultValue = default(T);
		}

		/// <summary>
		/// Check if a variable can be bound to this port.
		/// </summary>
		/// <param name="variable">Check if this variable can bind.</param>
		/// <returns>True if the variable can be bound to this port.</returns>
		public override bool CanBind(IScriptVariable variable)
		{
			// check if it is an inherited variable (which is allowed)
			return ((variable is ScriptVariable<T>) || (inputType.IsAssignableFrom(variable.InputType)));
		}

		/// <summary>
		/// Check if an output port can be bound to this port.
		/// </summary>
		/// <param name="port">Check if this port can bind.</param>
		/// <returns>True if the output port can be bound to this port.</returns>
		public override bool CanBind(OutputPort port)
		{
			// check if it is an inherited port (which is allowed)
			return ((port is OutputPort<T>) || (inputType.IsAssignableFrom(port.OutputType)));
		}

		/// <summary>
		/// Helper function checks if the port or any variable is bound or a default value
		/// is used.
		/// </summary>
		/// <returns>True only if the data port is bound.</returns>
		public override bool IsSet()
		{
			// A value-type default is never null, so for value types this is always true.
			return (generalVariable != null) || (generalPort != null) || !object.ReferenceEquals(defaultValue, null);
		}

		/// <summary>
		/// Checks if the port is bound or either has the default value,
		/// or if it doesn't have any default values then the port is not null;
		/// </summary>
		/// <returns><c>true</c>, if set or non zero was ised, <c>false</c> otherwise.</returns>
		public override bool IsSetOrNonZero()
		{
			// A port left on its unchanged original default counts as not set; a binding always
			// counts as set.
			return IsSet() && (!HasDefaultValue || !object.Equals(defaultValue, originalValue));
		}
		
		/// <summary>
		/// Creates a proxy data input port, set to a specified stage.
		/// </summary>
		/// <returns>The proxy port.</returns>
		/// <param name="stage">The stage the port is a proxy of.</param>
		public override InputPort CreateProxy(ScriptStage stage, ScriptNode parentNode)
		{
			// Initializers run after the constructor, so the proxy gets this port's names and
			// attributes but the given parentNode.
			return new InputProxyPort<T>(this){  fieldName = this.fieldName,
												 displayName = this.displayName,
												 description = this.description,
												 parentNode = parentNode,
												 attributes = this.attributes};
		}
		
		/// <summary>
		/// Creates a tunnel input port, set to a specified ScriptNode.
		/// </summary>
		/// <returns>The tunnel port.</returns>
		/// <param name="ScriptNode">The script node this tunnel port will be in.</param>
		public override InputPort CreateTunnel(ScriptStage stage, ScriptNode parentNode)
		{
			return new InputTunnelPort<T>(this){  fieldName = this.fieldName,
												  displayName = this.displayName,
												  description = this.description,
												  parentNode = parentNode,
												  attributes = this.attributes};
		}
		
		/// <summary>
		/// Creates a tunnel input port with a default value, set to a specified ScriptNode.
		/// </summary>
		/// <returns>The tunnel port.</returns>
		/// <param name="ScriptNode">The script node this tunnel port will be in.</param>
		public override InputPort CreateTunnel(ScriptStage stage, ScriptNode parentNode, object defaultValue)
		{
			// A default value that is not a T, including null, gives the tunnel default(T).
			T val;
			val = default(T);
			if (defaultValue is T)
			{
				val = (T)defaultValue;
			}
			return new InputTunnelPort<T>(this, val){  fieldName = this.fieldName,
													   displayName = this.displayName,
													   description = this.description,
													   parentNode = parentNode,
													   attributes = this.attributes};
		}

		/// <summary>
		/// Clears every binding and the label cache and restores the original default; callers then
		/// apply the new binding.
		/// </summary>
		private void ResetPort()
		{
			cachedString = null;
			variable = null;
			generalVariable = null;
			
			if (port != null)
			{
				// Removing the link matters: a stale entry would let that output later reset or
				// rebind this port.
				port.RemoveLink(this);
				port = null;
			}
			if (generalPort != null)
			{
				generalPort.RemoveLink(this);
				generalPort = null;
			}
			// Callers that set a new default must assign it after this line.
			defaultValue = originalValue;
		}
		
		public override string ToString()
		{
			// detect name change to clear cache
			if (defaultValue != null)
			{
				// For Unity objects the name is compared, so renaming the referenced asset
				// refreshes the label without a type-specific check.
				if (defaultValue is UnityEngine.Object)
				{
					UnityEngine.Object o = defaultValue as UnityEngine.Object;
					// Unity's overloaded != reports a destroyed object as null, so the label is
					// rebuilt for the cleared reference.
					if (o!=null)
					{
						// name is used otherwise we will need a type-specific branch
						if (!string.Equals(o.name,oldNameValue))
						{
							oldNameValue = o.name;
							cachedString = null;
						}
					}
					else
					{
						oldNameValue = null;
						cachedString = null;
					}
				}
				else if (defaultValue is ScriptFunction)
				{
					ScriptFunction f = defaultValue as ScriptFunction;
					if (!string.Equals(f.Name,oldNameValue))
					{
						oldNameValue = f.Name;
						cachedString = null;
					}
				}
				else if (defaultValue is IScriptVariable)
				{
					IScriptVariable v = defaultValue as IScriptVariable;
					if (!string.Equals(v.Name,oldNameValue))
					{
						oldNameValue = v.Name;
						cachedString = null;
					}
				}
				else if (defaultValue is ScriptActor)
				{
					ScriptActor a = defaultValue as ScriptActor;
					if (!string.Equals(a.Name,oldNameValue))
					{
						oldNameValue = a.Name;
						cachedString = null;
					}
				}
			}
			else if (generalVariable!=null)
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
			// input port is using its default value
			if (HasDefaultValue)
			{
				if (inputType.IsEnum)
				{
					// Enum text comes from the parent node, so parentNode must be set for enum
					// ports.
					return string.Format("{0}[{1}]", displayName, parentNode.InternalGetEnumString(defaultValue as Enum));
				}
				
				if (defaultValue is string)
				{
					string strDefault = defaultValue as string;
					// Strings of 16 or more characters are cut to 13 plus "..."; a 20-character
					// string shows its first 13 characters.
					if (strDefault.Length < 16)
					{
						return string.Format("{0}[{1}]", displayName, strDefault);
					}
					else
					{
						return string.Format("{0}[{1}...]", displayName, strDefault.Substring(0,13));
					}
				}
				
				// Control characters are shown escaped so the label stays on one line; '\0' shows
				// as empty brackets.
				if (defaultValue is Char)
				{
					char defaultChar = Convert.ToChar(defaultValue);
					if (defaultChar == '\n')
					{
						return displayName + "[\\n]";
					}
					if (defaultChar == '\r')
					{
						return displayName + "[\\r]";
					}
					if (defaultChar == '\t')
					{
						return displayName + "[\\t]";
					}
					if (defaultChar == '\0')
					{
						return displayName + "[]";
					}
					return displayName + '[' + defaultValue.ToString() + ']';
				}
				
				if (defaultValue is AnimationCurve)
				{
					return displayName + "[~]";
				}

				if (defaultValue is UnityEngine.Object)
				{
					if (defaultValue as UnityEngine.Object != null)
					{
						return string.Format("{0}[{1}]", displayName, (defaultValue as UnityEngine.Object).name);
					}
					else
					{
						return displayName + "[]";
					}
				}
				
				if (defaultValue is int)
				{
					// With the layer attribute the int is shown as a layer name instead of a
					// number.
					if (this.HasAttribute<GameObjLayerAttribute>())
					{
						return displayName + '[' + LayerMask.LayerToName(Convert.ToInt32(defaultValue)) + ']';
					}
					
					return displayName + '[' + defaultValue.ToString() + ']';
				}
				
				if (defaultValue is LayerMask)
				{
					int v = (LayerMask)Convert.ChangeType(defaultValue, typeof(LayerMask));
					// Lists the name of every set bit; mask 5 (bits 0 and 2) shows the names of
					// layers 0 and 2 separated by a comma.
					if (v == 0)
					{
						return displayName + "[None]";
					}
					
					StringBuilder s = new StringBuilder();
					for (int i = 0; i < 32; i++)
					{
						if ((v & (1 << i)) != 0)
						{
							if (s.Length > 0)
							{
								s.Append(",");
							}
							
							s.Append( LayerMask.LayerToName(i) );
						}
					}
					
					return displayName + '[' + s + ']';
				}
				
				if (defaultValue is Color)
				{
					Color color = (Color)Convert.ChangeType(defaultValue, typeof(Color));
					
					if (color == Color.black)
					{
						return displayName + "[Black]";
					}
					else if (color == Color.blue)
					{
						return displayName + "[Blue]";
					}
					else if (color == Color.green)
					{
						return displayName + "[Green]";
					}
					else if (color == Color.red)
					{
						return displayName + "[Red]";
					}
					else if (color == Color.white)
					{
						return displayName + "[White]";
					}
					else
					{
						// Order is alpha first, then RGB; opaque half-grey (0.5,0.5,0.5,1) prints
						// as #FF808080.
						return displayName + string.Format("[#{0:X2}{1:X2}{2:X2}{3:X2}]", Mathf.RoundToInt(color.a * 255f), Mathf.RoundToInt(color.r * 255f), Mathf.RoundToInt(color.g * 255f), Mathf.RoundToInt(color.b * 255f));
					}
				}

				if (defaultValue is Matrix4x4)
				{
					return displayName + "[Matrix4x4]";
				}

				if (defaultValue is IScriptVariable)
				{
					IScriptVariable v = defaultValue as IScriptVariable;
					if (v.IsGlobal) // expected to be first most often
					{
						return displayName + '[' + v.Name + ']';
					}
					
					// the const var is in the same library as this one
					else if (parentNode.Library == v.Library)
					{
						return displayName + '[' + v.Name + ']';
					}
					else
					{
						return displayName + "[*" + v.Name + "]";
					}
				}
				
				if (defaultValue is Type)
				{
					Type type = defaultValue as Type;
					
					TypeCode typeCode = Type.GetTypeCode(type);
					if (type.IsEnum)
					{
						return displayName + '[' + type.Name + ']';
					}
					
					// Primitive types and string get the short name; other non-array types use
					// Type.Name.
					if (typeCode != TypeCode.Object)
					{
						return displayName + '[' + ScriptUtility.GetVarTypeShortName(type) + ']';
					}
					if (type.IsArray)
					{
						Type elementType = type.GetElementType();
						TypeCode elementCode = Type.GetTypeCode(elementType);
						// Arrays of primitives also use the short name; arrays of other types fall
						// through to Type.Name.
						if (elementCode != TypeCode.Object)
						{
							return displayName + '[' + ScriptUtility.GetVarTypeShortName(type) + ']';
						}
					}
					return displayName + '[' + type.Name + ']';
				}
				
				if (defaultValue == null)
				{
					// A null default on a scene reference shows <not_set>, telling it apart from
					// an intentionally empty value.
					if (IsSceneRef)
					{
						return displayName + "[<not_set>]";
					}
					else
					{
						return displayName + "[]";
					}
				}

				return displayName + '[' + defaultValue.ToString() + ']';
			}

			// input port is using a general variable
			// the input port patch just displays the connected variable's name.
			else if (generalVariable != null)
			{
				// const cannot be local so exclude that check
				if (generalVariable.IsGlobal)
				{
					return displayName + '=' + generalVariable.Name;
				}
				if (parentNode.Library == generalVariable.Library)
				{
					return displayName + '=' + generalVariable.Name;
				}
				// Variables outside this node's library show their full library path so they can
				// be told apart.
				return displayName + '=' + generalVariable.LibraryPath;
			}

			// the input port is just the name
			else
			{
				return displayName;
			}
		}
	}
	
	/// <summary>
	/// Typed data input array port.
	/// </summary>
	/// <typeparam name="T">Input type.</typeparam>
	public class ArrayInputPort<T> : InputPort<T[]>
	{
		public override bool IsArray {
			get
			{
				return true;
			}
		}
		
		public int ItemCount {
			get
			{
				// A null array counts as zero items.
				if (DefaultValue == null)
				{
					return 0;
				}
				else
				{
					return DefaultValue.Length;
				}
			}
		}
		
		public void AddItem(T item)
		{
			// Each change builds a new array and goes through DefaultValue, which unbinds any
			// variable or port.
			T[] oldArray = this.DefaultValue;
			
			if (oldArray != null)
			{
				T[] newArray = new T[oldArray.Length + 1];
				
				for (int i = 0; i < oldArray.Length; i++)
				{
					newArray[i] = oldArray[i];
				}
				newArray[oldArray.Length] = item;
				
				DefaultValue = newArray;
			}
			else
			{
				DefaultValue = new T[] {item};
			}
		}
		
		public void RemoveItem(T item)
		{
			T[] oldArray = this.DefaultValue;
			
			if (oldArray != null)
			{
				List<T> newList = new List<T>(oldArray);
				// Removes only the first match; with no match nothing changes and bindings stay.
				if (newList.Remove(item))
				{
					if (newList.Count > 0)
					{
						this.DefaultValue = newList.ToArray();
					}
					else
					{
						// An emptied list is stored as null, not as an empty array.
						this.DefaultValue = null;
					}
				}
			}
		}
		
		public void RemoveItemAt(int index)
		{
			T[] oldArray = this.DefaultValue;
			
			// An out-of-range or negative index is ignored.
			if ((oldArray != null) && (index >= 0) && (index < oldArray.Length))
			{
				List<T> newList = new List<T>(oldArray);
				newList.RemoveAt(index);
				
				if (newList.Count > 0)
				{
					DefaultValue = newList.ToArray();
				}
				else
				{
					DefaultValue = null;
				}
			}
		}
		
		public T GetItem(int index)
		{
			T[] oldArray = this.DefaultValue;
			
			if ((oldArray != null) && (index >= 0) && (index < oldArray.Length))
			{
				return oldArray[index];
			}
			else
			{
				// Out-of-range reads return default(T) rather than throwing.
				return default(T);
			}
		}
		
		public override string ToString()
		{
			if (HasDefaultValue)
			{
				T[] defaultValue = this.DefaultValue;
				if ((defaultValue != null) && (defaultValue.Length > 0))
				{
					// Array contents are not listed; any non-empty default shows "[...]".
					return displayName + "[...]";
				}
				else
				{
					return displayName + "[]";
				}
			}
			else
			{
				return base.ToString();
			}
		}
	}

	/// <summary>
	/// Dynamic input port that can change type at runtime.
	/// </summary>
	public class DynamicInputPort : InputPort<object>
	{
		/// <summary>
		/// Starts as object, so any variable or port can bind until ChangeType narrows it.
		/// </summary>
		private System.Type dynamicType = typeof(object);
		private TypeCode dynamicTypeCode = System.TypeCode.Object;
		private bool isDynamicArray;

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
		
		public override Type InputType {
			get
			{
				return dynamicType;
			}
		}
		
		public override TypeCode InputTypeCode {
			get
			{
				return dynamicTypeCode;
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the dynamic data input port.
		/// </summary>
		public DynamicInputPort() : base()
		{
			isDynamicArray = false;
		}
		
		/// <summary>
		/// Initializes a new instance of the dynamic data input port.
		/// </summary>
		/// <param name="isArray">If set to <c>true</c> is dynamic array.</param>
		public DynamicInputPort(bool isArray) : base()
		{
			isDynamicArray = isArray;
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
		/// Check if an output port can be bound to this port.
		/// </summary>
		/// <param name="port">Check if this port can bind.</param>
		/// <returns>True if the output port can be bound to this port.</returns>
		public override bool CanBind(OutputPort port)
		{
			// check if it is an inherited port (which is allowed)
			return dynamicType.IsAssignableFrom(port.OutputType);
		}
		
		/// <summary>
		/// Changes the type of the dynamic input port.
		/// </summary>
		/// <param name="newType">The new type.</param>
		public void ChangeType(Type newType)
		{
			// Null or an unchanged type is ignored, so bindings are only checked on a real change.
			if ((newType != null) && (newType != dynamicType))
			{
				dynamicType = newType;
				dynamicTypeCode = Type.GetTypeCode(newType);
				
				// VariableGeneral will be unbound if it cannot be bound to the new type
				if (VariableGeneral != null)
				{
					if (!CanBind(VariableGeneral))
					{
						// remove port and replace with default value
						SetDefaultZeroNull();
					}
				}
				// PortGeneral will be unbound if it cannot be bound to the new type
				else if (PortGeneral != null)
				{
					if (!CanBind(PortGeneral))
					{
						// remove port and replace with default value
						SetDefaultZeroNull();
					}
				}
				else
				{
					// check the defaultValue can be assigned to the new type,
					// and if is a scene reference, remove the scene reference
					object value = this.DefaultValue;
					// A default of the wrong type is dropped; a scene reference is released first
					// so it does not point at the old value.
					if ((value != null) && !dynamicType.IsAssignableFrom(value.GetType()))
					{
						if (IsSceneRef)
						{
							RemoveSceneReference();
						}
						SetDefaultZeroNull();
					}
					else if ((value == null) && dynamicType.IsValueType)
					{
						SetDefaultZeroNull();
					}
				}
			}
		}

		/// <summary>
		/// Sets the variable bound to the dynamic data port.
		/// This checks if the variable can be set on this dynamic port's type.
		/// </summary>
		/// <param name="variable">The input variable.</param>
		public override void SetBoundVariable(IScriptVariable variable)
		{
			if ((variable != null) && dynamicType.IsAssignableFrom(variable.InputType))
			{
				VariableGeneral = variable;
			}
		}
	
		/// <summary>
		/// Sets the port to the dynamic data port.
		/// </summary>
		/// <param name="port">The input port.</param>
		public override void SetBoundPort(OutputPort port)
		{
			if ((port != null) && dynamicType.IsAssignableFrom(port.OutputType))
			{
				PortGeneral = port;
			}
		}
		
		/// <summary>
		/// Sets the default value of the dynamic input port and unbinds and variable
		/// or port currently bound to it.
		/// If the input port's type is not set, or the default value object type is not
		/// assignable to the port's type, the default value will have port's type
		/// and the type will be updated to match (Zero, Null).
		/// </summary>
		/// <param name="defaultValue">The default value.  will unbind and variable or port that is bound to the port.</param>
		public override void SetDefaultValue(object defaultValue)
		{
			// check if the defaultValue can be stored in the object
			if (defaultValue != null)
			{
				Type valueType = defaultValue.GetType();
				if (dynamicType.IsAssignableFrom(valueType))
				{
					DefaultValue = defaultValue;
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
	
		/// <summary>
		/// Sets the default value of the dynamic input port to the default for the current type.
		/// This means 0 (int), 0.0f (float), or null.
		/// Value types will set the default value of the type, e.g. if the type is Vector3,
		/// this will set the value of the port to Vector3(0,0,0).
		/// Unbinds and variable or port bound to this port.
		/// </summary>
		public override void SetDefaultZeroNull()
		{
			// Uses the current dynamic type, so the default is null for reference types and
			// zero-filled for value types.
			DefaultValue = TypeExtensions.GetDefaultValue(dynamicType);
		}
	}
}
