/*
 * Assigns a public property of a chosen type through reflection by invoking its setter.
 * GetPropertyInfo finds the property by name and keeps its public set accessor. OnModified and
 * OnInit call it, and OnModified also retypes obj and output to the reflected type and value to
 * the property's type. OnExecuted invokes the setter with a one-element argument array on null or
 * on the obj input, then outputs the target so a changed boxed struct can be passed on. Execution
 * and error checks depend on the setter, so a property without one does nothing.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace CytaZa
{
	[ScriptNode("Actions/Reflection/Set/Reflection Set Property", "Sets the value of a property through .NET reflection. For advanced users.")]
	public sealed class ReflectionSetPropertyScriptAction : ScriptAction
	{
		private const BindingFlags PropertyBindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

		[ScriptPort("reflectionType", "The type to reflect.")]
		private InputPort<Type> reflectionType = new InputPort<Type>();

		[ScriptPort("obj", "The object to set the property for. Not needed for static properties."), AllowNull]
		private DynamicInputPort obj = new DynamicInputPort();

		[ScriptPort("property", "The property to set the value for."), ReflectionPort(ReflectionPortTypes.Property, PropertyBindingFlags, false, true)]
		private InputPort<string> propertyName = new InputPort<string>();
		
		[ScriptPort("value", "The value to set to the property."), AllowNull]
		private DynamicInputPort input = new DynamicInputPort();

		[ScriptPort("output", "The output object, only useful when modifying value types.")]
		private DynamicOutputPort result = new DynamicOutputPort();

		private PropertyInfo propertyInfo;
		/// <summary>
		/// Setter of propertyInfo; execution and the static check use this rather than the property
		/// itself.
		/// </summary>
		private MethodInfo methodInfo;
		/// <summary>
		/// Single-slot argument array reused for every setter call.
		/// </summary>
		private object[] paramArray = new object[1];

		internal PropertyInfo PropertyInfo
		{
			get
			{
				if (propertyInfo == null)
				{
					GetPropertyInfo();
				}
				return propertyInfo;
			}
		}

		internal MethodInfo MethodInfo
		{
			get
			{
				// Resolves both the property and its setter when the setter is not cached yet.
				if (methodInfo == null)
				{
					GetPropertyInfo();
				}
				return methodInfo;
			}
		}

		public ReflectionSetPropertyScriptAction()
		{
			reflectionType.AllowBindings = false;
			propertyName.AllowBindings = false;
		}

		protected override void OnModified()
		{
			Type type = reflectionType.GetValue();
			if (type != null)
			{
				obj.ChangeType(type);
				result.ChangeType(type);
			}
			else
			{
				obj.ChangeType(typeof(object));
				result.ChangeType(typeof(object));
			}

			GetPropertyInfo();
			if (propertyInfo != null)
			{
				// The value port takes the property type whenever the property is found, even if
				// it has no setter.
				input.ChangeType(propertyInfo.PropertyType);
			}
			else
			{
				input.ChangeType(typeof(object));
			}
		}

		protected override void OnInit(bool stage)
		{
			// This is needed so we can get meta data on the method!
			base.OnInit(stage);
			if (stage)
			{
				if (propertyInfo == null)
				{
					GetPropertyInfo();
				}
			}
		}

		protected override void OnExecuted()
		{
			// A read-only or unresolved property only clears the output.
			if (methodInfo != null)
			{
				object value = input.GetValue();

				// Static setters are invoked with a null target and output null.
				if (methodInfo.IsStatic)
				{
					paramArray[0] = value;
					methodInfo.Invoke(null, paramArray);
					result.Value = null;
				}
				else
				{
					var o = obj.GetValue();
					if (o != null)
					{
						paramArray[0] = value;
						methodInfo.Invoke(o, paramArray);
						result.Value = o;
					}
					else
					{
						result.Value = null;
						LogError("Object instance is not set!");
					}
				}
			}
			else
			{
				result.Value = null;
			}

			SetAsDone();
		}
		
		protected override bool EvaluateErrors(out string errorParam, out string errorText)
		{
			if (base.EvaluateErrors(out errorParam, out errorText))
			{
				return true;
			}
			
			// Staticness is read from the setter; instance setters need obj to be set.
			if (methodInfo != null && !methodInfo.IsStatic && !obj.IsSet())
			{
				errorParam = "obj";
				errorText = "The object instance must be set for instance (non-static) properties.";
				return true;
			}
			
			return false;
		}
		
		private void GetPropertyInfo()
		{
			try
			{
				Type type = reflectionType.GetValue();
				string propName = propertyName.GetValue();
			
				if (type != null && !string.IsNullOrEmpty(propName))
				{
					propertyInfo = type.GetProperty(propName, PropertyBindingFlags);
					if (propertyInfo != null)
					{
						// GetSetMethod() returns only a public set accessor, so a property with a
						// non-public setter is reported as not writable.
						methodInfo = propertyInfo.GetSetMethod();
						if (methodInfo == null)
						{
							LogError(string.Format("Property with name [{0}] was not writable in type [{1}].", propName, type.FullName));
						}
					}
					else
					{
						methodInfo = null;
						LogError(string.Format("Unable to find property with name [{0}] in type [{1}].", propName, type.FullName));
					}
				}
				else
				{
					// Only the setter is cleared here.
					methodInfo = null;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
