/*
 * Builds a function return node whose value type is chosen in the editor rather than fixed by a
 * generic argument. It copies its input either to its own hidden output or, once SetOverrideOutput
 * binds it to another dynamic return node's output, into that node's port, showing proxies of some
 * of that node's inputs. A bound node registers with the owner through AddLink, and the owner's
 * OnModified re-runs OnModified on each linked node so their port types follow the owner's type.
 */
using System;
using System.Collections.Generic;

namespace CytaZa
{
  [ScriptNode("Actions/CytaZa/Functions/Returns/Dynamic Return", "A dynamic output return for a function.", AllowInStages = false)]
  internal sealed class FuncDynamicReturnScriptAction : FuncReturnScriptAction
  {
    public override bool IsOriginal
    {
      get { return this.overrideOutput == null; }
    }

    /// <summary>
    /// Null when not overridden; otherwise the owner of the override output, or null if that owner
    /// is not a FuncReturnScriptAction.
    /// </summary>
    public override FuncReturnScriptAction OriginalPort
    {
      get
      {
        if (this.overrideOutput == null)
        {
          return null;
        }

        return this.overrideOutput.parentNode as FuncReturnScriptAction;
      }
    }

    public override InputPort<string> NameInput
    {
      get { return this.name; }
    }

    public override InputPort<string> DescInput
    {
      get { return this.desc; }
    }

    public override OutputPort ReturnOutput
    {
      get { return this.output; }
    }

    /// <summary>
    /// Once overridden, the array built in SetOverrideOutput replaces the inherited port list.
    /// </summary>
    public override InputPort[] VisibleInputPorts
    {
      get
      {
        if (this.overrideDisplayInputs == null)
        {
          return base.VisibleInputPorts;
        }
        else
        {
          return this.overrideDisplayInputs;
        }
      }
    }

    // NEW INPUTS

    [StrictString(true, true, false)]
    [ScriptPort("name", "The name of this return port.")]
    internal InputPort<string> name = new InputPort<string>();

    [ScriptPort("desc", "The description of this return port.")]
    internal InputPort<string> desc = new InputPort<string>();

    /// <summary>
    /// While no override exists this value sets the port types in OnModified; when overridden,
    /// OnModified writes the owner's type into its default instead.
    /// </summary>
    [ScriptPort("outputType", "The output type of this parameter.")]
    InputPort<Type> inputType = new InputPort<Type>();

    [ScriptPort("output", "The output return value for this function.")]
    [AllowNull]
    DynamicInputPort input = new DynamicInputPort();

    [ScriptPort("notdisplayed", "Not displayed.", IsVisible = false)]
    DynamicOutputPort output = new DynamicOutputPort();

    // METHODS

    public FuncDynamicReturnScriptAction()
    {
      // Name, description and type are fixed settings, so none of them can be bound to other
      // ports.
      this.name.AllowBindings = false;
      this.desc.AllowBindings = false;
      this.inputType.AllowBindings = false;
    }

    /// <summary>
    /// Unlinks from the owner first so the owner's OnModified no longer reaches this disposed node.
    /// </summary>
    protected override void OnDisposing()
    {
      if (this.overrideOutput != null)
      {
        var port = this.overrideOutput.parentNode as FuncDynamicReturnScriptAction;
        if (port != null)
        {
          port.RemoveLink(this);
        }
      }

      base.OnDisposing();
    } 

    /// <summary>
    /// Always unlinks from the previous owner before rebinding. A DynamicOutputPort becomes the new
    /// target: this node links to its owner, builds a display array as long as the owner's visible
    /// inputs, then calls OnModified to adopt the owner's type. Any other value clears the
    /// override; the result is true for null and false for a port of another kind, such as an
    /// OutputPort&lt;int&gt;.
    /// </summary>
    protected override bool SetOverrideOutput(OutputPort output)
    {
      if (this.overrideOutput != null)
      {
        var port = this.overrideOutput.parentNode as FuncDynamicReturnScriptAction;
        if (port != null)
        {
          port.RemoveLink(this);
        }
      }

      if (output != null && output is DynamicOutputPort)
      {
        this.overrideOutput = output as DynamicOutputPort;
        
        var port = this.overrideOutput.parentNode as FuncDynamicReturnScriptAction;
        if (port != null)
        {
          port.AddLink(this);
        }

        var origInputs = base.VisibleInputPorts;
        var newInputs = this.overrideOutput.parentNode.VisibleInputPorts;
        this.overrideDisplayInputs = new InputPort[newInputs.Length];
        // Positions 1 to 3 become proxies of the owner's ports on this node's stage; every other
        // position keeps this node's own port at that index.
        for (int i = 0; i < newInputs.Length; i++)
        {
          if (i >= 1 && i <= 3)
          {
            this.overrideDisplayInputs[i] = newInputs[i].CreateProxy(this.Stage, this);
          }
          else
          {
            this.overrideDisplayInputs[i] = origInputs[i];
          }
        }

        this.OnModified();
        return true;
      }
      else
      {
        this.overrideOutput = null;
        this.overrideDisplayInputs = null;
        this.OnModified();
        return output == null;
      }
    }

