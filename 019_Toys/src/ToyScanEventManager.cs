using System;
using System.Collections.Generic;

namespace Toys {
	/// <summary>
	/// Interface that defines what methods and properties are needed to accept
	/// OID toy scan events.
	/// </summary>
	public interface IOIDEventReceiver {
		/// <summary>
		/// Returns the type name of the current receiver. This is used for error
		/// messaging / debugging purposes only. Nothing about the functional
		/// behavior of the receiver depends on this value.
		/// </summary>
		string ReceiverName { get; }

		/// <summary>
		/// Called when a <see cref="ToyOIDData"/> is initially scanned. The sub-structure of
		/// this <see cref="ToyOIDData"/> object is now fully populated with OID information.
		/// This is an early event that allows receivers to process the raw OID information
		/// before it gets mapped to specific hardware implementations.
		/// </summary>
		/// <param name="oidData">The data structure of the just-scanned <see cref="ToyOIDData"/>.</param>
		/// <param name="consumeEvent">
		/// Receiver must set this value to <c>true</c> when the OID should not be passed to subsequent receivers.
		/// Set the value to <c>false</c> when the <see cref="ToyOIDData"/> can be passed to subsequent receivers.
		/// </param>
		void OnOIDScanned(OIDEventData oidData, out bool consumeEvent);

		/// <summary>
		/// Called when a valid OID mapping was found and now we know which
		/// ToyType is being scanned. The manager sends information about the mapped
		/// OID ID extracted from the structure of the OID so that listeners can
		/// easily route scans to the assigned <see cref="Toys.ToyType"/>.
		/// </summary>
		/// <param name="mappedID">Extracted identifier related to the <see cref="ToyOIDData"/> that corresponds to a ToyType.</param>
		/// <param name="consumeEvent">
		/// Receiver must set this value to <c>true</c> when the OID should not be passed to subsequent receivers.
		/// Set the value to <c>false</c> when the <see cref="ToyOIDData"/> can be passed to subsequent receivers.
		/// </param>
		void OnMappedOIDScan(uint mappedID, out bool consumeEvent);
	}

	/// <summary>
	/// The ToyScanEventManager static class maintains the list of OID toy event listeners
	/// also known as the receiver list. It is this object that is responsible for broadcasting
	/// and routing toy scans to the various subscribed receivers.
	/// </summary>
	public static class ToyScanEventManager {
		// Store references to the listeners that can receive OID scan events.
		static List<IOIDEventReceiver> listeners = new List<IOIDEventReceiver>();
		
		#region Internal Methods
		/// <summary>
		/// Processes an initial OID scan and broadcasts that event to subscribed objects until
		/// one is able to consume the event (or all have been notified). This method will also trigger
		/// a mapping event to notifiy any receivers that they need to handle a mapped OID.
		/// </summary>
		/// <param name="scanEvent">The toy event to broadcast.</param>
		/// <returns>Returns <c>true</c> if the event was consumed. Otherwise returns <c>false</c> if
		/// there are no receivers or they were not able to consume the event.</returns>
		internal static bool BroadcastEvent(OIDEventData scanEvent) {
			bool consumed = false;
			for( int i=0; i < listeners.Count; i++ ) {
				// Only null entries are skipped.
				IOIDEventReceiver listener = listeners[i];
				if( listener != null ) {
					bool exclusive = false;
					listener.OnOIDScanned(scanEvent, out exclusive);
					if( exclusive ) {
						consumed = true;
						break;
					}
				}
			}
			// The mapped broadcast runs even if a receiver consumed the raw scan, and its result
			// does not change the return value.
			uint mappedID;
			if( OIDScanEventManager.GetMappedID(scanEvent.type, scanEvent.oid, out mappedID) ) {
				// The mapped ID is sent to OnMappedOIDScan.
				BroadcastEvent( mappedID );
			}
			
			return consumed;
		}

		/// <summary>
		/// Broadcasts a mapped OID event to subscribed objects until one is
		/// able to consume the event.
		/// </summary>
		/// <param name="mappedOID">Mapped OID identifier information to broadcast to listeners.</param>
		/// <returns>Returns <c>true</c> if the event was consumed. Otherwise returns <c>false</c> if
		/// there are no receivers or they were not able to consume the event.</returns>
		internal static bool BroadcastEvent(uint mappedOID) {
			bool consumed = false;
			// Same first-consumer-wins order as the raw broadcast, but mapped IDs go to
			// OnMappedOIDScan.
			for( int i=0; i < listeners.Count; i++ ) {
				IOIDEventReceiver listener = listeners[i];
				if( listener != null ) {
					bool exclusive = false;
					listener.OnMappedOIDScan(mappedOID, out exclusive);
					if( exclusive ) {
						consumed = true;
						break;
					}
				}
			}
			return consumed;
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Subscribes a reader event handler to the list of handlers that can accept OID toy scan events.
		/// </summary>
		/// <param name="subscriber">Reference to the object subscribing to the toys scan events.</param>
		public static void Subscribe(IOIDEventReceiver subscriber) {
			// Like ToyEventManager, subscribing makes sure the scan manager instance exists.
			ScanEventManager.CreateInstance();
            // Duplicate subscriptions are ignored, so each receiver is notified once per event.
            if (!listeners.Contains(subscriber)) {
                listeners.Add(subscriber);
            }
		}

		/// <summary>
		/// Unsubscribes an object from receiving OID toy scan events.
		/// Will be removed from the overall list of reader event receivers unless subscribed
		/// to another toy type.
		/// </summary>
		/// <param name="subscriber">Reference to the object unsubscribing from the OID scan events.</param>
		public static void Unsubscribe(IOIDEventReceiver subscriber) {
			// Just remove if it's in the list, otherwise let it go silently.
            if (listeners.Contains(subscriber)) {
                // A receiver subscribed to both managers stays in the other list; removal here
                // only affects OID events.
                listeners.Remove(subscriber);
            }
		}
		#endregion
	}
}
