/*
 * Reads a public field, static or instance, from a chosen type through .NET reflection. OnModified
 * resolves the FieldInfo from the type and field-name inputs and retypes the object input to the
 * reflected type and the output to the field's type. Stage initialisation resolves the field if it
 * is still missing, and execution reads from the cached FieldInfo.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace CytaZa
{
  [ScriptNode("Actions/Reflection/Get/Reflection Get Field", "Returns the value of a field through .NET reflection. For advanced users.")]
  public sealed class ReflectionGetFieldScriptAction : ScriptAction
  {
    /// <summary>
    /// FlattenHierarchy adds public static fields declared on base types; non-public fields are
    /// never found.
    /// </summary>
    const BindingFlags FieldBindingFlags = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;

    /// <summary>
    /// Resolves on first access if nothing is cached yet.
    /// </summary>
    internal FieldInfo FieldInfo
    {
      get
      {
        if (this.fieldInfo == null)
        {
          this.GetFieldInfo();
        }

        return this.fieldInfo;
      }
    }

    [ScriptPort("reflectionType", "The type to reflect.")]
    InputPort<Type> reflectionType = new InputPort<Type>();

    [ScriptPort("obj", "The object to get the field from. Not needed for static fields.")]
    [AllowNull]
    DynamicInputPort obj = new DynamicInputPort();

    [ReflectionPort(ReflectionPortTypes.Field, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy, true, false)]
    [ScriptPort("field", "The field to get the value from.")]
    InputPort<string> fieldName = new InputPort<string>();

    [ScriptPort("value", "The resulting field value.")]
    DynamicOutputPort result = new DynamicOutputPort();

    FieldInfo fieldInfo;

    public ReflectionGetFieldScriptAction()
    {
      this.reflectionType.AllowBindings = false;
      this.fieldName.AllowBindings = false;
    }

    /// <summary>
    /// With no type set, the object input falls back to object; with no resolved field, the output
    /// falls back to object.
    /// </summary>
    protected override void OnModified()
    {
      var type = this.reflectionType.GetValue();
      if (type != null)
      {
        this.obj.ChangeType(type);
      }
      else
      {
        this.obj.ChangeType(typeof(object));
      }

      this.GetFieldInfo();

      if (this.fieldInfo != null)
      {
        this.result.ChangeType(this.fieldInfo.FieldType);
      }
      else
      {
        this.result.ChangeType(typeof(object));
      }
    }

    protected override void OnInit(bool stage)
    {
      base.OnInit(stage);
      if (stage)
      {
        if (this.fieldInfo == null)
        {
          this.GetFieldInfo();
        }
      }
    }

    /// <summary>
    /// Static fields are read with a null target. For instance fields a null object logs an error
    /// and leaves the output unchanged. With no resolved field nothing is read, yet the node is
    /// always marked done.
    /// </summary>
    protected override void OnExecuted()
    {
      if (this.fieldInfo != null)
      {
        if (this.fieldInfo.IsStatic)
        {
          this.result.Value = this.fieldInfo.GetValue(null);
        }
        else
        {
          var inst = this.obj.GetValue();
          if (inst != null)
          {
            this.result.Value = this.fieldInfo.GetValue(inst);
          }
          else
          {
            this.LogError("Object instance is not set!");
          }
        }
      }

      this.SetAsDone();
    }

    protected override bool EvaluateErrors(out string errorParam, out string errorText)
    {
      if (base.EvaluateErrors(out errorParam, out errorText))
      {
        return true;
      }

      // Checks only the cached FieldInfo; a node whose field is not resolved yet passes this
      // check.
      if (this.fieldInfo != null)
      {
        if (!this.fieldInfo.IsStatic && !this.obj.IsSet())
        {
          errorParam = "obj";
          errorText = "The object instance must be set for instance (non-static) fields.";
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// A missing type or name clears the cache without logging, while an unknown name logs an error
    /// and leaves it null. If reflection throws, the exception is logged and fieldInfo keeps its
    /// previous value, since the assignment never ran.
    /// </summary>
    void GetFieldInfo()
    {
      try
      {
        var type = this.reflectionType.GetValue();
        var fieldName = this.fieldName.GetValue();
        if (type != null && !string.IsNullOrEmpty(fieldName))
        {
          this.fieldInfo = type.GetField(fieldName, FieldBindingFlags);
          if (this.fieldInfo == null)
          {
            this.LogError(string.Format("Unable to find field with name [{0}] in type [{1}].", fieldName, type.FullName));
          }
        }
        else
        {
          this.fieldInfo = null;
        }
      }
      catch (Exception err)
      {
        UnityEngine.Debug.LogException(err);
      }
    }
  }
}
