/*
 * Generic base for function return nodes with a fixed value type T, such as the integer or string
 * return nodes. Executing copies the input value either to this node's hidden output or, after
 * SetOverrideOutput binds it to another node's OutputPort<T>, into that port. While overridden,
 * the displayed port list and the error and warning checks change to match, and unlike the dynamic
 * return node no links or type updates are involved.
 */
namespace CytaZa
{
  public abstract class FuncReturnScriptAction<T> : FuncReturnScriptAction
  {
    public override bool IsOriginal
    {
      get { return this.overrideOutput == null; }
    }

    /// <summary>
    /// Null when not overridden; otherwise the owner of the override port, or null if that owner is
    /// not a FuncReturnScriptAction.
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

    [ScriptPort("name", "The name of this return port.")]
    [StrictString(true, true, false)]
    protected InputPort<string> name = new InputPort<string>();

    [ScriptPort("desc", "The description of this return port.")]
    protected InputPort<string> desc = new InputPort<string>();

    [ScriptPort("output", "The output return value for this function.")]
    [AllowNull]
    protected InputPort<T> input = new InputPort<T>();

    [ScriptPort("notdisplayed", "Not displayed.", IsVisible = false)]
    protected OutputPort<T> output = new OutputPort<T>();

    OutputPort<T> overrideOutput;
    InputPort[] overrideDisplayInputs;

    // METHODS

    public FuncReturnScriptAction()
    {
      this.name.AllowBindings = false;
      this.desc.AllowBindings = false;
    }

    /// <summary>
    /// A port of the same T becomes the target and gets a display array as long as the owner's
    /// visible inputs. Any other value clears the override; the result is true for null and false
    /// for a mismatched port, such as an OutputPort&lt;float&gt; given to the bool return.
    /// </summary>
    protected override bool SetOverrideOutput(OutputPort output)
    {
      if (output != null && output is OutputPort<T>)
      {
        this.overrideOutput = output as OutputPort<T>;
        var origInputs = base.VisibleInputPorts;
        var newInputs = this.overrideOutput.parentNode.VisibleInputPorts;
        this.overrideDisplayInputs = new InputPort[newInputs.Length];
        for (int i = 0; i < newInputs.Length; i++)
        {
          // Only position 1 becomes a proxy of the owner's port on this node's stage; the rest
          // keep this node's own ports.
          if (i == 1)
          {
            this.overrideDisplayInputs[i] = newInputs[i].CreateProxy(this.Stage, this);
          }
          else
          {
            this.overrideDisplayInputs[i] = origInputs[i];
          }
        }
        return true;
      }
      else
      {
        this.overrideOutput = null;
        this.overrideDisplayInputs = null;
        return output == null;
      }
    }

    /// <summary>
    /// The value goes to the owner's port when overridden, otherwise to the hidden output.
    /// </summary>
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
    /// When overridden, only the name and value inputs are checked in place of the base checks.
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
    /// Runs the narrowed input warnings first, then the trigger checks.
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

    private System.Collections.Generic.IEnumerable<InputPort> GetEvaluationPorts()
    {
      yield return this.name;
      yield return this.input;
    }
  }
}
