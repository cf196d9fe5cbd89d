using System;

namespace RenroFen
{
    /// <summary>
    /// Version information for this asset/plugin.
    /// </summary>
    public static class RenroFenVersion
    {
        /// <summary>
        /// Version parses this string, so it must stay in dotted numeric form.
        /// </summary>
        public const string VersionString = "1.0.6";
        public static readonly Version Version = new Version(VersionString);
    }
}
