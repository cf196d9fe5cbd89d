/*
 * Leaves the current stage for the stage at stageIndex.
 */
using System;
using UnityEngine;

namespace CytaZa
{
  [ScriptNode("Actions/CytaZa/Flow/Navigate To Stage", "Exits the current stage and navigates to another one.", AllowInFunctions = false, OldClassFullName = "CytaZa.NavigateStageScriptActipn", Flags = ScriptNode.NodeFlags.HideOnFinishedTrigger)]
  internal sealed class NavigateStageScriptAction : ScriptAction
  {
    public override UnityEngine.Color BackgroundColor
    {
      get
      {
        return new UnityEngine.Color(1f, 0.5f, 0.25f, 1f);
      }
    }

    public override bool CanRepeat
    {
      get { return false; }
    }

    [AllowOnlyPositive]
    [ScriptPort("stageIndex", "The index of the stage to navigate to.")]
    private InputPort<int> stageIndex = new InputPort<int>(0);

    /// <summary>
    /// Execution does nothing; the navigation call happens in Update, which reads the index,
    /// default 0, only at that point.
    /// </summary>
    protected override void OnExecuted()
    {
    }

    public override void Update(float dt)
    {
      this.Stage.Script.NavigateToStage(this.stageIndex.GetValue());
    }
  }
}
