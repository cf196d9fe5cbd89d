namespace Toys {
	/// <summary>
	/// The OIDTypes enumerant determines how the toy replica's OID should be mapped to
	/// a particular toy's scanned behavior. Each different toy manufacturer's OID structure
	/// will need to change and handled slightly differently.
	/// </summary>
	public enum OIDTypes {
		/// <summary>
		/// These names match RalvonexPen and GolemArcana in ToyScanSources, but the two enums are
		/// separate types.
		/// </summary>
		RalvonexPen,
		GolemArcana
	}
}
