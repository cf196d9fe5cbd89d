/*
 * ScriptableObject asset holding build metadata as serialized fields, each exposed through a plain
 * get/set property. VersionInfo loads it from Resources at SolvoVex/Version and reads its values
 * once.
 */
using UnityEngine;

namespace Versioning
{
    public sealed class VersionData : ScriptableObject
    {
        [SerializeField]
        int androidVersionCode;

        [SerializeField]
        int svnRevision;

        [SerializeField]
        int cloudBuildNumber;

        [SerializeField]
        string fullBuildVersion = "0.0.0.0";

        /// <summary>
        /// Holds a three-part version by default; VersionInfo uses it as BuildVersion and derives
        /// its own two-part ShortBuildVersion from it.
        /// </summary>
        [SerializeField]
        string shortBuildVersion = "0.0.0";

        public string FullBuildVersion
        {
            get { return fullBuildVersion; }
            set { fullBuildVersion = value; }
        }

        public string ShortBuildVersion
        {
            get { return shortBuildVersion; }
            set { shortBuildVersion = value; }
        }

        public int AndroidVersionCode
        {
            get { return androidVersionCode; }
            set { androidVersionCode = value; }
        }

        public int SVNRevision
        {
            get { return svnRevision; }
            set { svnRevision = value; }
        }

        public int CloudBuildNumber
        {
            get { return cloudBuildNumber; }
            set { cloudBuildNumber = value; }
        }
    }
}
