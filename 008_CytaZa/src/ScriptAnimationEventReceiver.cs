/*
 * Receives Unity animation events through SendAnimEvent and forwards them. The event's string
 * parameter serves as the event name, and its int, float and the event itself serve as the
 * arguments. Events go to an actor link and to one or all ScriptComponents on this object.
 */
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// Animation event script component.
	/// </summary>
	[AddComponentMenu("CytaZa/Animation Event Receiver")]
	public class ScriptAnimationEventReceiver : MonoBehaviour
	{
		[Tooltip("The actor link to send events through.")]
		[SerializeField]
		private ScriptActorLink actorLink;

		[Tooltip("The script component to send events through.")]
		[SerializeField]
		private ScriptComponent scriptComponent;

		[Tooltip("If the animation events are sent to all script components on this receiver.")]
		[SerializeField]
		private bool sendToAllComponents = false;

		// Use this for initialization
		protected void Start()
		{
			// This only warns; the events then reach nowhere, and HandleAnimationEvent logs an
			// error on each one.
			if (actorLink == null && scriptComponent == null && !sendToAllComponents)
			{
				Debug.LogWarning("[CYTAZA] Animation Event Receiver without an actor link or component set.", this);
			}
		}

		private void SendAnimEvent(AnimationEvent e)
		{
			HandleAnimationEvent(e.stringParameter, e);
		}

		/// <summary>
		/// Disabled components are skipped without a message. An enabled one needs both a script
		/// and a component actor, and if either is missing an error is logged.
		/// </summary>
		private void SendToComponent(ScriptComponent component, string eventName, AnimationEvent e)
		{
			if (component.enabled)
			{
				Script script = component.Script;
				if (script != null)
				{
					ScriptActor actor = component.ComponentActor;
					if (actor != null)
					{
						script.SendActorEvent(actor, eventName, e.intParameter, e.floatParameter, e);
					}
					else
					{
						Debug.LogError("[CYTAZA] Unable to handle animation event because no actor by the name of '"+"this"+"' could be found in one of the components.", this);
					}
				}
				else
				{
					Debug.LogError("[CYTAZA] Unable to handle animation event because a component does not contain a script.", this);
				}
			}
		}

		/// <summary>
		/// Handles the animation event.
		/// </summary>
		protected void HandleAnimationEvent(string eventName, AnimationEvent e)
		{
			if (actorLink != null)
			{
				actorLink.SendEvent(eventName, e.intParameter, e.floatParameter, e);
			}

			// The actor link, when set, gets every event. The component routes also apply, and
			// sendToAllComponents takes precedence over the single scriptComponent field.
			if (sendToAllComponents)
			{
				ScriptComponent[] components = GetComponents<ScriptComponent>();
				for (int i = 0; i < components.Length; ++i)
				{
					SendToComponent(components[i], eventName, e);
				}
			}
			else if (scriptComponent != null)
			{
				SendToComponent(scriptComponent, eventName, e);
			}
			else if (actorLink == null)
			{
				// This error is reached only when no link, no component and no all-components
				// option is set.
				Debug.LogError("[CYTAZA] Unable to handle animation event without an actor link or a component set.", this);
			}
		}
	}
}
