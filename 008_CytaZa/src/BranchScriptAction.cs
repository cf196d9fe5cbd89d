#pragma warning disable 0414

using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace CytaZa
{
	/// <summary>
	/// A base class for actions that branch on a result within a CytaZa.
	/// </summary>
	public abstract class BranchScriptAction : ScriptAction
	{
		/// <summary>
		/// The actions triggered if the result is true.
		/// </summary>
		[ScriptPort("onTrue", "The actions triggered if the result is true.")]
		TriggerPort onTrue = new TriggerPort();

		/// <summary>
		/// The actions triggered if the result is false.
		/// </summary>
		[ScriptPort("onFalse", "The actions triggered if the result is false.")]
		TriggerPort onFalse = new TriggerPort();

		/// <summary>
		/// The result of the branching.
		/// </summary>
		[ScriptPort("result", "The result of the branching.")]
		OutputPort<bool> result = new OutputPort<bool>();


		bool isExecuting = false;
		
		// Setup ------------------------------
		
		protected override void OnInit(bool stage)
		{
			if (stage)
			{
				// Register the triggers to get the [Completed] event for them.
				onTrue.Completed += OnTriggerCompleted;
				onFalse.Completed += OnTriggerCompleted;

				isExecuting = false;
			}

			base.OnInit(stage);
		}

		protected override void OnDeinit(bool stage)
		{
			if (stage)
			{
				// Unregister the triggers.
				onTrue.Completed -= OnTriggerCompleted;
				onFalse.Completed -= OnTriggerCompleted;

				isExecuting = false;
			}

			base.OnDeinit(stage);
		}

		// Branching ------------------------------

		protected void ExecuteOnTrue()
		{
			if (!isExecuting)
			{
				isExecuting = true;
				result.Value = true;
				onTrue.Trigger(CurrentExecutor);
			}
		}

		protected void ExecuteOnFalse()
		{
			if (!isExecuting)
			{
				isExecuting = true;
				result.Value = false;
				onFalse.Trigger(CurrentExecutor);
			}
		}
		
		// Triggers ------------------------------

		void OnTriggerCompleted(TriggerPort port)
		{
			// Finish the action
			isExecuting = false;
			SetAsDone();
		}
	}
}
