/*
 * Holds the library version as a constant string and a parsed Version.
 */
using System;

namespace CytaZa
{
    public static class CytaZaVersion
    {
        public const string VersionString = "0.14.5";
        public const string VersionExtra = null;
        /// <summary>
        /// Parsed from VersionString when the class is initialized, giving major 0, minor 14, build
        /// 5.
        /// </summary>
        public static readonly Version Version = new Version(VersionString);
    }
}
