/*
 * Branch node that takes the true path only when the stored CloudBuild number is above zero, so 0
 * and -1 both take the false path.
 */
using CytaZa;

namespace Versioning.Nodes
{
    [ScriptNode("Actions/Versioning/Is Built With CloudBuild", "A branch for checking whether the game was built with CloudBuild.")]
    sealed class IsBuiltWithCloudBuildScriptAction : BranchScriptAction
    {
        protected override void OnExecuted()
        {
            if (VersionInfo.IsBuiltWithCloudBuild)
            {
                ExecuteOnTrue();
            }
            else
            {
                ExecuteOnFalse();
            }
        }
    }
}
