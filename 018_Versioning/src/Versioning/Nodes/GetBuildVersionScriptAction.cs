/*
 * Script node that writes VersionInfo.BuildVersion, the three-part version such as 1.2.3, to its
 * output and completes immediately without waiting.
 */
using CytaZa;
using UnityEngine;

namespace Versioning.Nodes
{
    [ScriptNode("Actions/Versioning/Get BuildVersion", "Returns the build version string (format: X.X.X).")]
    sealed class GetBuildVersionScriptAction : ScriptAction
    {
        [ScriptPort("buildVersion", "The build version string.")]
        OutputPort<string> buildVersion = new OutputPort<string>();

        protected override void OnExecuted()
        {
            buildVersion.Value = VersionInfo.BuildVersion;
            SetAsDone();
        }
    }
}
