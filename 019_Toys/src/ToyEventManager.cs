using UnityEngine;
using System.Collections.Generic;

namespace Toys {
	/// <summary>
	/// The <see cref="ToyEventManager"/> static class maintains the list of toy event listeners
	/// also known as the receiver list. It is this object that is responsible for broadcasting
	/// and routing toy scans to the various subscribed receivers.
	/// </summary>
	public static class ToyEventManager {
		// Store references to the listeners that can receive toy scan events.
		static List<IToyEventReceiver> toyEventListeners = new List<IToyEventReceiver>();

		#region Internal Methods
		/// <summary>
		/// Updates a previously stored list of toy event receivers and ensures that
		/// we are not storing destroyed receiver references which would throw up NullReference
		/// exceptions.
		/// 
		/// This function must be called by the platform-specific library to ensure
		/// correct interop with libraries like Unity's UnityEngine.Object.
		/// </summary>
		internal static void UpdateListeners() {
			// Runs forward and steps the index back after each removal, so the element that slides
			// into the freed slot is checked too.
			for( int i=0; i < toyEventListeners.Count; i++ ) {
				if( toyEventListeners[i] == null ) {
					// Reference was destroyed, remove it from stored toy event receiver list.
					toyEventListeners.RemoveAt(i);
					// Without this decrement the entry after a removed one would be skipped.
					i--;

				// This is perhaps a UnityEngine.Object, check if it was destroyed
				} else if( toyEventListeners[i] is Object ) {
					// The cast to UnityEngine.Object matters: its overloaded == reports a
					// destroyed object as null even while the interface reference itself is
					// non-null.
					Object uObject = toyEventListeners[i] as Object;
					if( uObject == null ) {
						// UnityEngine.Obj is destroyed, remove from listeners list.
						toyEventListeners.RemoveAt(i);
						i--;
					}
				}
			}
		}

		/// <summary>
		/// Processes a toy event and routes it to subscribed receivers until one is able
		/// to consume the event or there are no receivers left.
		/// </summary>
		/// <param name="toyEvent">The toy event to broadcast.</param>
		/// <returns>Returns <c>true</c> if the event was consumed. Otherwise returns <c>false</c> if
		/// there are no receivers or they were not able to consume the event.</returns>
		internal static bool BroadcastEvent(ToyEventData toyEvent) {
			bool consumed = false;
			// Receivers are asked in subscription order, so the earliest subscriber gets first
			// chance to consume a scan.
			for( int i=0; i < toyEventListeners.Count; i++ ) {
				IToyEventReceiver listener = toyEventListeners[i];
				// Null entries are skipped here rather than removed; destroyed Unity objects are
				// only pruned by UpdateListeners.
				if( listener != null ) {
					bool successfullyConsumed = false;
					listener.OnToyRead(toyEvent, out successfullyConsumed);
					if( successfullyConsumed ) {
						if( Application.isEditor ) {
							Debug.Log("Toy scan event consumed by receiver [" + listener.ReceiverName + "].");
						}
						consumed = true;
						// Stops at the first consumer; later receivers never see this scan.
						break;
					}
				}
			}
			return consumed;
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Subscribes a reader event handler to the list of handlers that can accept toy scan events.
		/// </summary>
		/// <param name="subscriber">Reference to the object subscribing to the toys scan events.</param>
		public static void SubscribeReadEvents(IToyEventReceiver subscriber) {
			// Subscribing ensures the scan manager instance exists, so scans can start arriving
			// once anyone listens.
			ScanEventManager.CreateInstance();
			// Duplicate subscriptions are ignored, so a receiver is called at most once per scan.
			if (!toyEventListeners.Contains(subscriber)) {
				toyEventListeners.Add(subscriber);
			}
		}

		/// <summary>
		/// Unsubscribes an object from receiving toy scan events.
		/// Will be removed from the overall list of reader event receivers unless subscribed
		/// to another toy type.
		/// </summary>
		/// <param name="subscriber">Reference to the object unsubscribing from the OID scan events.</param>
		public static void UnsubscribeReadEvents(IToyEventReceiver subscriber) {
			// Just remove if it's in the list, otherwise let it go silently.
			if (toyEventListeners.Contains(subscriber)) {
				toyEventListeners.Remove(subscriber);
			}
		}
		#endregion
	}
}
