/*
 * Moves the script on to its next stage: execution does nothing, and each Update call asks the
 * script to navigate onward. The node cannot repeat and does not call SetAsDone.
 */
using UnityEngine;

namespace CytaZa
{
	[ScriptNode("Actions/CytaZa/Flow/Stage Exit", "Exits the current stage and moves on to the next one in order.", AllowInFunctions = false, Flags = NodeFlags.HideOnFinishedTrigger)]
	internal sealed class StageExitScriptAction : ScriptAction
	{
		public override float NodeWidth
		{
			get
			{
				return 100;
			}
		}

		public override Color BackgroundColor
		{
			get
			{
				return new Color(1, 0.5f, 0.25f, 1);
			}
		}

		public override bool CanRepeat
		{
			get
			{
				return false;
			}
		}

		protected override void OnExecuted()
		{
			// Do nothing on purpose!
		}

		public override void Update(float dt)
		{
			Stage.Script.NavigateToNextStage();
		}
	}
}
