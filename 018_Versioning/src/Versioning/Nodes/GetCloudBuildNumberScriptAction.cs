/*
 * Script node that writes VersionInfo.CloudBuildNumber to its output and completes immediately;
 * the value is 0 when the Version resource is missing, and otherwise whatever the resource stored.
 */
using CytaZa;
using UnityEngine;

namespace Versioning.Nodes
{
    [ScriptNode("Actions/Versioning/Get CloudBuild BuildNumber", "Returns the build number from CloudBuild for this build. Returns 0 when not available, or -1 when there was an error detecting when building.")]
    sealed class GetCloudBuildNumberScriptAction : ScriptAction
    {
        [ScriptPort("buildNumber", "The build number from CloudBuild.")]
        OutputPort<int> buildNumber = new OutputPort<int>();

        protected override void OnExecuted()
        {
            buildNumber.Value = VersionInfo.CloudBuildNumber;
            SetAsDone();
        }
    }
}
