/*
 * Relays every actor event to the script graph, optionally limited to one actor: OnActorEvent
 * copies the event's actor, name and three argument forms to output ports, then fires the event's
 * trigger.
 */
namespace CytaZa
{
	/// <summary>
	/// A actor any event.
	/// </summary>
	[ScriptNode("Events/CytaZa/Actor Any Event", "Occurs on any actor event.", AllowInFunctions = false)]
	sealed class ActorAnyEventScriptEvent : ScriptEvent
	{
		[AllowNull]
		[ScriptPort("actor", "The actor. If not set, it will catch events on all actors.")]
		private InputPort<ScriptActor> actor = new InputPort<ScriptActor>();
		
		[ScriptPort("triggeredActor", "The triggered actor.")]
		private OutputPort<ScriptActor> triggeredActor = new OutputPort<ScriptActor>();
		[ScriptPort("eventName", "The triggered event name.")]
		private OutputPort<string> eventName = new OutputPort<string>();

		[ScriptPort("argumentInt", "The argument integer.")]
		private OutputPort<int> argumentInt = new OutputPort<int>();
		[ScriptPort("argumentFloat", "The argument floating point.")]
		private OutputPort<float> argumentFloat = new OutputPort<float>();
		[ScriptPort("argumentRaw", "The argument raw object. Has to be casted.")]
		private OutputPort<object> argumentRaw = new OutputPort<object>();

		internal void OnActorEvent(ScriptActor actor, string eventName, int argumentInt, float argumentFloat, object argumentRaw)
		{
			// The filter actor is read on every call, so changing the input takes effect on the
			// next event; a null input applies no filter.
			ScriptActor actorValue = this.actor.GetValue();
			if( actorValue == null || actorValue == actor)
			{
				// Set values.
				this.triggeredActor.Value = actor;
				this.eventName.Value = eventName;

				this.argumentInt.Value = argumentInt;
				this.argumentFloat.Value = argumentFloat;
				// Outputs are written before the trigger fires so connected actions read this
				// event's values.
				this.argumentRaw.Value = argumentRaw;

				// Occur event.
				this.OnEventOccured();
			}
		}
	}
}
