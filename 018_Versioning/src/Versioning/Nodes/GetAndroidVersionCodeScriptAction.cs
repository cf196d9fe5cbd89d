/*
 * Script node that writes VersionInfo.AndroidVersionCode to its versionCode output and completes
 * immediately; the value is 0 whenever the Version resource was not found.
 */
using CytaZa;
using UnityEngine;

namespace Versioning.Nodes
{
    [ScriptNode("Actions/Versioning/Get Android VersionCode", "Returns the Android version code. Returns 0 when not available, like on all other platforms but Android.")]
    sealed class GetAndroidVersionCodeScriptAction : ScriptAction
    {
        [ScriptPort("versionCode", "The Android version code.")]
        OutputPort<int> versionCode = new OutputPort<int>();

        protected override void OnExecuted()
        {
            versionCode.Value = VersionInfo.AndroidVersionCode;
            SetAsDone();
        }
    }
}
