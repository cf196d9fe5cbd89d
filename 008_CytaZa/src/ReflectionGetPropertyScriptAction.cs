/*
 * Reads a public property, static or instance, from a chosen type through .NET reflection by
 * calling its getter. OnModified resolves the PropertyInfo and its getter from the type and name
 * inputs, then retypes the object input to the reflected type and the output to the property type.
 * Stage initialisation resolves them if the property is still missing. Execution, error checks and
 * the static test all rely on the cached getter rather than on the PropertyInfo.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace CytaZa
{
  [ScriptNode("Actions/Reflection/Get/Reflection Get Property", "Returns the value of a property through .NET reflection. For advanced users.")]
  public sealed class ReflectionGetPropertyScriptAction : ScriptAction
  {
    const BindingFlags PropertyBindingFlags = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;

    internal PropertyInfo PropertyInfo
    {
      get
      {
        if (this.propertyInfo == null)
        {
          this.GetPropertyInfo();
        }

        return this.propertyInfo;
      }
    }

    /// <summary>
    /// Resolves on first access when no getter is cached, which also refreshes PropertyInfo.
    /// </summary>
    internal MethodInfo MethodInfo
    {
      get
      {
        if (this.methodInfo == null)
        {
          this.GetPropertyInfo();
        }

        return this.methodInfo;
      }
    }

    [ScriptPort("reflectionType", "The type to reflect.")]
    InputPort<Type> reflectionType = new InputPort<Type>();

    [ScriptPort("obj", "The object to get the property from. Not needed for static properties.")]
    [AllowNull]
    DynamicInputPort obj = new DynamicInputPort();

    [ReflectionPort(ReflectionPortTypes.Property, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy, true, false)]
    [ScriptPort("property", "The property to get the value from.")]
    InputPort<string> propertyName = new InputPort<string>();

    [ScriptPort("value", "The resulting field value.")]
    DynamicOutputPort result = new DynamicOutputPort();

    PropertyInfo propertyInfo;
    MethodInfo methodInfo;

    public ReflectionGetPropertyScriptAction()
    {
      this.reflectionType.AllowBindings = false;
      this.propertyName.AllowBindings = false;
    }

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

      // A property without a readable getter still retypes the output to its property type,
      // although execution then produces nothing.
      this.GetPropertyInfo();

      if (this.propertyInfo != null)
      {
        this.result.ChangeType(this.propertyInfo.PropertyType);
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
        if (this.propertyInfo == null)
        {
          this.GetPropertyInfo();
        }
      }
    }

    /// <summary>
    /// The getter is invoked with no arguments: null target when static, otherwise the object
    /// input. A null instance logs an error and leaves the output unchanged; with no getter nothing
    /// runs, yet the node is always marked done.
    /// </summary>
    protected override void OnExecuted()
    {
      if (this.methodInfo != null)
      {
        if (this.methodInfo.IsStatic)
        {
          this.result.Value = this.methodInfo.Invoke(null, null);
        }
        else
        {
          var inst = this.obj.GetValue();
          if (inst != null)
          {
            this.result.Value = this.methodInfo.Invoke(inst, null);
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

      // Uses the cached getter only, so an unresolved property passes this check.
      if (this.methodInfo != null)
      {
        if (!this.methodInfo.IsStatic && !this.obj.IsSet())
        {
          errorParam = "obj";
          errorText = "The object instance must be set for instance (non-static) properties.";
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// A missing type or name clears both caches without logging. An unknown name clears the getter
    /// and logs; a found property with no public getter keeps the PropertyInfo but logs. If
    /// reflection throws, the exception is logged and the caches keep whatever values were set
    /// before it.
    /// </summary>
    void GetPropertyInfo()
    {
      try
      {
        var type = this.reflectionType.GetValue();
        var propertyName = this.propertyName.GetValue();
        if (type != null && !string.IsNullOrEmpty(propertyName))
        {
          this.propertyInfo = type.GetProperty(propertyName, PropertyBindingFlags);
          if (this.propertyInfo != null)
          {
            // GetGetMethod with no arguments returns only a public get accessor, so a private
            // getter yields null here.
            this.methodInfo = this.propertyInfo.GetGetMethod();
            if (this.methodInfo == null)
            {
              this.LogError(string.Format("Property with name [{0}] was not readable in type [{1}].", propertyName, type.FullName));
            }
          }
          else
          {
            this.methodInfo = null;
            this.LogError(string.Format("Unable to find property with name [{0}] in type [{1}].", propertyName, type.FullName));
          }
        }
        else
        {
          this.propertyInfo = null;
          this.methodInfo = null;
        }
      }
      catch (Exception err)
      {
        UnityEngine.Debug.LogException(err);
      }
    }
  }
}
