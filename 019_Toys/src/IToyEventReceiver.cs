namespace Toys {
    /// <summary>
    /// Interface <see cref="Toys.IToyEventReceiver"/> that defines the method(s) that
	/// subscribers of toy scan events must implement. Once subscribed using the
	/// <see cref="Toys.ToyEventManager.SubscribeReadEvents"/> event, any objects implementing
	/// this interface will receive all notifications about new toy scan events.
	/// 
	/// NOTE: Only subscribe once to the toy event manager. If an object implements this
	/// interface *and* it subscribes multiple times, it will receive multiple events.
    /// </summary>
    public interface IToyEventReceiver {
		/// <summary>
		/// Returns the type name of the current receiver. This is used for error
		/// messaging / debugging purposes only. Nothing about the functional 
		/// behavior of the receiver depends on this value.
		/// </summary>
        string ReceiverName { get; }

		/// <summary>
		/// Called when a <see cref="Toys.ToyEventData"/> is initially scanned. The sub-structure of
		/// the pointed-to <see cref="Toys.ToyEventData"/> object is now fully populated with OID information.
		/// It also contains the appropraite <see cref="Toys.ToyType"/> so that the event can be routed accordingly.
		/// </summary>
		/// <param name="toyData">The data structure <see cref="Toys.ToyEventData"/>of the just-scanned toy.</param>
		/// <param name="consumeEvent">
		/// Receiver must set this value to <c>true</c> when the toy scan should not be passed to subsequent receivers.
		/// Set the value to <c>false</c> when the <see cref="Toys.ToyEventData"/> can be passed to subsequent receivers.
		/// </param>
        void OnToyRead(ToyEventData toyData, out bool consumeEvent);
    }
}
