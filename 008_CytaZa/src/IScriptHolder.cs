using UnityEngine;

namespace CytaZa
{
    public interface IScriptHolder
    {
        /// <summary>
        /// Whether the held script should run at all.
        /// </summary>
        bool ScriptActive { get; }

        /// <summary>
        /// Always returns valid (as long as the context menu is valid) ScriptGuid.
        /// </summary>
        System.Guid ScriptGuid { get; }

        /// <summary>
        /// To prevent discrepancies in updateing, we make the scriptasset and script the same types
        /// </summary>
        Script Script { get; }

        /// <summary>
        /// Gets the basic asset, which is what the property should be initilized to
        /// </summary>
        TextAsset ScriptAsset { get; }

        /// <summary>
        /// Returns a unique instance name of this script.
        /// Null if 'Instance' is not registered
        /// </summary>
        string InstanceName { get; }

        /// <summary>
        /// Returns an instance from the RuntimeParser, from the character script file.
        /// Calling more than once will return a new instance each time.
        /// Creates a copy of the Script - you must use 'Instance', if you want to do performance `additive`...
        /// It will also work with DictionaryVariables, creating deep copies rather than pointers.
        /// </summary>
        Script GetTempScript();

        /// <summary>
        /// This resumes a process that needs to be called every frame, but e.g. is paused
        /// </summary>
        void MarkShouldContinue();
    }
}
