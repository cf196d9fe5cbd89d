#pragma warning disable 0414

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace CytaZa
{
	/// <summary>
	/// A base class for actions that can be executed within a CytaZa.
	/// </summary>
	public abstract class ScriptAction : ScriptNode
	{
		public enum ExecuteModes
		{
			ExecuteOnAny,
			ExecuteOnAll,
		}
		
		// Member Types ------------------------------------------
		
		public delegate void ExecutedCallback(ScriptAction action);

		/// <summary>
		/// The actions triggered when this action has finished executing.
		/// </summary>
		[ScriptPort("onFinished", "The actions triggered when this action has finished executing.")]
		TriggerPort onFinished = new TriggerPort();

		// Script Stuff ------------------------------------------
		
		bool isExecuting = false;
		bool hasExecutedOnce = false;
		bool isDone = false;
		
		List<TriggerPort> registeredTriggers;		// the triggers that can execute this action
		List<TriggerPort> executedTriggers;			// the triggers that have executed this action (for ExecuteOnAll mode)
		TriggerPort[] registeredTriggerArray;		// a desired cached clone of 'registeredTriggers' to optimize garbage collection
		int waitingTriggerCompletes = 0;
		
		IScriptExecutor scriptExecutor;

		// Node Editing --------------------------------------
		
		[ScriptProperty]
		ExecuteModes executeMode = ExecuteModes.ExecuteOnAny;

		static readonly Color ExecutingColor = new Color(1f, 0.8f, 0.8f, 1f);
		static readonly Color HasExecutedColor = new Color(0.5f, 0.5f, 1f, 1f);
		static readonly Color BreakpointColor = new Color(1f, 0.29f, 0.29f, 1f);
		static readonly Color NormalColor = new Color(1, 1, 1, 1);


		public override Color Color
		{
			get
			{
				if (hasExecutedOnce && !ActiveBreakpoint)
				{
					return new Color(1f, 1f, 1f, 0.5f); 
				}
				else
				{
					return new Color(1, 1, 1, 1);
				}
			}
		}

		public override Color BackgroundColor
		{
			get
			{
				if (ActiveBreakpoint)
				{
					return BreakpointColor;
				}
				else if (isExecuting)
				{
					return ExecutingColor;
				}
				else if (hasExecutedOnce)
				{
					return HasExecutedColor;
				}
				else
				{
					return NormalColor;
				}
			}
		}

		internal ScriptCallstack callstack = new ScriptCallstack();
		        

		/// <summary>
		/// Whether or not this action is currently executing.
		/// </summary>
		public bool IsExecuting { get { return isExecuting; } }

		/// <summary>
		/// Returns the current ScriptExecutor executing this action.
		/// </summary>
		public IScriptExecutor CurrentExecutor { get { return scriptExecutor; } }

		/// <summary>
		/// When an action is done, it has either been executed or finished executing the triggered actions. It is no longer listening to triggers.
		/// </summary>
		public bool IsDone { get { return isDone; } }

		/// <summary>
		/// Whether this action has been executed in the past.
		/// </summary>
		public bool HasExecutedOnce
		{
			get { return hasExecutedOnce; }
		}

		/// <summary>
		/// Whether this action is still waiting for its triggers to execute it.
		/// </summary>
		public bool IsWaitingForTriggers
		{
			get { return executedTriggers != null && executedTriggers.Count > 0; }
		}

		/// <summary>
		/// Sets how this script action will react to triggers.
		/// </summary>
		public ExecuteModes ExecuteMode
		{
			get { return executeMode; }
			set
			{
				executeMode = value;
				SetModified();
			}
		}

		/// <summary>
		/// Whether or not this action can be repeated in a single run.
		/// </summary>
		public virtual bool CanRepeat
		{
			get { return true; }
		}

		public bool HideOnFinishedTrigger
		{
			get { return (Flags & NodeFlags.HideOnFinishedTrigger) != 0; }
		}

		/// <summary>
		/// The number of triggers linked to this action.
		/// </summary>
		public int TriggerLinkCount
		{
			get { return registeredTriggers == null ? 0 : registeredTriggers.Count; }
		}

		/// <summary>
		/// The triggers linked to this action.
		/// </summary>
		public IEnumerable<TriggerPort> TriggerLinks
		{
			get { return registeredTriggers; }
		}

		/// <summary>
		/// The callstack of the current execution.
		/// </summary>
		protected ScriptCallstack Callstack
		{
			get { return callstack; }
		}

		internal int TempFlowIndex { get; set; }

		internal int TempVisitIndex { get; set; }

		internal bool TempLoopEvaluated { get; set; }

		// Events --------------------------------------

		/// <summary>
		/// Called when the action is executed.
		/// </summary>
		event ExecutedCallback executedInvoker;

        /// <summary>
        /// Called when the action is executed.
        /// </summary>
        public event ExecutedCallback Executed
        {
			add { executedInvoker += value; }
			remove { executedInvoker -= value; }
        }

		// Functions are used here to allow for folding on the outlining.
		#region Execution
		
		/// <summary>
		/// Called internally from triggers. Please do not call this function manually. Use FinishExecution().
		/// </summary>
		/// <param name="executor">The executor executing this action.</param>
		/// <param name="trigger">The trigger getting executed by.</param>
		internal void Execute(IScriptExecutor executor, TriggerPort trigger, ScriptCallstack callstack)
		{
			if (!Stage.StageActive)
				return;

			if (executeMode == ExecuteModes.ExecuteOnAny || trigger == null)
			{
				if (!isExecuting && (!hasExecutedOnce || CanRepeat))
				{
					if (Application.isEditor && HasBreakpoint)
					{
						ScriptDebugger.OnEnterBreakpoint(this, callstack, () => { ExecuteNow(executor, callstack); });
					}
					else
					{
						ExecuteNow(executor, callstack);
					}
					return;
				}
				
				if (isExecuting)
				{
					try
					{
						OnOverflowExecute();
					}
					catch (OverthrowException)
					{
						throw;
					}
					catch (Exception ex)
					{
						Debug.LogError("Exception overflow-executing a ScriptAction [" + GetType().Name + "]!");
						Debug.LogException(ex);
					}
				}
			}
			else if (executeMode == ExecuteModes.ExecuteOnAll && !isExecuting)
			{
				if (!hasExecutedOnce || CanRepeat)
				{
					if (registeredTriggers != null)
					{
						if (executedTriggers == null)
							executedTriggers = new List<TriggerPort>();

						if (!executedTriggers.Contains(trigger))
						{
							executedTriggers.Add(trigger);
							if (executedTriggers.Count >= registeredTriggers.Count)
							{
								// Got all triggers execution.
								executedTriggers.Clear();
								executedTriggers = null;
								
								if (Application.isEditor && HasBreakpoint)
								{
									ScriptDebugger.OnEnterBreakpoint(this, callstack, () => { ExecuteNow(executor, callstack); });
								}
								else
								{
									ExecuteNow(executor, callstack);
								}
							}
						}
					}
				}
			}
		}
		
		private void ExecuteNow(IScriptExecutor executor, ScriptCallstack callstack)
		{
			isExecuting = true;
			isDone = false;

			scriptExecutor = executor;
			this.callstack.Copy(callstack);
			this.callstack.Push(this);

			try
			{
				OnExecuted();
			}
			catch (OverthrowException)
			{
				throw;
			}
			catch (Exception ex)
			{
				LogError("Exception executing a ScriptAction [" + GetType().Name + "]!");
				Debug.LogException(ex);
				if (Application.isEditor)
				{
					HasBreakpoint = true;
					ScriptDebugger.OnEnterBreakpoint(this, this.callstack, SetAsDone);
				}
				else
				{
					SetAsDone();
				}
			}
		}

		/// <summary>
		/// The method called when the action is executed. Do something here or start a coroutine.
		/// </summary>
		protected abstract void OnExecuted();
		
		/// <summary>
		/// Received every Update().
		/// </summary>
		/// <param name="dt">Time since the last frame</param>
		public virtual void Update(float dt) {}

		/// <summary>
		/// Received when the action is no longer being updated by its stage.
		/// </summary>
		/// <param name="dt">Time since the last frame</param>
		public virtual void UpdateInactive(float dt) { }

		/// <summary>
		/// Returns whether the action is waiting for a specified trigger.
		/// </summary>
		public bool IsWaitingForTrigger(TriggerPort trigger)
		{
			return executedTriggers != null && !executedTriggers.Contains(trigger);
		}
		
		protected override void OnInit(bool stage)
		{
			isExecuting = false;
			hasExecutedOnce = false;
			isDone = false;
			waitingTriggerCompletes = 0;
			executedTriggers = null;
			
			if (registeredTriggerArray == null && registeredTriggers != null)
				registeredTriggerArray = registeredTriggers.ToArray();
			
			if (callstack != null)
				callstack.Clear();
			
			base.OnInit(stage);
		}
		
		protected override void OnDeinit(bool stage)
		{
			isExecuting = false;
			hasExecutedOnce = false;
			isDone = false;
			waitingTriggerCompletes = 0;
			
			base.OnDeinit(stage);
		}
		
		protected virtual void OnOverflowExecute() { }
		
		/// <summary>
		/// Causes the action to exit its execution state and trigger its connected triggers. Potentially not all are triggered at once.
		/// </summary>
		protected void SetAsDone()
		{
			if (!isDone)
			{
				isDone = true;
				
				// If it's still executing, call the trigger to start the action completing and wait for the ports before finishing.
				if (isExecuting)
				{
					onFinished.Trigger(scriptExecutor);
					bool complete = true;
					var triggerPorts = TriggerPorts;
					waitingTriggerCompletes = 0;
					
					if (triggerPorts != null)
					{
						for (int i = 0; i < triggerPorts.Length; i++)
						{
							if (!triggerPorts[i].IsCompleted)
							{
								complete = false;
								waitingTriggerCompletes++;
							}
						}
					}
					
					if (complete)
					{
						SetExecutionFinished();
					}
				}
			}
		}

		protected override bool EvaluateWarnings(out string errorParam, out string errorText)
		{
			if (base.EvaluateErrors(out errorParam, out errorText)) return true;
			if (EvaluateTriggers(out errorParam, out errorText)) return true;

			return false;
		}

		protected bool EvaluateTriggers(out string errorParam, out string errorText)
		{
			// If there aren't any triggers registered, this action will never execute.
			if (registeredTriggers == null || registeredTriggers.Count == 0)
			{
				errorParam = null;
				errorText = "The action is never executed.";
				return true;
			}
			else
			{
				errorParam = null;
				errorText = null;
				return false;
			}
		}
		#endregion
			
		#region Internals

		internal void TriggerPort_Completed(TriggerPort trigger)
		{
			// Check if all connected and active trigger chains have completed, and mark as finished if so.
			// Do it as quickly as possible as it will get called a lot!
			
			if (isDone && isExecuting)
			{
				// waitingTriggerCompletes is set in SetAsDone() to the number of trigger ports
				// that are not yet finished. Each completed port decrements it until all are done.
				waitingTriggerCompletes--;
				if (waitingTriggerCompletes <= 0)
				{
					SetExecutionFinished();
				}
			}
		}
		
		private void SetExecutionFinished()
		{
			if (isExecuting)
			{
				isExecuting = false;
				hasExecutedOnce = true;
				
				if (registeredTriggerArray != null)
				{
					for (int i = 0; i != registeredTriggerArray.Length; ++i)
					{
						registeredTriggerArray[i].TriggerAction_Executed(this);
					}
				}
				
				if (executedInvoker != null)
				{
					executedInvoker(this);
				}
			}
		}

		internal void RegisterTrigger(TriggerPort trigger)
		{
			if (registeredTriggers == null)
				registeredTriggers = new List<TriggerPort>();

			if (!registeredTriggers.Contains(trigger))
				registeredTriggers.Add(trigger);
		}

		internal void UnregisterTrigger(TriggerPort trigger)
		{
			if (registeredTriggers != null)
			{
				registeredTriggers.Remove(trigger);
				if (registeredTriggers.Count == 0) registeredTriggers = null;
			}
		}

		internal override void OnNodeRemoved(ScriptNode removedNode)
		{
			base.OnNodeRemoved(removedNode);
			if (registeredTriggers != null)
			{
				var triggers = removedNode.TriggerPorts;
				for (int i = 0; i < triggers.Length; ++i)
				{
					UnregisterTrigger(triggers[i]);
				}
			}
		}
		#endregion
	}
}
