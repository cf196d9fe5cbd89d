/*
 * Exposes build version details as static read-only properties, filled once by the static
 * constructor from the VersionData resource. Missing values fall back to zeros, and the three-part
 * and two-part versions are derived from whichever version string is present.
 */
using System;
using UnityEngine;

namespace Versioning
{
    public static class VersionInfo
    {
        public const string VersionDataFileName = "Version";
        public const string VersionDataPath = "SolvoVex/Version";

        static string fullBuildVersion = "0.0.0.0";
        static string buildVersion = "0.0.0";
        static string shortBuildVersion = "0.0";
        static int androidVersionCode;
        static int svnRevision;
        static int cloudBuildNumber;

        static VersionInfo()
        {
            GetVersionInfo();
        }

        public static string FullBuildVersion { get { return fullBuildVersion; } }

        public static string BuildVersion { get { return buildVersion; } }

        public static string ShortBuildVersion { get { return shortBuildVersion; } }

        public static int AndroidVersionCode { get { return androidVersionCode; } }

        public static int SVNRevision { get { return svnRevision; } }

        /// <summary>
        /// True only for a positive number, so the default 0 and a stored -1 both read as not built
        /// with CloudBuild.
        /// </summary>
        public static bool IsBuiltWithCloudBuild { get { return cloudBuildNumber > 0; } }

        public static int CloudBuildNumber { get { return cloudBuildNumber; } }

        /// <summary>
        /// Read from the running engine each time, not from the resource.
        /// </summary>
        public static string UnityVersion { get { return Application.unityVersion; } }

        static void GetVersionInfo()
        {
            VersionData data = Resources.Load<VersionData>(VersionDataPath);

            if (data != null)
            {
                fullBuildVersion = data.FullBuildVersion;
                buildVersion = data.ShortBuildVersion;

                if (string.IsNullOrEmpty(fullBuildVersion))
                {
                    if (!string.IsNullOrEmpty(buildVersion))
                    {
                        fullBuildVersion = buildVersion;
                    }
                    else
                    {
                        fullBuildVersion = "0.0.0.0";
                        buildVersion = "0.0.0";
                    }
                }
                else if (string.IsNullOrEmpty(buildVersion))
                {
                    buildVersion = GetShortVersionString(fullBuildVersion, 3);
                }

                // The short version is the first two parts of the build version, e.g. 1.2.3 gives
                // 1.2.
                shortBuildVersion = GetShortVersionString(buildVersion, 2);
                androidVersionCode = data.AndroidVersionCode;
                svnRevision = data.SVNRevision;
                cloudBuildNumber = data.CloudBuildNumber;
            }
            else
            {
                fullBuildVersion = "0.0.0.0";
                buildVersion = "0.0.0";
                shortBuildVersion = "0.0";
                androidVersionCode = 0;
                svnRevision = 0;
                cloudBuildNumber = 0;
            }
        }

        static string GetShortVersionString(string versionStr, int count)
        {
            if (string.IsNullOrEmpty(versionStr))
            {
                return "0.0";
            }

            try
            {
                // System.Version throws when the string does not parse, such as a single number or
                // plain text, or when count exceeds the parsed parts, e.g. 1.2 with count 3;
                // either case falls back to zeros of the requested length, here 0.0.0.
                Version version = new Version(versionStr);
                return version.ToString(count);
            }
            catch
            {
                try
                {
                    return new Version("0.0.0.0").ToString(count);
                }
                catch
                {
                    return count > 2 ? "0.0.0" : "0.0";
                }
            }
        }
    }
}
