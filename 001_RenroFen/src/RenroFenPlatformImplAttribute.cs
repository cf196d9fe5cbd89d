/*
 * Marks a class with the Unity runtime platforms it implements; SupportsPlatform answers whether a
 * given platform is listed.
 */
using System;
using UnityEngine;

namespace RenroFen
{
    sealed class RenroFenPlatformImplAttribute : Attribute
    {
        readonly RuntimePlatform[] platforms;

        public RuntimePlatform[] Platforms
        {
            get { return platforms; }
        }

        public RenroFenPlatformImplAttribute(RuntimePlatform platform) :
            this(new[] { platform })
        {
        }

        public RenroFenPlatformImplAttribute(RuntimePlatform platform1, RuntimePlatform platform2) :
            this(new[] { platform1, platform2 })
        {
        }

        public RenroFenPlatformImplAttribute(RuntimePlatform platform1, RuntimePlatform platform2, RuntimePlatform platform3) :
            this(new[] { platform1, platform2, platform3 })
        {
        }

        /// <summary>
        /// The fixed-count constructors all forward here; the array is stored as passed, and
        /// calling with no arguments gives an empty list that matches no platform.
        /// </summary>
        public RenroFenPlatformImplAttribute(params RuntimePlatform[] platforms)
        {
            this.platforms = platforms;
        }

        /// <summary>
        /// Linear scan that returns on the first match.
        /// </summary>
        public bool SupportsPlatform(RuntimePlatform platform)
        {
            for (int i = 0; i < platforms.Length; ++i)
            {
                if (platforms[i] == platform)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