    protected override void OnExecuted()
    {
      if (this.overrideOutput == null)
      {
        this.output.Value = this.input.GetValue();
      }
      else
      {
        this.overrideOutput.Value = this.input.GetValue();
      }

      this.SetAsDone();
    }

    /// <summary>
    /// When overridden, only the name, type and value inputs are checked in place of the base
    /// checks.
    /// </summary>
    protected override bool EvaluateErrors(out string errorParam, out string errorText)
    {
      if (this.overrideOutput == null)
      {
        return base.EvaluateErrors(out errorParam, out errorText);
      }
      else
      {
        if (ScriptNode.EvaluateInputErrors(this.GetEvaluationPorts(), out errorParam, out errorText))
        {
          return true;
        }

        errorParam = null;
        errorText = null;
        return false;
      }
    }

    /// <summary>
    /// Checks the same narrowed port set as EvaluateErrors, then runs the trigger checks.
    /// </summary>
    protected override bool EvaluateWarnings(out string errorParam, out string errorText)
    {
      if (this.overrideOutput == null)
      {
        return base.EvaluateWarnings(out errorParam, out errorText);
      }
      else
      {
        if (ScriptNode.EvaluateInputWarnings(this.GetEvaluationPorts(), out errorParam, out errorText))
        {
          return true;
        }
        if (this.EvaluateTriggers(out errorParam, out errorText))
        {
          return true;
        }

        errorParam = null;
        errorText = null;
        return false;
      }
    }

    private IEnumerable<InputPort> GetEvaluationPorts()
    {
      yield return this.name;
      yield return this.inputType;
      yield return this.input;
    }

    /// <summary>
    /// The type comes from the owner's output type, else from the type input, else object when both
    /// are null. After both own ports are retyped, each linked node's OnModified runs, so one
    /// change cascades down a chain of overrides.
    /// </summary>
    protected override void OnModified()
    {
      Type type;
      if (this.overrideOutput != null)
      {
        type = this.overrideOutput.OutputType;
      }
      else
      {
        type = this.inputType.GetValue();
      }

      if (type == null)
      {
        type = typeof(object);
      }

      this.input.ChangeType(type);
      this.output.ChangeType(type);
      if (this.overrideOutput != null && type != this.inputType.DefaultValue)
      {
        this.inputType.DefaultValue = type;
      }

      if (this.linkedNodes != null)
      {
        for (int i = 0; i < this.linkedNodes.Count; i++)
        {
          this.linkedNodes[i].OnModified();
        }
      }
    }

    DynamicOutputPort overrideOutput;
    InputPort[] overrideDisplayInputs;
    /// <summary>
    /// Nodes whose override output belongs to this node; set to null rather than left empty when
    /// there are none.
    /// </summary>
    List<FuncDynamicReturnScriptAction> linkedNodes;

    void AddLink(FuncDynamicReturnScriptAction node)
    {
      if (this.linkedNodes == null)
      {
        this.linkedNodes = new List<FuncDynamicReturnScriptAction>();
      }

      // A node already in the list is skipped, so it is refreshed only once per change.
      if (!this.linkedNodes.Contains(node))
      {
        this.linkedNodes.Add(node);
      }
    }

    void RemoveLink(FuncDynamicReturnScriptAction node)
    {
      if (this.linkedNodes != null)
      {
        this.linkedNodes.Remove(node);
        if (this.linkedNodes.Count == 0)
        {
          this.linkedNodes = null;
        }
      }
    }
  }
}
