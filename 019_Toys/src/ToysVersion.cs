using System;

namespace Toys {
	/// <summary>
	/// The version number of the toys API is stored here.
	/// It is displayed for informational purposes.
	/// </summary>
	public static class ToysVersion {
		/// <summary>
		/// A human reading string that is in [major].[minor].[revision] format. This can be
		/// used for reporting purposes.
		/// </summary>
		public const string VersionString = "0.2.1";

		/// <summary>
		/// Read-only version number object.
		/// </summary>
		public static readonly Version Version = new Version( VersionString );
	}
}
