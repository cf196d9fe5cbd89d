using Android.NDK;

namespace Toys {
	/// <summary>
	/// The <c>ToyRFIDData</c> class encapsulates all related information about a stock toy's RFID
	/// object identifier (OID). It also contains information about the type of OID scan
	/// and types associated with the <see cref="Toys.ToysAndroidNative"/> toy reader library.
	/// </summary>
	public class OIDEventData : BaseEventData {
		/// <summary>
		/// Source for the current raw OID. Could be from RFID, NFC or other means.
		/// </summary>
		public ToyScanSources sourceType;

		/// <summary>
		/// The OID Scan type tells us which kind of toy implementation strategy to
		/// use to read and process the information contained inside <see cref="Toys.OIDEventData"/>.y scanning the various toys available. Some toys have
		/// similar codes but don't work correctly across implementation schemes.
		/// For example, the action button toys are very similar in both Bakugan and Toy
		/// Classic products, but their function is totally different. OID scan types
		/// tell us how to route that information to accomodate for such incompatabilities.
		/// </summary>
		public OIDTypes oidType;

		/// <summary>
		/// Full 64-bit representation of the OID, unparsed.
		/// </summary>
		public ulong id;

		/// <summary>
		/// Reference to the <see cref="Toys.ToysInterface"/> that generated the scan event.
		/// Used for analytics / debugging purposes.
		/// This is also used to find the cached OID after it gets mapped. This is required to
		/// make sure we match up the correct OIDEventData with IDs from the mapped set.
		/// </summary>
		public ToysInterface source;
		
		// Set to true when mapping is correct and we can access mapped OID ID for Toy.
		private bool isMapped;
		
		// Mapped OID scan result.
		internal OIDEventData mappedOID;

		/// <summary>
		/// Gets a boolean that indicates whether a particular <see cref="Toys.ToysInterface"/>
		/// successfully mapped the OID.
		/// </summary>
		/// <value><c>true</c> if is mapped; otherwise, <c>false</c>.</value>
		public bool IsMapped {get{ return isMapped; } }
		
		/// <summary>
		/// Sets the mapped OID identifier. This is the value that can be used to check which type of
		/// <see cref="Toys.ToyType"/> the OID refers to.
		/// </summary>
		/// <value>The mapped OID.</value>
		public uint MappedOID {
			set {
				// Makes a shallow copy of this event, so the copy shares source and all other
				// fields as they are at this moment.
				mappedOID = this.MemberwiseClone() as OIDEventData;
				// The 32-bit mapped value replaces the full 64-bit id on the copy only; the
				// original id is kept.
				mappedOID.id = value;
				// The flag is set only on this object. The copy was made earlier, so it normally
				// carries the old flag, and setting the value again replaces the copy.
				isMapped = true;
			}
		}
	}
}
