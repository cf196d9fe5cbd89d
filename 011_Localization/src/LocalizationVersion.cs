/*
 * Exposes the library version as a string constant and as a parsed System.Version.
 */
using System;

namespace Localization
{
	public static class LocalizationVersion
	{
        public const string VersionString = "0.2.2";
		
		public static readonly Version Version = new Version(VersionString);
	}
}
