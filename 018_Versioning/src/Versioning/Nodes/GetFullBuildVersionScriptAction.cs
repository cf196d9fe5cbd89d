using CytaZa;
using UnityEngine;

namespace Versioning.Nodes
{
    /// <summary>
    /// Outputs the four-part version string from VersionInfo and finishes at once.
    /// </summary>
    [ScriptNode("Actions/Versioning/Get Full BuildVersion", "Returns the full build version string (format: X.X.X.X).")]
    sealed class GetFullBuildVersionScriptAction : ScriptAction
    {
        [ScriptPort("fullBuildVersion", "The full build version string.")]
        OutputPort<string> fullBuildVersion = new OutputPort<string>();

        protected override void OnExecuted()
        {
            fullBuildVersion.Value = VersionInfo.FullBuildVersion;
            SetAsDone();
        }
    }
}
