/*
 * Defines two nodes for function stages: an event node that reports to its stage's function and
 * then fires an assigned trigger, and an abstract return node whose subclasses expose name,
 * description and return-output ports. The event node finishes only once its trigger's chain
 * completes, through the Completed handler it subscribes during stage init. With no trigger
 * assigned, it finishes at once. Both nodes use their own background tint unless a breakpoint is
 * active.
 */
using System;
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// Index (trigger) return for a function stage.
	/// </summary>
	[ScriptNode("Actions/CytaZa/Functions/Function Event", "A transform output return for a function.", AllowInStages = false)]
	sealed class FuncEventScriptAction : ScriptAction
	{
		TriggerPort triggerPort = null;

		public override Color BackgroundColor
		{
			get
			{
				if (ActiveBreakpoint)
					return base.BackgroundColor;
				else
					return new Color(0.5f, 0.88f, 1f, 1f);
			}
		}

		[ScriptPort("name", "The name of this return port.")]
		[StrictString(true, true, false, false, false)]
		InputPort<string> name = new InputPort<string>();

		[ScriptPort("desc", "The description of this return port.")]
		InputPort<string> desc = new InputPort<string>();

		internal void SetTrigger(TriggerPort triggerPort)
		{
			this.triggerPort = triggerPort;
		}
		
		/// <summary>
		/// SetTrigger must have assigned a port before stage init, because Completed is subscribed
		/// on it directly.
		/// </summary>
		protected override void OnInit(bool stage)
		{
			if (stage)
			{
				triggerPort.Completed += OnTriggerCompleted;
			}
			base.OnInit(stage);
		}
		
		protected override void OnDeinit(bool stage)
		{
			if (stage)
			{
				triggerPort.Completed -= OnTriggerCompleted;
			}
			base.OnDeinit(stage);
		}
		
		/// <summary>
		/// The function is notified before the trigger fires, so it sees the event before any
		/// downstream action runs.
		/// </summary>
		protected override void OnExecuted()
		{
			var function = Stage.Function;
			if (function != null)
				function.OnEventExecuted();

			if (triggerPort != null)
				triggerPort.Trigger(CurrentExecutor);
			else
				SetAsDone();
		}
		
		void OnTriggerCompleted(TriggerPort trigger)
		{
			SetAsDone();
		}

		#pragma warning disable 0414
		void DummyMethod()
		{
			// stop compiler from ignoring the usage of the framework assigned variables.
			name.Equals(null);
			desc.Equals(null);
		}
		#pragma warning restore 0414
	}

	/// <summary>
	/// Index (trigger) return for a function stage.
	/// </summary>
	public abstract class FuncReturnScriptAction : ScriptAction
	{
		public abstract bool IsOriginal { get; }

		public abstract FuncReturnScriptAction OriginalPort { get; }

		public abstract InputPort<string> NameInput { get; }

		public abstract InputPort<string> DescInput { get; }

		public abstract OutputPort ReturnOutput { get; }

		protected abstract bool SetOverrideOutput(OutputPort output);

		/// <summary>
		/// Gives assembly-internal callers access to the protected abstract SetOverrideOutput and
		/// returns the subclass's result unchanged.
		/// </summary>
		internal bool SetOverrideOutputInternal(OutputPort output)
		{
			return SetOverrideOutput(output);
		}

		public override Color BackgroundColor
		{
			get
			{
				if (ActiveBreakpoint)
					return base.BackgroundColor;
				else
					return new Color(1f, 0.5f, 1f, 1f);
			}
		}
	}
}
