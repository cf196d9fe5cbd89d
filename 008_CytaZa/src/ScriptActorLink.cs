using System.Collections.Generic;
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// Actor link script component.
	/// </summary>
	[AddComponentMenu("CytaZa/Actor Link")]
	public class ScriptActorLink : MonoBehaviour, IActorLink
	{
		[Tooltip("The name of the actor. Make sure you have the exact same name defined in the script.")]
		[SerializeField]
		private string actorName = string.Empty;

		/// <summary>
		/// Null until Start registers a non-empty name or ActorConnect adds an actor; callers must
		/// treat null as no actors.
		/// </summary>
		private List<ScriptActor> actors;

		public string ActorName
		{
			get { return actorName; }
		}

		public GameObject ActorObject
		{
			get { return gameObject; }
		}

		public int RegisteredActorCount
		{
			get
			{
				if (actors == null)
				{
					return 0;
				}
				else
				{
					return actors.Count;
				}
			}
		}

		/// <summary>
		/// Returns null, not an empty sequence, when no actors are registered.
		/// </summary>
		public IEnumerable<ScriptActor> RegisteredActors
		{
			get { return actors; }
		}

		// Use this for initialization
		private void Start()
		{
			// An empty name registers nothing and leaves the link with no actors.
			if (!string.IsNullOrEmpty(actorName))
			{
				actors = Script.RegisterActor(actorName, this);
			}
			else
			{
				actors = null;
			}
		}

		private void OnDestroy()
		{
			// Unregisters even when the name is empty or Start never ran.
			Script.UnregisterActor(actorName, this);
			if (actors != null)
			{
				actors.Clear();
				actors = null;
			}
		}

		private void OnDrawGizmosSelected()
		{
			Gizmos.DrawIcon(transform.position, "cytaza_actor", true);
		}

		private void OnTriggerEnter(Collider collider)
		{
			// Trigger events use the indexed path, so these indices must be below
			// ScriptActorEvents.SharedExtraCount.
			SendEvent(ScriptActorEvents.ActorTriggerEnterIndex, collider);
		}

		private void OnTriggerExit(Collider collider)
		{
			SendEvent(ScriptActorEvents.ActorTriggerExitIndex, collider);
		}

		private void OnTriggerStay(Collider collider)
		{
			SendEvent(ScriptActorEvents.ActorTriggerStayIndex, collider);
		}

		/// <summary>
		/// Connects an actor to this link.
		/// </summary>
		public void ActorConnect(ScriptActor actor)
		{
			// The list is created lazily, and duplicate actors are ignored.
			if (actors == null)
			{
				actors = new List<ScriptActor>();
			}

			if (!actors.Contains(actor))
			{
				actors.Add(actor);
			}
		}

		/// <summary>
		/// Disconnects an actor from this link.
		/// </summary>
		public void ActorDisconnect(ScriptActor actor)
		{
			if (actors != null)
			{
				actors.Remove(actor);
			}
		}

		internal void SetActorName(string name)
		{
			actorName = name;
		}

		/// <summary>
		/// Find an actor in the script.
		/// </summary>
		public ScriptActor FindActorInScript(Script script)
		{
			// Returns the first connected actor whose script matches, or null when there are no
			// actors or the script is null.
			if (actors != null && script != null)
			{
				for (int i = 0; i < actors.Count; ++i)
				{
					if (actors[i].Script == script)
					{
						return actors[i];
					}
				}
			}
			
			return null;
		}

		/// <summary>
		/// Sends an event without any argument.
		/// </summary>
		public void SendEvent(string eventName)
		{
			// Unlike the other overloads, this one discards the result.
			SendEvent(eventName, null, true);
		}

		/// <summary>
		/// Sends an event with a raw argument.
		/// </summary>
		public bool SendEvent(string eventName, object argument)
		{
			return SendEvent(eventName, argument, true);
		}

		/// <summary>
		/// Sends an event with an integer argument.
		/// </summary>
		public bool SendEvent(string eventName, int argument)
		{
			return SendEvent(eventName, argument, true);
		}

		/// <summary>
		/// Sends an event with a float argument.
		/// </summary>
		public bool SendEvent(string eventName, float argument)
		{
			return SendEvent(eventName, argument, true);
		}

		/// <summary>
		/// Sends an event with a raw argument. The 'nameCanIncludeArgument' is a bit special and makes it possible to encode the argument as arguments to the event function name. e.g., "OnSetAlpha 3.14", will call "OnSetAlpha" with argument "3.14"
		/// </summary>
		public bool SendEvent(string eventName, object argument, bool nameCanIncludeArgument)
		{
			// Returns true whenever the list exists, even if it is empty.
			if (actors != null)
			{
				for (int i = 0; i < actors.Count; ++i)
				{
					actors[i].SendEvent(eventName, argument, nameCanIncludeArgument);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sends an event with multiple arguments.
		/// </summary>
		public bool SendEvent(string eventName, int argumentInt, float argumentFloat, object argumentRaw)
		{
			if (actors != null)
			{
				for (int i = 0; i < actors.Count; ++i)
				{
					actors[i].SendEvent(eventName, argumentInt, argumentFloat, argumentRaw);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sends an event with an index instead of a name. Much faster than sending a named event.
		/// </summary>
		public bool SendEvent(int eventIndex, object argument)
		{
			// Indices outside 0 to SharedExtraCount are rejected with false, and no actor receives
			// them.
			if (actors != null && eventIndex >= 0 && eventIndex < ScriptActorEvents.SharedExtraCount)
			{
				for (int i = 0; i < actors.Count; ++i)
				{
					actors[i].SendEvent(eventIndex, argument);
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sends an event with an index and multiple arguments instead of a name. Much faster than sending a named event.
		/// </summary>
		public bool SendEvent(int eventIndex, int argumentInt, float argumentFloat, object argumentRaw)
		{
			if (actors != null && eventIndex >= 0 && eventIndex < ScriptActorEvents.SharedExtraCount)
			{
				for (int i = 0; i < actors.Count; ++i)
				{
					actors[i].SendEvent(eventIndex, argumentInt, argumentFloat, argumentRaw);
				}
				return true;
			}

			return false;
		}
	}
}
