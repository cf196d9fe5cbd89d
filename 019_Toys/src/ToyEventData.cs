using Android.NDK;

namespace Toys {
	/// <summary>
	/// <see cref="ToyEventData"/> data container class represents the primitive toy scan event
	/// that interops with subscribed receivers. It also holds critical information that helps
	/// Toys Manager figure out which type of hardware scan triggered the event. That information
	/// is stored in with the <see cref="ToyEventData.sourceType"/> member variable and the <see cref="ToyEventData.source"/>
	/// member variable which references the actual <see cref="Toys.OIDInterface"/> that generated the event.
	/// 
	/// This object also holds the <see cref="Toys.ToyType"/> that of the toy that was actually scanned.
	/// Managers and receivers can use this information to route the event to the appropriate logical handler.
	/// </summary>
	public class ToyEventData : BaseEventData {
		/// <summary>
		/// Caches which <see cref="Toys.ToyScanSources"/> caused the scan event.
		/// Used for analytics / debugging purposes.
		/// </summary>
		public ToyScanSources sourceType;
		
		/// <summary>
		/// Reference to the <see cref="Toys.OIDInterface"/> that generated the scan event.
		/// Used for analytics / debugging purposes.
		/// </summary>
		public ToysInterface source;
		
		/// <summary>
		/// The <see cref="Toys.ToyType"/> that was detected / scanned.
		/// This is what receivers will use to determine how to handle the event.
		/// </summary>
		public ToyType toyType;
	}
}
