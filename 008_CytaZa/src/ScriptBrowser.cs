/*
 * Serializable holder for a single script text asset reference.
 */
using System;
using UnityEngine;

namespace CytaZa {
    [Serializable]
    public class ScriptBrowser {
        public TextAsset scriptAsset;
    }
}
