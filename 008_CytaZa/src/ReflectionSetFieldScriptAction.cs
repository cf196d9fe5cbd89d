/*
 * Writes a value into a public static or instance field of a chosen type through reflection.
 * OnModified retypes the obj and output ports to the reflected type and, once GetFieldInfo has
 * resolved the field, the value port to the field's type. OnInit also resolves the field if
 * needed. OnExecuted writes the value and passes the target object to the output port, so a boxed
 * struct carrying the new field value can flow on.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace CytaZa
{
	[ScriptNode("Actions/Reflection/Set/Reflection Set Field", "Sets the value of a field through .NET reflection. For advanced users.")]
	public sealed class ReflectionSetFieldScriptAction : ScriptAction
	{
		private const BindingFlags FieldBindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

		[ScriptPort("reflectionType", "The type to reflect.")]
		private InputPort<Type> reflectionType = new InputPort<Type>();

		[ScriptPort("obj", "The object to set the field for. Not needed for static fields."), AllowNull]
		private DynamicInputPort obj = new DynamicInputPort();

		[ScriptPort("field", "The field to get the value from."), ReflectionPort(ReflectionPortTypes.Field, FieldBindingFlags, false, true)]
		private InputPort<string> fieldName = new InputPort<string>();
		
		[ScriptPort("value", "The value to set to the field."), AllowNull]
		private DynamicInputPort input = new DynamicInputPort();

		/// <summary>
		/// Receives the instance after the write; for a value type it is the boxed copy that was
		/// changed, while static writes output null.
		/// </summary>
		[ScriptPort("output", "The output object, only useful when modifying value types.")]
		private DynamicOutputPort result = new DynamicOutputPort();

		private FieldInfo fieldInfo;

		internal FieldInfo FieldInfo
		{
			get
			{
				// Resolves lazily so callers can read the field before OnModified or OnInit has
				// run.
				if (fieldInfo == null)
				{
					GetFieldInfo();
				}
				return fieldInfo;
			}
		}
		
		public ReflectionSetFieldScriptAction()
		{
			reflectionType.AllowBindings = false;
			fieldName.AllowBindings = false;
		}

		protected override void OnModified()
		{
			Type type = reflectionType.GetValue();
			if (type != null)
			{
				// obj and output share the reflected type; with no type both fall back to object.
				obj.ChangeType(type);
				result.ChangeType(type);
			}
			else
			{
				obj.ChangeType(typeof(object));
				result.ChangeType(typeof(object));
			}
			
			// The field is resolved after the type is read, so the value port matches the field
			// type, or object when no field is found.
			GetFieldInfo();
			if (fieldInfo != null)
			{
				input.ChangeType(fieldInfo.FieldType);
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
				if (fieldInfo == null)
				{
					GetFieldInfo();
				}
			}
		}

		protected override void OnExecuted()
		{
			if (fieldInfo != null)
			{
				object value = input.GetValue();

				// Static fields take a null target and produce no output object.
				if (fieldInfo.IsStatic)
				{
					fieldInfo.SetValue(null, value);
					result.Value = null;
				}
				else
				{
					object o = obj.GetValue();
					if (o != null)
					{
						fieldInfo.SetValue(o, value);
						result.Value = o;
					}
					else
					{
						// Without an instance nothing is written, the output is null and the node
						// still finishes.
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
			
			// Instance fields require obj to be set; static ones do not.
			if (fieldInfo != null && !fieldInfo.IsStatic && !obj.IsSet())
			{
				errorParam = "obj";
				errorText = "The object instance must be set for instance (non-static) fields.";
				return true;
			}
			
			return false;
		}
		
		private void GetFieldInfo()
		{
			try
			{
				Type type = reflectionType.GetValue();
				string fieldSig = fieldName.GetValue();
			
				if (type != null && !string.IsNullOrEmpty(fieldSig))
				{
					// Name-only lookup; with FieldBindingFlags it finds public fields, including
					// public static fields declared on base types.
					fieldInfo = type.GetField(fieldSig, FieldBindingFlags);
					if (fieldInfo == null)
					{
						LogError(string.Format("Unable to find field with name [{0}] in type [{1}].", fieldSig, type.FullName));
					}
				}
				else
				{
					fieldInfo = null;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
