/*
 * Routes scanned coordinates first to registered in-process receivers and, only if none consumes
 * them, out over a shared communication channel. Receivers are kept in a static list that
 * Subscribe and Unsubscribe edit without duplicates, and UpdateListeners prunes null and destroyed
 * entries from it. The channel and user handle are created lazily on the first broadcast that
 * needs them, so InitializeCommunication need not be called beforehand.
 */
using System.Collections.Generic;
using UnityEngine;

using CalmCentral;

namespace Toys
{
	public static class CoordinateEventManager
	{
		/// <summary>
		/// Order of subscription is the order of delivery, so earlier receivers get the first
		/// chance to consume an event.
		/// </summary>
		private static List<ICoordinateEventReceiver> coordinateEventListener = new List<ICoordinateEventReceiver>();
		
		private static ComUser comUser = null;
		private static ComChannel coordinateEventChannel = null;

		internal static void UpdateListeners()
		{
			for (int i = 0; i < coordinateEventListener.Count; i++)
			{
				if (coordinateEventListener[i] == null)
				{
					coordinateEventListener.RemoveAt(i);
					// Stepping back keeps i on the element that shifted into the removed slot.
					i--;
					continue;
				}

				// If the listener is a MonoBehaviour, then it might have been destroyed. Check that too.
				if (coordinateEventListener[i] is Object && (coordinateEventListener[i] as Object) == null)
				{
					coordinateEventListener.RemoveAt(i);
					i--;
					continue;
				}
			}
		}
		
		internal static void InitializeCommunication()
		{
			comUser = Communicator.RegisterUser("com.galdevel.Toys", null);
			coordinateEventChannel = Communicator.FindOrCreateChannel("com.galdevel.Toys.CoordinateData");
		}
		
		/// <summary>
		/// Returns true only when a receiver consumed the event; a channel broadcast still returns
		/// false.
		/// </summary>
		internal static bool BroadcastEvent(CoordinateEventData coordinateEvent)
		{
			bool sentToListener = false;

			// First, broadcast internally.
			for (int i = 0; i < coordinateEventListener.Count; i++)
			{
				ICoordinateEventReceiver currentListener = coordinateEventListener[i];

				if (currentListener != null)
				{
					bool subscriberConsumedEvent = false;
					currentListener.OnCoordinateScanned(coordinateEvent, out subscriberConsumedEvent);

					if (subscriberConsumedEvent)
					{
						if (Application.isEditor) { Debug.Log("Coordinate scan event consumed by receiver [" + currentListener.ReceiverName + "]."); }

						sentToListener = true;
						// Stopping here means later receivers never see a consumed event.
						break;
					}
				}
			}

			// If no listener consumed the event, send it over the communication channel.
			if (!sentToListener)
			{
				if (comUser == null || coordinateEventChannel == null)
				{
					InitializeCommunication();
				}

				coordinateEventChannel.Broadcast(comUser, 0,
					coordinateEvent.x,
					coordinateEvent.y);
			}
			
			return sentToListener;
		}

		public static void SubscribeReadEvents(ICoordinateEventReceiver subscriber)
		{
			ScanEventManager.CreateInstance();

			if (!coordinateEventListener.Contains(subscriber))
			{
				coordinateEventListener.Add(subscriber);
			}
		}

		public static void UnsubscribeReadEvents(ICoordinateEventReceiver subscriber)
		{
			if (coordinateEventListener.Contains(subscriber))
			{
				coordinateEventListener.Remove(subscriber);
			}
		}
	}
}
