/*
 * Ends the running function, either immediately on execution or, by default, in its update step so
 * there is one frame of waiting first, as the port text describes.
 */
using System;

namespace CytaZa
{
  [ScriptNode("Actions/CytaZa/Flow/Function Exit", "Exits a function.", AllowInStages = false, Flags = ScriptNode.NodeFlags.HideOnFinishedTrigger)]
  internal sealed class FunctionExitScriptAction : ScriptAction
  {
    public override float NodeWidth
    {
      get
      {
        return 200;
      }
    }

    public override UnityEngine.Color BackgroundColor
    {
      get
      {
        if (this.ActiveBreakpoint)
        {
          return base.BackgroundColor;
        }

        return new UnityEngine.Color(1f, 0.5f, 0.25f, 1f);
      }
    }

    public override bool CanRepeat
    {
      get { return false; }
    }

    // NEW INPUTS

    [ScriptPort("waitOneFrame", "If you want to be save and wait one frame to make sure things have been executed before exiting. Deactivate for faster output.")]
    InputPort<bool> waitOneFrame = new InputPort<bool>(true);

    // METHODS

    protected override void OnExecuted()
    {
      // With waitOneFrame false the function is marked done here; with the default true this does
      // nothing and Update marks it done.
      if (!this.waitOneFrame.GetValue())
      {
        this.Stage.Function.SetAsDone();
      }
    }

    public override void Update(float dt)
    {
      this.Stage.Function.SetAsDone();
    }
  }
}
