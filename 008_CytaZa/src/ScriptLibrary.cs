/*
 * Holds the named variables and functions of one library, either owned by a Script or standing
 * alone, and keeps each dictionary mirrored in a folder tree keyed by slash-separated paths. Names
 * qualified as "key.name" are resolved to another library through a "[n]" index into the ordered
 * dependency GUID list, the library's own name, or an editor lookup by name. Parse reads a
 * line-based text format: it collects dependency GUIDs and variables, and stores each function
 * body as raw text. PostParse then parses those bodies and resolves library links, either at once
 * or later when preload is requested. Serialize writes the same format back. Edits mark the
 * library and its parent script modified, and reference counting and dispose events track its
 * lifetime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CytaZa
{
    /// <summary> A library/module script, which contains functions and variables that can be reused in several other scripts.
    /// <br/> NOTE: Can be loaded and used without being tied to the ScriptManager. </summary>
	public sealed class ScriptLibrary : IDisposable
    {
        /// <summary> Unique ID used for referencing libraries. </summary>
        private System.Guid libGuid = System.Guid.Empty;

        /// <summary>
        /// Null for libraries built with the public constructor; IsEditorLib, SourcePath and
        /// dependency error messages fall back to the library's own data in that case.
        /// </summary>
        private readonly Script parentScript;

        /// <summary>
        /// Keys are the plain, unqualified names, so names are unique within one library;
        /// CreateVariable, CreateFunction and Parse refuse or skip a name that already exists.
        /// </summary>
        private Dictionary<string, IScriptVariable> variables = new Dictionary<string, IScriptVariable>();
        private Dictionary<string, ScriptFunction> functions = new Dictionary<string, ScriptFunction>();

        /// <summary>
        /// Folder trees that group the same objects by path; Create, Remove and Move update the
        /// dictionary and the tree together.
        /// </summary>
        private VariableScriptFolder variableRoot = new VariableScriptFolder();
        private FunctionScriptFolder functionRoot = new FunctionScriptFolder();

        /// <summary>
        /// Kept free of duplicates by AddInstancedFunction's Contains check.
        /// </summary>
        private List<ScriptFunction> instancedFunctions = new List<ScriptFunction>();
        /// <summary>
        /// Order matters: a "[n]" key in a qualified name indexes this list, and Serialize writes
        /// it in list order, so indices stay the same after a save and reload.
        /// </summary>
        private List<System.Guid> libraryDependencies = new List<System.Guid>();

        /// <summary>
        /// Blocks all edits and Serialize, and selects which ScriptManager lookup resolves
        /// dependencies (FindLibrary when set, FindEditorLibrary otherwise).
        /// </summary>
        private bool isReadOnly;
        /// <summary>
        /// Cleared by PostParse and by Serialize with unsetModified; SetModified only reports the
        /// change when this goes from false to true.
        /// </summary>
        private bool isModified;
        private readonly string libName;
        private bool isDisposed;
        /// <summary> Holds live reference to the TextAsset. Mostly used in the editor - expected to be null at runtime when imported from text. </summary>
        internal TextAsset internalAsset;

        // Only used for internally created libraries (i.e. not linked to scripts)
        private bool isEditorLib;

        // Used for preloading functions.
        private List<KeyValuePair<ScriptFunction, string>> preloadedFunctions;

        /// <summary>
        /// Changed only through AddRef and ReleaseRef; IsReferenced reads it.
        /// </summary>
        private int refCount;
        /// <summary>
        /// Stays MinValue until PostParse, Serialize or UpdateLoadDate sets it to the current UTC
        /// time.
        /// </summary>
        private System.DateTime loadDate = DateTime.MinValue;

        private event LibraryDelegate disposingInvoker;
        private event LibraryDelegate disposedInvoker;
        private event LibraryDelegate beforeParsingInvoker;
        private event LibraryDelegate afterParsingInvoker;

        public Script Script { get { return parentScript; } }
        public bool IsDisposed { get { return isDisposed; } }
        public bool IsReadOnly { get { return isReadOnly; } }
        /// <summary>
        /// The parent script's flag takes precedence over the field passed to the public
        /// constructor.
        /// </summary>
        public bool IsEditorLib { get { return parentScript == null ? isEditorLib : parentScript.IsEditorScript; } }
        public System.Guid Guid { get { return libGuid; } }
        /// <summary>
        /// A linked TextAsset's name overrides the constructor name; ToString and FindLibraryByKey
        /// still use libName.
        /// </summary>
        public string Name { get { return internalAsset == null ? libName : internalAsset.name; } }
        public string SourcePath { get { return parentScript == null ? Name : parentScript.SourcePath; } }
        /// <summary>
        /// In the editor, editing is also refused during play mode; in a player build only
        /// isReadOnly matters.
        /// </summary>
        public bool CanEdit { get { return !isReadOnly && (!Application.isEditor || !Application.isPlaying); } }
        /// <summary>
        /// A library with no linked TextAsset always reads as modified, for example one parsed from
        /// a plain TextReader or built in memory.
        /// </summary>
        public bool IsModified { get { return isModified || internalAsset == null; } }

        public int VariableCount { get { return variables.Count; } }
        public IEnumerable<IScriptVariable> Variables { get { return variables.Values; } }
        public IEnumerable<string> VariableNames { get { return variables.Keys; } }
        public VariableScriptFolder VariableRoot { get { return variableRoot; } }

        public int FunctionCount { get { return functions.Count; } }
        public IEnumerable<ScriptFunction> Functions { get { return functions.Values; } }
        public IEnumerable<string> FunctionNames { get { return functions.Keys; } }
        public FunctionScriptFolder FunctionRoot { get { return functionRoot; } }

        public IEnumerable<ScriptFunction> InstancedFunctions { get { return instancedFunctions; } }

        public IEnumerable<System.Guid> LibraryDependencyGUIDs { get { return libraryDependencies; } }

        /// <summary> Whether this library has been loaded as a dependency. </summary>
        public bool IsReferenced { get { return refCount > 0; } }
        /// <summary> The date that this library was loaded in UTC time. </summary>
        internal System.DateTime LoadDate { get { return loadDate; } }

        /// <summary> Invoked just before the library is disposed. </summary>
        public event LibraryDelegate Disposing { add { disposingInvoker += value; } remove { disposingInvoker -= value; } }
        /// <summary> Invoked when the library has been disposed. </summary>
        public event LibraryDelegate Disposed { add { disposedInvoker += value; } remove { disposedInvoker -= value; } }

        /// <summary> Invoked just before parsing, after previous library content has been cleaned. </summary>
        public event LibraryDelegate BeforeParsing { add { beforeParsingInvoker += value; } remove { beforeParsingInvoker -= value; } }
        /// <summary> Invoked just after parsing has completed. </summary>
        public event LibraryDelegate AfterParsing { add { afterParsingInvoker += value; } remove { afterParsingInvoker -= value; } }

        /// <summary> Invoked after ANY ScriptLibrary has been disposed. (When a script library is reimported in the editor, the older instance will get disposed) </summary>
        public static event LibraryDelegate LibraryDisposed { add { libraryDisposedInvoker += value; } remove { libraryDisposedInvoker -= value; } }
        /// <summary>
        /// Static, so one handler list is shared by every library instance and every Dispose call
        /// raises it.
        /// </summary>
        private static event LibraryDelegate libraryDisposedInvoker;

        /// <summary>
        /// Builds a standalone library with no parent script; the GUID may be Empty, in which case
        /// a read-only library reads it from the file during Parse.
        /// </summary>
        public ScriptLibrary(bool isReadOnly, bool isEditorLib, System.Guid libraryGuid, string libraryName)
        {
            parentScript = null;
            this.isReadOnly = isReadOnly;
            this.isEditorLib = isEditorLib;
            libGuid = libraryGuid;
            libName = libraryName;
        }

        /// <summary>
        /// parentScript must not be null, because its IsEditorScript flag is read here.
        /// </summary>
        internal ScriptLibrary(Script parentScript, bool isReadOnly, System.Guid libraryGuid, string libraryName)
        {
            this.parentScript = parentScript;
            this.isReadOnly = isReadOnly;
            this.isEditorLib = parentScript.IsEditorScript;
            libGuid = libraryGuid;
            libName = libraryName;
        }

        /// <summary>
        /// Disposing fires while variables and functions are still present, so handlers can inspect
        /// them. Variables are only detached from this library, not disposed, while functions are
        /// disposed. Dependencies and refCount are left as they are. The instance Disposed event
        /// fires before the static LibraryDisposed event.
        /// </summary>
        public void Dispose()
        {
            isDisposed = true;

            GC.SuppressFinalize(this);

            disposingInvoker?.Invoke(this);

            foreach (var kvp in variables)
                kvp.Value.Library = null;
            foreach (var kvp in functions)
                kvp.Value.Dispose();

            variables.Clear();
            functions.Clear();

            variableRoot.Clean();
            functionRoot.Clean();
            
            instancedFunctions.Clear();

            internalAsset = null;

            disposedInvoker?.Invoke(this);
            libraryDisposedInvoker?.Invoke(this);
        }

        /// <summary>
        /// The parent script and ScriptModifications hear about the first change only; further
        /// edits do nothing until PostParse or Serialize clears the flag.
        /// </summary>
        internal void SetModified()
        {
            if (!isModified)
            {
                isModified = true;

                if (parentScript != null)
                    parentScript.SetModified();
                ScriptModifications.OnModified(this);
            }
        }

        internal void UpdateLoadDate()
        {
            loadDate = System.DateTime.UtcNow;
        }

        /// <summary>
        /// A private variable that now belongs to another library can no longer be used from here,
        /// so this library's functions handle it as if it had been removed.
        /// </summary>
        internal void OnVariableChanged(IScriptVariable variable)
        {
            if (variable.IsPrivate && variable.Library != this)
            {
                OnVariableRemoved(variable);
            }
        }

        /// <summary>
        /// Forwards the removal to every function of this library so each can drop its own
        /// references.
        /// </summary>
        internal void OnVariableRemoved(IScriptVariable variable)
        {
            foreach (var kvp in functions)
            {
                kvp.Value.OnVariableRemoved(variable);
            }
        }

        /// <summary>
        /// The same rule as for variables: a private function owned by another library is handled
        /// as removed, and the method returns before the change notification.
        /// </summary>
        internal void OnFunctionChanged(ScriptFunction function)
        {
            if (function.IsPrivate && function.Library != this)
            {
                foreach (var kvp in functions)
                {
                    kvp.Value.OnFunctionRemoved(function);
                }
                return;
            }

            foreach (var kvp in functions)
            {
                kvp.Value.OnFunctionChanged(function);
            }
        }

        internal void OnRenamedFunction(ScriptFunction function)
        {
            foreach (var kvp in functions)
            {
                kvp.Value.OnRenamedFunction(function);
            }
        }

        internal void OnFunctionRemoved(ScriptFunction function)
        {
            foreach (var kvp in functions)
            {
                kvp.Value.OnFunctionRemoved(function);
            }
        }

        /// <summary>
        /// Only return, parameter and event nodes inside a function define its signature, so only
        /// edits to those rebuild the function's ports and report the function as updated.
        /// </summary>
        internal void OnEditedNode(ScriptNode node)
        {
            if (node.Stage.IsInsideFunction && (node is FuncReturnScriptAction || node is FuncParamScriptNode || node is FuncEventScriptAction))
            {
                ScriptFunction func = node.Stage.Function;
                func.UpdateFunctionPorts();
                ScriptModifications.UpdatedFunction(func);
            }
        }

        /// <summary>
        /// Passes the reimported library to every function so each can refresh its links to it.
        /// </summary>
        internal void OnLibraryReimport(ScriptLibrary library)
        {
            foreach (var kvp in functions)
            {
                kvp.Value.OnLibraryReimport(library);
            }
        }

        /// <summary>
        /// Needs every function body parsed first; PostParse calls it right after parsing them.
        /// </summary>
        internal void ResolveLibraryLinks()
        {
            foreach (var kvp in functions)
                kvp.Value.ResolveLibraryLinks();
        }

        /// <summary>
        /// Adds a function only if it isn't already in the list.
        /// </summary>
        internal void AddInstancedFunction(ScriptFunction func)
        {
            if (!instancedFunctions.Contains(func))
                instancedFunctions.Add(func);
        }

        internal void RemoveInstancedFunction(ScriptFunction func)
        {
            instancedFunctions.Remove(func);
        }

        internal void ClearLibraryDependencies()
        {
            libraryDependencies.Clear();
        }

        /// <summary>
        /// The list is cleared before the loop, so a null element throws from AddLibraryDependency
        /// and leaves only the entries added before it.
        /// </summary>
        internal void SetLibraryDependencies(IEnumerable<ScriptLibrary> libraries)
        {
            if (libraries == null)
                throw new ArgumentNullException("libraries");

            libraryDependencies.Clear();
            foreach (var lib in libraries)
                AddLibraryDependency(lib);
        }

        /// <summary>
        /// A GUID already in the list keeps its position, so existing "[n]" indices don't change.
        /// </summary>
        internal void AddLibraryDependency(ScriptLibrary library)
        {
            if (library == null)
                throw new ArgumentNullException("library");

            System.Guid libGuid = library.Guid;
            if (!libraryDependencies.Contains(libGuid))
                libraryDependencies.Add(libGuid);
        }

        /// <summary>
        /// Returns the position used in "[n]" keys, or -1 when the library's GUID isn't a
        /// dependency; the search is linear.
        /// </summary>
        internal int GetLibraryDependencyIndex(ScriptLibrary library)
        {
            if (library == null)
                throw new ArgumentNullException("library");

            System.Guid libGuid = library.Guid;
            for (int i = 0; i < libraryDependencies.Count; i++)
            {
                if (libraryDependencies[i] == libGuid)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary> Create a globally accessible variable which can be inspected in the editor unless it is private. </summary>
        /// <param name="variableName"> The name to assign the variable (required for referencing </param>
        /// <param name="isPublic">     Whether to make the variable globally accessible with the library's name as namespace (meaning that the library must have a unique name) </param>
        // NOTE: "inputType" is how the input works. "variableType" is what stored variables actually use.
        public ScriptVariable<T> CreateVariable<T>(string variablePath, string variableName, bool isPublic)
        {
            // The as-cast returns null when the non-generic overload returns null.
            return CreateVariable(typeof(T), variablePath, variableName, isPublic) as ScriptVariable<T>;
        }

        /// <summary> Create a globally accessible variable which can be inspected in the editor unless it is private. </summary>
        /// <param name="variableName"> The name to assign the variable (required for referencing </param>
        /// <param name="isPublic">     Whether to make the variable globally accessible with the library's name as namespace (meaning that the library must have a unique name) </param>
        // NOTE: "inputType" is how the input works. "variableType" is what stored variables actually use.
        public IScriptVariable CreateVariable(Type inputType, string variablePath, string variableName, bool isPublic)
        {
            // Returns null when editing is not allowed or when the name is already taken.
            if (!CanEdit)
                return null;

			if (!variables.ContainsKey(variableName))
			{
                // Splitting with RemoveEmptyEntries and rejoining normalizes the path, for example
                // "/AI//Combat/" becomes "AI/Combat".
                if (variablePath != null)
                {
                    var wordSplit = variablePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    variablePath = string.Join("/", wordSplit);
                }

                // A path such as "" or "///" normalizes to empty and is stored as null, which is
                // the root folder.
                if (variablePath != null && variablePath.Length == 0)
                    variablePath = null;

                // The variable's runtime type is ScriptVariable<inputType>, built by reflection;
                // for an int input it is ScriptVariable<int>.
                Type varType = typeof(ScriptVariable<>).MakeGenericType(inputType);
                IScriptVariable variable = Activator.CreateInstance(varType, variableName, variablePath, false) as IScriptVariable;
                variable.Library = this;
                variable.IsPublic = isPublic;
                variables.Add(variableName, variable);
                variableRoot.AddItem(variablePath, variable);

                // Marks the library modified only after the variable is in both the dictionary and
                // the folder tree.
                SetModified();

                return variable;
			}
			else
                return null;
		}
		
		/// <summary>
		/// Unknown names are ignored; a variable that is found is removed from the dictionary and
		/// the tree, then reported to ScriptModifications.
		/// </summary>
		public void RemoveVariable(string variableName)
		{
            if (!CanEdit)
                return;

            IScriptVariable var;
			if (variables.TryGetValue(variableName, out var))
			{
                variables.Remove(variableName);
                variableRoot.RemoveItemFromAny(var);
                ScriptModifications.RemoveVariable(var);

                SetModified();
            }
		}
		
		/// <summary>
		/// Uses isReadOnly rather than CanEdit, so renaming is still possible during play mode. An
		/// existing newName makes the call do nothing, and so does renaming to the same name, since
		/// that name is already a key. The variable is removed under its current Name, so it is
		/// expected to belong to this library.
		/// </summary>
		public void RenameVariable(IScriptVariable variable, string newName)
		{
            if (isReadOnly)
                return;

			if (!variables.ContainsKey(newName))
			{
				variables.Remove(variable.Name);
                variable.Name = newName;
				variables.Add(variable.Name, variable);
                SetModified();
			}
		}

        /// <summary>
        /// Like RenameVariable, this checks only isReadOnly.
        /// </summary>
        public void MoveVariable(IScriptVariable variable, string newPath)
        {
            if (isReadOnly)
                return;

            // Without RemoveEmptyEntries, splitting and rejoining returns the same string, so
            // "a//b" stays "a//b"; only an empty path is turned into null below.
            if (newPath != null)
            {
                var wordSplit = newPath.Split('/');
                newPath = string.Join("/", wordSplit);
            }

            if (newPath != null && newPath.Length == 0)
                newPath = null;

            // Removing and re-adding moves the variable to the folder for its new path.
            variableRoot.RemoveItemFromAny(variable);
            variable.Path = newPath;
            variableRoot.AddItem(newPath, variable);

            SetModified();
        }

        /// <summary> Whether a variable with this name exists. </summary>
        public bool VariableExists(string variableName)
        {
            // A null name counts as not existing.
            if (variableName == null)
                return false;

            // A name is split at its first dot: "Combat.Damage" looks up "Damage" in the library
            // found by the key "Combat". The rest of the name can hold further dots, which the
            // other library resolves itself.
            int seperatorIndex = variableName.IndexOf('.');
            if (seperatorIndex >= 0)
            {
                string libKey = variableName.Substring(0, seperatorIndex);
                variableName = variableName.Substring(seperatorIndex + 1);

                ScriptLibrary lib = FindLibraryByKey(libKey);
                // Unlike FindVariable, privacy isn't checked here, so a private variable in
                // another library still counts as existing.
                return lib != null && lib.VariableExists(variableName);
            }

            // An unqualified name is looked up only in this library.
            return variables.ContainsKey(variableName);
        }

		/// <summary>
		/// Works like VariableExists, but a private variable from another library is returned as
		/// null. For example, "[0].Speed" returns dependency 0's Speed only if that variable is
		/// public or belongs to this library.
		/// </summary>
		public IScriptVariable FindVariable(string variableName)
		{
            if (variableName == null)
                return null;

            int seperatorIndex = variableName.IndexOf('.');
            if (seperatorIndex >= 0)
            {
                string libKey = variableName.Substring(0, seperatorIndex);
                variableName = variableName.Substring(seperatorIndex + 1);

                ScriptLibrary lib = FindLibraryByKey(libKey);
                if (lib != null)
                {
                    var variable = lib.FindVariable(variableName);
                    if (variable != null)
                    {
                        // Check extra security for finding private variable in other library:
                        if (variable.IsPrivate && variable.Library != this)
                            variable = null;
                    }
                    // A key that names a library but has no match for the rest of the name also
                    // gives null.
                    return variable;
                }

                return null;
            }

            IScriptVariable outVariable = null;
            if (variables.TryGetValue(variableName, out outVariable))
                return outVariable;

            return null;
        }

        /// <summary>
        /// The typed variant applies the same lookup and privacy rule, but also returns null when
        /// the stored variable is not a ScriptVariable&lt;T&gt;.
        /// </summary>
        public ScriptVariable<T> FindVariable<T>(string variableName)
        {
            int seperatorIndex = variableName.IndexOf('.');
            if (seperatorIndex >= 0)
            {
                string libKey = variableName.Substring(0, seperatorIndex);
                variableName = variableName.Substring(seperatorIndex + 1);

                ScriptLibrary lib = FindLibraryByKey(libKey);
                if (lib != null)
                {
                    var variable = lib.FindVariable<T>(variableName);
                    if (variable != null)
                    {
                        // Check extra security for finding private variable in other library:
                        if (variable.IsPrivate && variable.Library != this)
                            variable = null;
                    }
                    return variable;
                }

                return null;
            }

            IScriptVariable outVariable = null;
            if (variables.TryGetValue(variableName, out outVariable))
                return outVariable as ScriptVariable<T>;

            return null;
        }

        /// <summary>
        /// Private variables are skipped unless the asking library is this one. A variable matches
        /// when its InputType equals inputType or derives from it, so asking for object returns
        /// every visible variable.
        /// </summary>
        public IEnumerable<IScriptVariable> GetVariablesWithInput(System.Type inputType, ScriptLibrary library)
        {
            foreach (var kvp in variables)
            {
                if (kvp.Value.IsPrivate && library != this)
                    continue;
                // The match uses the variable's input type, not its runtime ScriptVariable<> type;
                // GetVariablesWithType uses the runtime type.
                Type varType = kvp.Value.InputType;
                if (inputType == varType || inputType.IsAssignableFrom(varType))
                {
                    yield return kvp.Value;
                }
            }
        }

        /// <summary>
        /// A name-only view of GetVariablesWithInput, using the same privacy and type rules.
        /// </summary>
        public IEnumerable<string> GetVariableNamesWithInput(System.Type inputType, ScriptLibrary library)
        {
            var varEnum = GetVariablesWithInput(inputType, library);
            foreach (var variable in varEnum)
            {
                yield return variable.Name;
            }
        }

        /// <summary>
        /// A generic type matches variables whose runtime type equals it or derives from it. Any
        /// interface returns every visible variable without checking whether it implements the
        /// interface. Any other type returns nothing.
        /// </summary>
        public IEnumerable<IScriptVariable> GetVariablesWithType(System.Type variableType, ScriptLibrary library)
        {
            if (variableType.IsGenericType)
            {
                foreach (var kvp in variables)
                {
                    if (kvp.Value.IsPrivate && library != this)
                        continue;
                    Type varType = kvp.Value.GetType();
                    if (variableType == varType || varType.IsSubclassOf(variableType))
                    {
                        yield return kvp.Value;
                    }
                }
            }
            else if (variableType.IsInterface)
            {
                foreach (var kvp in variables)
                {
                    if (kvp.Value.IsPrivate && library != this)
                        continue;
                    yield return kvp.Value;
                }
            }
        }

        /// <summary>
        /// A name-only view of GetVariablesWithType, using the same rules.
        /// </summary>
        public IEnumerable<string> GetVariableNamesWithType(System.Type variableType, ScriptLibrary library)
        {
            var varEnum = GetVariablesWithType(variableType, library);
            foreach (var variable in varEnum)
            {
                yield return variable.Name;
            }
        }

		/// <summary>
		/// Uses the same path normalization and duplicate check as CreateVariable, and returns null
		/// when editing is not allowed or the name is taken.
		/// </summary>
		public ScriptFunction CreateFunction(string functionPath, string functionName, bool isPublic)
		{
            if (!CanEdit)
                return null;

			if (!functions.ContainsKey(functionName))
			{
                if (functionPath != null)
                {
                    var wordSplit = functionPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    functionPath = string.Join("/", wordSplit);
                }

                if (functionPath != null && functionPath.Length == 0)
                    functionPath = null;

                ScriptFunction function = new ScriptFunction(this, functionName, functionPath, isPublic);
				functions.Add(functionName, function);
                functionRoot.AddItem(functionPath, function);

                // Each new function starts with an entry event node placed at (100, 100) on its
                // internal stage.
                function.InternalStage.CreateNode<FunctionEntryScriptEvent>(new Vector2(100f, 100f));
                
                SetModified();

                return function;
			}
			else
                return null;
		}
		
		/// <summary>
		/// ScriptModifications is notified before the function is disposed, so listeners still see
		/// a live function.
		/// </summary>
		public void RemoveFunction(string functionName)
		{
            if (!CanEdit)
                return;

            ScriptFunction func;
			if (functions.TryGetValue(functionName, out func))
			{
				functions.Remove(functionName);
                functionRoot.RemoveItemFromAny(func);
                ScriptModifications.RemoveFunction(func);
                func.Dispose();
                SetModified();
			}
		}

        /// <summary>
        /// Checks only isReadOnly, and leaves the path as given except that an empty path becomes
        /// null, exactly as MoveVariable does.
        /// </summary>
        public void MoveFunction(ScriptFunction function, string newPath)
        {
            if (isReadOnly)
                return;

            if (newPath != null)
            {
                var wordSplit = newPath.Split('/');
                newPath = string.Join("/", wordSplit);
            }

            if (newPath != null && newPath.Length == 0)
                newPath = null;

            functionRoot.RemoveItemFromAny(function);
            function.Path = newPath;
            functionRoot.AddItem(newPath, function);

            SetModified();
        }

        /// <summary>
        /// The dictionary key is updated before ScriptModifications hears about the rename, so
        /// lookups by the new name already work in its handlers.
        /// </summary>
        public void RenameFunction(ScriptFunction func, string newName)
        {
            if (isReadOnly)
                return;

            if (!functions.ContainsKey(newName))
            {
                functions.Remove(func.Name);
                func.Name = newName;
                functions.Add(func.Name, func);
                SetModified();
                ScriptModifications.RenamedFunction(func);
            }
        }

        /// <summary>
        /// Resolves names the same way as FindVariable, including the rule that a private function
        /// from another library returns null.
        /// </summary>
        public ScriptFunction FindFunction(string functionName)
        {
            if (functionName == null)
                return null;

            int seperatorIndex = functionName.IndexOf('.');
            if (seperatorIndex >= 0)
            {
                string libKey = functionName.Substring(0, seperatorIndex);
                functionName = functionName.Substring(seperatorIndex + 1);

                ScriptLibrary lib = FindLibraryByKey(libKey);
                if (lib != null)
                {
                    var function = lib.FindFunction(functionName);
                    if (function != null)
                    {
                        // Check extra security for finding private variable in other library:
                        if (function.IsPrivate && function.Library != this)
                            function = null;
                    }
                    return function;
                }

                return null;
            }

            ScriptFunction outFunction = null;
            if (functions.TryGetValue(functionName, out outFunction))
            {
                return outFunction;
            }
            return null;
        }

        /// <summary>
        /// Looks up only unqualified names in this library, with no "key.name" resolution; it
        /// returns null when the function isn't found and otherwise returns the function's own
        /// invocation result.
        /// </summary>
        public ScriptInvocation InvokeFunction(string functionName, bool strict, params object[] args)
        {
            ScriptFunction outFunction;
            if (functions.TryGetValue(functionName, out outFunction))
            {
                return outFunction.Invoke(strict, args);
            }
            return null;
        }

        /// <summary>
        /// Passes the refresh on to every function.
        /// </summary>
        public void RefreshSceneReferences()
        {
            foreach (var kvp in functions)
            {
                kvp.Value.RefreshSceneReferences();
            }
        }

        /// <summary>
        /// A key such as "[3]" is read as dependency index 3. The last character is dropped without
        /// being checked, and a non-numeric key such as "[x]" returns null without trying a name
        /// lookup. "[]" is too short for this branch and is treated as a name.
        /// </summary>
        private ScriptLibrary FindLibraryByKey(string libraryKey)
        {
            if (libraryKey.Length > 2 && libraryKey[0] == '[')
            {
                int index;
                if (int.TryParse(libraryKey.Substring(1, libraryKey.Length - 2), out index))
                {
                    return FindLibraryDependency(index);
                }
                return null;
            }

            // Compares against the constructor name, not Name, so a library whose asset has a
            // different name does not match the asset name here.
            if (string.Equals(libraryKey, libName))
            {
                return this;
            }

            return FindLibraryByName(libraryKey);
        }
        
        /// <summary>
        /// Read-only libraries always get null here. Editable ones search the editor libraries and
        /// log an error when the name isn't found.
        /// </summary>
        [System.Obsolete("Use library GUIDs rather than library names.")]
        private ScriptLibrary FindLibraryByName(string libraryName)
        {
            if (!isReadOnly)
            {
                ScriptLibrary lib = ScriptManager.FindEditorLibrary(libraryName);
                if (lib == null)
                    Debug.LogError("[CytaZa] Unable to find library by name: " + libraryName);
                return lib;
            }
            else
            {
                // NOTE: Are you using this function outside of the editor? Including your library name in the dependency list may not be enough when loading at runtime.
                return null;
            }
        }

        /// <summary>
        /// Out-of-range indices log which script or library asked and return null.
        /// </summary>
        private ScriptLibrary FindLibraryDependency(int index)
        {
            if (index >= 0 && index < libraryDependencies.Count)
            {
                System.Guid libGuid = libraryDependencies[index];
                ScriptLibrary lib = null;
                // Read-only libraries look in ScriptManager's runtime set, editable ones in the
                // editor set, matching the lookup Parse uses when it warms the cache.
                if (isReadOnly)
                {
                    lib = ScriptManager.FindLibrary(libGuid);
                }
                else
                {
                    lib = ScriptManager.FindEditorLibrary(libGuid);
                }
                
                if (lib == null)
                {
                    Debug.LogError("[CytaZa] Unable to find library dependency (in library: " + Name + ") with guid: " + libGuid);
                    // Throwing and catching at once logs an exception with the current stack
                    // trace, showing where the failed lookup came from.
                    try { throw new Exception(); } catch (Exception ex) { Debug.LogException(ex); }
                }
                return lib;
            }
            else
            {
                string src = parentScript != null ? "script [" + parentScript.Name + "]" : "library [" + this.Name + "]";
                Debug.LogError("[CytaZa] Unable to find library dependency with index " + index + " in " + src);
                return null;
            }
        }

        /// <summary>
        /// Only function nodes contribute; each node appends the libraries it uses to libraryList,
        /// and variables add nothing.
        /// </summary>
        internal void CollectDependencies(List<ScriptLibrary> libraryList)
        {
            foreach (var kvp in functions)
            {
                var nodes = kvp.Value.InternalStage.Nodes;
                foreach (var node in nodes)
                {
                    node.CollectDependencies(libraryList);
                }
            }
        }

        /// <summary>
        /// Resets the content before a reparse. Unlike Dispose, functions are cleaned up rather
        /// than disposed, dependencies are cleared too, and internalAsset, events and isModified
        /// are left as they are.
        /// </summary>
        internal void CleanUp()
        {
            foreach (var kvp in functions)
            {
                kvp.Value.CleanUp();
            }
            variables.Clear();
            functions.Clear();

            variableRoot.Clean();
            functionRoot.Clean();

            instancedFunctions.Clear();
            libraryDependencies.Clear();
        }
        
        /// <summary>
        /// The asset is linked before parsing, so Name already returns the asset's name during
        /// parsing and in BeforeParsing and AfterParsing handlers.
        /// </summary>
        public void ParseTextAsset(TextAsset textAsset, bool preload = false)
        {
            if (textAsset == null)
                throw new ArgumentNullException("textAsset");

            string assetString = textAsset.text;
            using (var reader = new StringReader(assetString))
            {
                this.internalAsset = textAsset;
                Parse(reader, preload);
            }
        }
        
        /// <summary>
        /// BeforeParsing runs before CleanUp, so handlers still see the old content. With preload
        /// set, function bodies stay unparsed until PostParse is called.
        /// </summary>
        public void Parse(TextReader reader, bool preload = false)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (beforeParsingInvoker != null)
                beforeParsingInvoker(this);

            CleanUp();

            // Set so the library reads as modified until PostParse finishes and clears it.
            isModified = true;

            // Only a standalone read-only library with no GUID yet takes its GUID from the file
            // itself.
            if (isReadOnly && parentScript == null && libGuid == System.Guid.Empty)
            {
                libGuid = ScriptFileUtility.GetGuidFromFile(reader);
            }

            // The local copy shadows the field and takes the parent script's flag into account
            // through IsEditorLib.
            bool isEditorLib = IsEditorLib;
            List<KeyValuePair<ScriptFunction, string>> stringToPreload = new List<KeyValuePair<ScriptFunction, string>>();
            
            while (true)
            {
                // The format is read line by line; each tag must start its line and is recognized
                // only at the start of the line.
                string line = reader.ReadLine();
                if (line == null)
                    break;

                // The prefix "<dependency guid=" is 17 characters, so in "<dependency guid=G>" the
                // GUID text G runs from index 17 up to the '>'.
                if (line.StartsWith("<dependency guid="))
                {
                    // Get the GUID of the package:
                    const int subStringPos = 17;
                    int endTagPos = line.IndexOf('>', subStringPos);
                    if (endTagPos > subStringPos)
                    {
                        string guidText = line.Substring(subStringPos, endTagPos - subStringPos);
                        Guid guid = Guid.Empty;
                        try
                        {
                            // The Guid constructor throws on malformed text; such an entry is
                            // logged and skipped, so every later dependency moves down one index.
                            guid = new Guid(guidText);
                            libraryDependencies.Add(guid);
                        }
                        catch
                        {
                            Debug.LogError("[CytaZa] Unable to read faulty dependency GUID: " + guidText);
                        }
                    }
                    continue;
                }

                if (line.StartsWith("<variable name=\""))
                {
                    // 16 is the length of the "<variable name=\"" prefix, so the name starts right
                    // after the opening quote.
                    ScriptUtility.ParseVariableFromFile(this, line, 16, variableRoot, variables, addVarValue: false, isEditorLib);
                }
                else if (line.StartsWith("<function name=\""))
                {
                    // The name runs from index 16 to the next quote. For `<function name="AI/Move"
                    // public="0">` this gives "AI/Move", which is split at its last '/' into path
                    // "AI" and name "Move".
                    int subStringPos = 16;
                    int nextQuote = line.IndexOf('\"', subStringPos + 1);
                    if (nextQuote > subStringPos)
                    {
                        string name = line.Substring(subStringPos, nextQuote - subStringPos);
                        string path = null;
                        int slashSplitIndex = name.LastIndexOf('/');
                        if (slashSplitIndex != -1)
                        {
                            path = name.Substring(0, slashSplitIndex);
                            name = name.Substring(slashSplitIndex + 1);
                            if (path.Length == 0)
                                path = null;
                        }

                        // A missing public attribute leaves the function public; only the exact
                        // value "1" keeps it public when the attribute is present.
                        bool isPublic = true;
                        // 8 is the length of "public=\"", so pifIndex is moved past it before the
                        // value is cut out.
                        int pifIndex = line.IndexOf("public=\"", nextQuote + 1);
                        int pilIndex = pifIndex == -1 ? -1 : line.IndexOf('\"', pifIndex + 8);
                        if (pifIndex != -1 && pilIndex >= pifIndex + 8)
                        {
                            pifIndex += 8;
                            string publicFlag = line.Substring(pifIndex, pilIndex - pifIndex);
                            isPublic = string.Equals(publicFlag, "1");
                        }

                        // For a duplicate name the body is not consumed here, so the outer loop
                        // reads on through the body lines and ignores any that don't start with a
                        // known tag.
                        if (!functions.ContainsKey(name))
                        {
                            StringBuilder sb = new StringBuilder();
                            // Collects body lines up to and including the closing "</function>"
                            // line, or up to the end of the input; 11 is the length of that tag.
                            while (true)
                            {
                                string scrLine = reader.ReadLine();
                                if (scrLine == null)
                                {
                                    break;
                                }

                                sb.AppendLine(scrLine);

                                if (scrLine.Length >= 11)
                                {
                                    if (scrLine.StartsWith("</function>"))
                                    {
                                        break;
                                    }
                                }
                            }

                            // Functions are registered now but parsed only in PostParse, so every
                            // function name exists before any body is parsed and calls between
                            // functions in the same library can be resolved.
                            ScriptFunction function = new ScriptFunction(this, name, path, isPublic);
                            functions.Add(name, function);
                            stringToPreload.Add(new KeyValuePair<ScriptFunction, string>(function, sb.ToString()));
                            // The function folder tree is filled only in the editor.
                            if (Application.isEditor)
                                functionRoot.AddItem(path, function);
                        }
                        else
                        {
                            Debug.LogWarning("[CytaZa] Several functions found with the same name: " + name);
                        }
                    }
                }
                else if (line.StartsWith("</library>") || line.StartsWith("</module>"))
                {
                    break;
                }
            }

            // Warm the library cache in the editor:
            if (Application.isEditor)
            {
                // In the editor, dependencies are loaded before the bodies are parsed, so the
                // links resolved in PostParse can find them; failures are logged and the loop
                // continues.
                for (int i = 0; i < libraryDependencies.Count; i++)
                {
                    System.Guid libGuid = libraryDependencies[i];
                    var lib = ScriptManager.GetOrLoadLibraryInEditor(libGuid, isReadOnly);
                    if (lib == null)
                    {
                        Debug.LogError(string.Format("[CytaZa] Failed to load script library dependency with GUID [{0}].", libGuid.ToString()));
                    }
                }
            }

            // Parse always stores the pending bodies here, so a later PostParse call can run even
            // when preload was set.
            preloadedFunctions = stringToPreload;
            if (!preload)
                PostParse();
        }

        /// <summary>
        /// Does nothing unless Parse left bodies pending, so a second call has no effect. Bodies
        /// are parsed in file order, and links are resolved only after all of them are parsed. A
        /// standalone library then triggers a global link pass, through ScriptModifications when
        /// editable or ScriptManager when read-only.
        /// </summary>
        public void PostParse()
        {
            if (preloadedFunctions != null)
            {
                for (int i = 0; i < preloadedFunctions.Count; i++)
                {
                    var kvp = preloadedFunctions[i];
                    var function = kvp.Key;
                    var scr = preloadedFunctions[i].Value;

                    function.ParseFromString(scr);
                }
                preloadedFunctions.Clear();
                
                ResolveLibraryLinks();
                if (parentScript == null)
                {
                    if (!isReadOnly)
                        ScriptModifications.ResolveLibraryLinks();
                    else
                        ScriptManager.ResolveLibraryLinks();
                }

                preloadedFunctions.Clear();
                preloadedFunctions = null;

                // Only a completed parse sets the load date, clears the modified flag and raises
                // AfterParsing.
                loadDate = System.DateTime.UtcNow;
                isModified = false;

                if (afterParsingInvoker != null)
                    afterParsingInvoker(this);
            }
        }

        /// <summary>
        /// Read-only libraries write nothing. A library owned by a script writes a bare
        /// "&lt;library&gt;" tag, while a standalone one includes its GUID.
        /// </summary>
        internal void Serialize(ScriptWriter writer, bool unsetModified)
        {
            if (isReadOnly)
                return;

            if (parentScript != null)
            {
                writer.WriteLine("<library>");
            }
            else
            {
                writer.WriteLine("<library guid={0}>", libGuid.ToString());
            }

            // Written in list order, so each "[n]" index resolves to the same library when the
            // file is parsed again.
            for (int i = 0; i < libraryDependencies.Count; i++)
            {
                writer.WriteLine("<dependency guid={0}>", libraryDependencies[i].ToString());
            }

            foreach (var kvp in variables)
            {
                ScriptUtility.SerializeVariableIntoFile(writer, "variable", kvp.Value);
            }
            writer.Flush();

            foreach (var kvp in functions)
            {
                // FullPath is written as the name, and Parse splits it at its last '/' back into
                // path and name; the public flag is written as "1" or "0", the form Parse reads.
                writer.WriteLine("<function name=\"{0}\" public=\"{1}\">", kvp.Value.FullPath, kvp.Value.IsPublic ? "1" : "0");
                kvp.Value.Serialize(writer, unsetModified);
                writer.WriteLine("</function>");
                writer.Flush();
            }

            writer.WriteLine("</library>");
            writer.Flush();

            // The load date is updated on every write, even when the modified flag is kept.
            loadDate = System.DateTime.UtcNow;

            if (unsetModified)
                isModified = false;
        }

        /// <summary>
        /// Returns the new count; IsReferenced is true from the first AddRef.
        /// </summary>
        public int AddRef()
        {
            return ++refCount;
        }

        /// <summary>
        /// Throws when the count is already zero, so it can never go below zero; returns the
        /// remaining count.
        /// </summary>
        public int ReleaseRef()
        {
            if (refCount == 0)
                throw new Exception("Unable to release when reference count is zero.");
            return --refCount;
        }

        /// <summary>
        /// Returns the constructor name, not Name, so a linked asset's name does not show here.
        /// </summary>
        public override string ToString()
        {
            return libName;
        }
    }
}
