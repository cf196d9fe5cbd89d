using System;

namespace CalmCentral
{
    /// <summary>
    /// Represents the version of this library.
    /// </summary>
    public static class CalmCentralVersion {
        /// <summary>
        /// The version string.
        /// </summary>
        public const string VersionString = @"0.1.1";
        /// <summary>
        /// The object representing the version of this library.
        /// </summary>
        public static readonly Version Version = new Version(VersionString);
    }
}
