/*
 * Fires the script graph when an actor raises an event whose name matches a configured name,
 * optionally limited to one actor. The matched actor and the arguments go to output ports before
 * the trigger fires. EventName exposes the configured name to other code in the assembly.
 */
using System;

namespace CytaZa
{
	/// <summary>
	/// A actor event.
	/// </summary>
	[ScriptNode("Events/CytaZa/Actor Event", "Occurs on a specific actor event.", AllowInFunctions = false)]
	sealed class ActorEventScriptEvent : ScriptEvent
	{
		[AllowNull]
		[ScriptPort("actor", "The actor. If not set, it will catch the event on all actors.")]
		private InputPort<ScriptActor> actor = new InputPort<ScriptActor>();

		[ActorEventName]
		[ScriptPort("eventName", "The event name.")]
		private InputPort<string> eventName = new InputPort<string>();

		[ScriptPort("triggeredActor", "The triggered actor.")]
		private OutputPort<ScriptActor> triggeredActor = new OutputPort<ScriptActor>();
		
		[ScriptPort("argumentInt", "The argument integer.")]
		private OutputPort<int> argumentInt = new OutputPort<int>();
		[ScriptPort("argumentFloat", "The argument floating point.")]
		private OutputPort<float> argumentFloat = new OutputPort<float>();
		[ScriptPort("argumentRaw", "The argument raw object. Has to be casted.")]
		private OutputPort<object> argumentRaw = new OutputPort<object>();

		internal string EventName
		{ get { return this.eventName.GetValue(); } }

		internal void OnActorEvent(ScriptActor actor, string eventName, int argumentInt, float argumentFloat, object argumentRaw)
		{
			// Both inputs are read on every call, so edits apply to the next event.
			ScriptActor actorValue = this.actor.GetValue();
			string eventNameValue = this.eventName.GetValue();

			if(actorValue == null || actorValue == actor)
			{
				// An incoming null event name passes whatever name is configured; otherwise the
				// names must match exactly, ordinal and case-sensitive, so "Hit" does not match
				// "hit".
				if(eventName == null || string.Equals(eventNameValue, eventName))
				{
					// Set values.
					this.triggeredActor.Value = actor;
					this.argumentInt.Value = argumentInt;
					this.argumentFloat.Value = argumentFloat;
					this.argumentRaw.Value = argumentRaw;

					// Occur event.
					this.OnEventOccured();
				}
			}
		}
	}
}
