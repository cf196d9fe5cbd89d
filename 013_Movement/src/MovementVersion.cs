using System;

namespace Movement
{
	/// <summary>
	/// Movement version class.
	/// </summary>
	public static class MovementVersion 
	{
		//constants
		/// <summary>
		/// Version string.
		/// </summary>
		public const string VersionString = "0.5.2";

		/// <summary>
		/// Movement version.
		/// </summary>
		/// <value>Version</value>
		public static readonly Version Version = new Version(VersionString);
	}
}
