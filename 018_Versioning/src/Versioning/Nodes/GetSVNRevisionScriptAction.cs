/*
 * Script node that writes VersionInfo.SVNRevision to its output and completes immediately; the
 * value is 0 when the Version resource could not be loaded.
 */
using CytaZa;
using UnityEngine;

namespace Versioning.Nodes
{
    [ScriptNode("Actions/Versioning/Get SVN Revision", "Returns the SVN Revision ID for this build. Returns 0 when not available, or -1 when there was an error detecting when building.")]
    sealed class GetSVNRevisionScriptAction : ScriptAction
    {
        [ScriptPort("svnRevision", "The SVN Revision ID.")]
        OutputPort<int> svnRevision = new OutputPort<int>();

        protected override void OnExecuted()
        {
            svnRevision.Value = VersionInfo.SVNRevision;
            SetAsDone();
        }
    }
}
