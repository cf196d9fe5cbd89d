/*
 * Script node that writes VersionInfo.ShortBuildVersion, the first two parts of the build version
 * such as 1.2, to its output and completes at once.
 */
using CytaZa;
using UnityEngine;

namespace Versioning.Nodes
{
    [ScriptNode("Actions/Versioning/Get Short BuildVersion", "Returns the short build version string (format: X.X).")]
    sealed class GetShortBuildVersionScriptAction : ScriptAction
    {
        [ScriptPort("shortBuildVersion", "The short build version string.")]
        OutputPort<string> shortBuildVersion = new OutputPort<string>();

        protected override void OnExecuted()
        {
            shortBuildVersion.Value = VersionInfo.ShortBuildVersion;
            SetAsDone();
        }
    }
}
