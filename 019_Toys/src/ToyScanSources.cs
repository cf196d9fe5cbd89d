namespace Toys {
	/// <summary>
	/// Enumerated list of the hardware sources that can produce a toy scan event.
	/// </summary>
	public enum ToyScanSources {
		/// <summary>
		/// Pen and NFC sources share the Ralvonex prefix but are separate values.
		/// </summary>
		RalvonexNFCv1,
		RalvonexNFCv2,
		RalvonexPen,
		GolemArcana
	}
}
