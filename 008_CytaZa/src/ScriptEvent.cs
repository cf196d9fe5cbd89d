/*
 * Base for event nodes: an occurrence fires the onEvent trigger, and isTriggered blocks further
 * occurrences until that trigger reports Completed. The Completed handler is attached only in
 * stage init and detached only in stage deinit, so outside a stage the busy flag is cleared only
 * by init or deinit.
 */
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// Base class for all script events.
	/// </summary>
	public abstract class ScriptEvent : ScriptNode
	{
		private static readonly Color BreakpointColor = new Color(1, 0.5f, 0, 1);
		private static readonly Color NormalColor = Color.yellow;

		[ScriptPort("onEvent", "The actions triggered when this event occurs.")]
		private TriggerPort onEvent = new TriggerPort();

		private bool isTriggered;

		public override Color BackgroundColor
		{
			get
			{
				if(this.ActiveBreakpoint)
					return BreakpointColor;
				else
					return NormalColor;
			}
		}

		public bool IsBusy
		{
			get { return this.isTriggered; } }

		protected virtual bool CanBindTo
		{
			get { return false; }
		}

		public ScriptEvent()
		{
			// Unless a subclass overrides CanBindTo to return true, every input port is made
			// unbindable.
			if(!this.CanBindTo)
			{
				InputPort[] inputPorts = this.InputPorts;
				if(inputPorts != null)
				{
					for(int i = 0; i < inputPorts.Length; ++i)
						inputPorts[i].AllowBindings = false;
				}
			}
		}

		protected override void OnInit(bool stage)
		{
			this.isTriggered = false;
			if(stage)
				this.onEvent.Completed += this.OnTriggerDone;

			base.OnInit(stage);
		}

		protected override void OnDeinit(bool stage)
		{
			this.isTriggered = false;
			if(stage)
				this.onEvent.Completed -= this.OnTriggerDone;

			base.OnDeinit(stage);
		}

		public virtual void Update(float dt)
		{
		}

		protected bool OnEventOccured()
		{
			return this.OnEventOccured(this.LinkedExecutor);
		}

		protected bool OnEventOccured(IScriptExecutor executor)
		{
			// Returns false and drops the occurrence while the previous one is still running.
			if(this.isTriggered)
				return false;

			this.isTriggered = true;

			// Breakpoints are only entered in the editor.
			if(Application.isEditor)
			{
				if(this.HasBreakpoint)
					ScriptDebugger.OnEnterBreakpoint(this, null, null);
			}

			this.onEvent.Trigger(executor);
			return true;
		}

		/// <summary>
		/// Same as the executor overload, except the callstack is passed to the debugger at a
		/// breakpoint.
		/// </summary>
		internal bool OnEventOccured(IScriptExecutor executor, ScriptCallstack callstack)
		{
			if(this.isTriggered)
				return false;

			this.isTriggered = true;

			if(Application.isEditor)
			{
				if(this.HasBreakpoint)
					ScriptDebugger.OnEnterBreakpoint(this, callstack, null);
			}

			this.onEvent.Trigger(executor);
			return true;
		}

		private void OnTriggerDone(TriggerPort trigger)
		{
			this.isTriggered = false;
		}
	}
}
