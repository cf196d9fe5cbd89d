using System;
using UnityEngine;

namespace CytaZa
{
    /// <summary>
    /// Implemented for the top level types that can be created (e.g. blueprint classes)
    /// </summary>
    public interface IScriptVariable : IHierarchyItem
    {
        /// <summary>
        /// Name is the identity; NiceName is only for display in the UI.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Namespace to make the in UI easier to create
        /// </summary>
        string NiceName { get; set; }

        /// <summary>
        /// This is the 'user chosen' folder path to put this instance
        /// </summary>
        string Path { get; set; }

        string FullPath { get; }        

        string TooltipText { get; set; }

        /// <summary>
        /// If false, it is variable declared on a blueprint / shared memory between scripts of similiar type
        /// </summary>
        bool IsGlobal { get; }

        /// <summary>
        /// If true, it is a variable declared inside of a script
        /// </summary>
        bool IsLocal { get; }

        /// <summary>
        /// Whether to allow it to be visible only, or also editable in the inspector
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// IsPublic is settable while IsPrivate is read-only, so IsPrivate is expected to follow
        /// from it.
        /// </summary>
        bool IsPublic { get; set; }

        bool IsPrivate { get; }

        /// <summary>
        /// ScriptWriter serializes variables against a library scope, so changing Library can
        /// change how a variable is written.
        /// </summary>
        ScriptLibrary Library { get; set; }

        string LibraryPath { get; }

        /// <summary>
        /// Prevents casting errors during the casting process
        /// </summary>
        System.Type InputType { get; }

        /// <summary>
        /// Used in the uinode process
        /// </summary>
        object GetValue();

        /// <summary>
        /// The value should match InputType; what happens on a mismatch is up to the
        /// implementation.
        /// </summary>
        void SetValue(object value);

        /// <summary>
        /// Used in the inspector by generic objects. Should return version with style tags
        /// e.g. `<b>colored<b>` Since it won't parse or show unless the window is changed...
        /// Needs to be called in execute though, so we don't lose the color...
        /// </summary>
        string GetValueString();

        /// <summary>
        /// Give it a deep copy, so there is zero pass-by-reference pointer errors
        /// </summary>
        IScriptVariable CreateCopy();
    }
}
