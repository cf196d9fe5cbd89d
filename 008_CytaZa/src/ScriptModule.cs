/*
 * Holds a module's named variables and functions in dictionaries, mirrored by folder trees that
 * group them by slash-separated path. Parse rebuilds that state from a line-based text format in
 * two passes: it creates every function shell and loads dependencies, then parses each function
 * body. Serialize writes the same format back. Names of the form "Module.name" are resolved
 * through the object database first and the static loader second. Edits mark the module and its
 * parent script modified and notify ScriptModifications, while Dispose unlinks variables, disposes
 * functions and raises its events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace CytaZa
{
	public delegate void ModuleDelegate(ScriptModule module);
	/// <summary>
	/// Matches ScriptModuleLoader.GetOrLoadModule, the default value of each module's loader;
	/// LoadDependencies hands it to the object database.
	/// </summary>
	public delegate ScriptModule LoadModuleDelegate(TextAsset moduleAsset, ObjectDB moduleDB);
	
	public sealed class ScriptModule : IDisposable
	{
		Script parentScript;
		bool isReadOnly;
		bool isModified;
		string moduleName;
		bool isDisposed;
		
		/// <summary>
		/// Set by ParseTextAsset and kept so RevertLocalChanges can re-parse the same asset.
		/// </summary>
		internal TextAsset internalAsset;
		internal string internalAssetPath;
		/// <summary>
		/// Assigned at the start of Parse, before LoadDependencies reads it; name lookups and
		/// FindObjectByGuid fall back or fail while it is null.
		/// </summary>
		internal ObjectDB objectDB;
	
		/// <summary>
		/// Filled by LoadDependencies during Parse and rebuilt from function nodes by
		/// CollectDependencies before Serialize.
		/// </summary>
		List<ScriptModule> moduleDependencies = new List<ScriptModule>();
		Dictionary<string,IScriptVariable> variables = new Dictionary<string,IScriptVariable>();
		Dictionary<string,ScriptFunction> functions = new Dictionary<string,ScriptFunction>();
		
		/// <summary>
		/// Holds the same variables as the dictionary, placed by path; create, remove and move keep
		/// both in step, while a rename only rekeys the dictionary.
		/// </summary>
		VariableScriptFolder variableRoot = new VariableScriptFolder();
		FunctionScriptFolder functionRoot = new FunctionScriptFolder();
		
		/// <summary>
		/// Kept free of duplicates by AddInstancedFunction.
		/// </summary>
		List<ScriptFunction> instancedFunctions = new List<ScriptFunction>();
		
		/// <summary>
		/// Changed only through AddRef and ReleaseRef, and never drops below zero.
		/// </summary>
		int refCount;
		/// <summary>
		/// Stays at MinValue until the first Parse or Serialize completes.
		/// </summary>
		DateTime loadDate = DateTime.MinValue;
		
		LoadModuleDelegate loadModuleDelegate;
		
		public ScriptModule(bool isReadOnly, string moduleName)
		{
			parentScript = null;
			this.isReadOnly = isReadOnly;
			this.moduleName = moduleName;
			
			loadModuleDelegate = ScriptModuleLoader.GetOrLoadModule;
		}
		
		public ScriptModule(Script parentScript, bool isReadOnly, string moduleName)
		{
			this.parentScript = parentScript;
			this.isReadOnly = isReadOnly;
			this.moduleName = moduleName;
			
			loadModuleDelegate = ScriptModuleLoader.GetOrLoadModule;
		}
		
		#region Events
		
		ModuleDelegate disposingInvoker;
		ModuleDelegate disposedInvoker;
		ModuleDelegate beforeParsingInvoker;
		ModuleDelegate afterParsingInvoker;
		
		/// <summary>
		/// Static, so it fires for the disposal of every module, after that module's own Disposed
		/// handlers.
		/// </summary>
		static ModuleDelegate moduleDisposedInvoker;
	
		public event ModuleDelegate Disposing
		{
			add { disposingInvoker += value; }
			remove { disposingInvoker -= value; }
		}
		
		public event ModuleDelegate Disposed
		{
			add { disposedInvoker += value; }
			remove { disposedInvoker -= value; }
		}
		
		public event ModuleDelegate BeforeParsing
		{
			add {beforeParsingInvoker += value; }
			remove { beforeParsingInvoker -= value; }
		}
		
		public event ModuleDelegate AfterParsing
		{
			add { afterParsingInvoker += value; }
			remove { afterParsingInvoker -= value; }
		}
		
		public static event ModuleDelegate ModuleDisposed
		{
			add { moduleDisposedInvoker += value; }
			remove { moduleDisposedInvoker -= value; }
		}
		
		#endregion

		#region Properties
		
		public Script Script { get { return parentScript; } }
		
		public bool IsDisposed { get { return isDisposed; } }
		public bool IsReadOnly { get { return isReadOnly; } }
		
		public string Name { get { return moduleName; } }
		
		/// <summary>
		/// False for read-only modules and during play mode inside the editor; outside the editor
		/// only the read-only flag matters. Create and remove check this, while rename and move
		/// check only the read-only flag.
		/// </summary>
		public bool CanEdit { get { return !isReadOnly && (!Application.isEditor || !Application.isPlaying); } }
		
		public bool IsModified { get { return isModified; } }
		
		public int VariableCount { get { return variables.Count; } }
		public IEnumerable<IScriptVariable> Variables { get { return variables.Values; } }
		public IEnumerable<string> VariableNames { get { return variables.Keys; } }
		
		public VariableScriptFolder VariableRoot { get { return variableRoot; } }
		
		public int FunctionCount { get { return functions.Count; } }
		public IEnumerable<ScriptFunction> Functions { get { return functions.Values; } }
		public IEnumerable<string> FunctionNames { get { return functions.Keys; } }
		
		public FunctionScriptFolder FunctionRoot { get { return functionRoot; } }
		
		public IEnumerable<ScriptFunction> InstancedFunctions { get { return instancedFunctions; } }
		
		public bool IsReferenced { get { return refCount > 0; } }
		
		public IEnumerable<ScriptModule> Dependencies { get { return moduleDependencies; } }
		
		internal DateTime LoadDate { get { return loadDate; } }
		
		internal LoadModuleDelegate LoadModuleDelegate { get { return loadModuleDelegate; } set { loadModuleDelegate = value; } }
		
		#endregion
		
		#region Disposing
		
		/// <summary>
		/// Disposing runs before any data is cleared, so its handlers still see every variable and
		/// function; Disposed and ModuleDisposed run after the dictionaries are emptied.
		/// </summary>
		public void Dispose()
		{
			isDisposed = true;
			
			GC.SuppressFinalize(this);
			
			// Make the module host know that the module is about to be disposed
			if(disposingInvoker != null)
			{
				disposingInvoker(this);
			}
			
			// Remove link between module and variable (the variable might be stored somewhere)
			foreach(KeyValuePair<string,IScriptVariable> varPair in variables)
			{
				varPair.Value.Module = null;
			}
			
			// Dispose of functions since they can have multiple references to the module
			foreach(KeyValuePair<string,ScriptFunction> funcPair in functions)
			{
				funcPair.Value.Dispose();
			}
			
			// Done with disposing, clear internal data
			variables.Clear();
			functions.Clear();
			
			// Notify about module disposing
			if(disposedInvoker != null)
			{
				disposedInvoker(this);
			}
				
			if(moduleDisposedInvoker != null)
			{
				moduleDisposedInvoker(this);
			}
		}
		
		#endregion

		#region Modification handling

		/// <summary>
		/// Only the first call after a clean state does any work, so the parent script and
		/// ScriptModifications hear once per round of edits; Parse and Serialize reset the flag.
		/// </summary>
		internal void SetModified()
		{
			if(!isModified)
			{
				isModified = true;

				if(parentScript != null)
				{
					parentScript.SetModified();
				}

				ScriptModifications.OnModified(this);
			}
		}
		
		internal void OnVariableRemoved(IScriptVariable variable)
		{
			// Let each function handle this as they need to update their variable links
			foreach(KeyValuePair<string,ScriptFunction> funcPair in functions)
			{
				funcPair.Value.OnVariableRemoved(variable);
			}
		}

		internal void OnFunctionChanged(ScriptFunction function)
		{
			// Let each function handle this as they need to update their links
			foreach(KeyValuePair<string,ScriptFunction> funcPair in functions)
			{
				funcPair.Value.OnFunctionChanged(function);
			}
		}
		
		internal void OnFunctionRemoved(ScriptFunction function)
		{
			// Let each function handle this as they need to update their links
			foreach(KeyValuePair<string,ScriptFunction> funcPair in functions)
			{
				funcPair.Value.OnFunctionRemoved(function);
			}
		}
		
		/// <summary>
		/// Only return, parameter and event nodes inside a function trigger a port rebuild, since
		/// other edits leave the function's signature unchanged.
		/// </summary>
		internal void OnEditedNode(ScriptNode node)
		{
			if(node.Stage.IsInsideFunction)
			{
				if(node is FuncReturnScriptAction || node is FuncParamScriptNode || node is FuncEventScriptAction)
				{
					ScriptFunction func = node.Stage.Function;

					func.UpdateFunctionPorts();
					
					// Since we found the function anyway, we can notify the modification system that the function has been edited
					ScriptModifications.UpdatedFunction(func);
				}
			}
		}
		
		/// <summary>
		/// Passes the reimport to the object database, if one is loaded, and then to every function
		/// so each can refresh its links to that module.
		/// </summary>
		internal void OnModuleReimport(ScriptModule module)
		{
			if(objectDB != null)
			{
				objectDB.OnModuleReimport(module);
			}
			
			foreach(KeyValuePair<string,ScriptFunction> funcPair in functions)
			{
				funcPair.Value.OnModuleReimport(module);
			}
		}
		
		internal void ResolveModuleLinks()
		{
			foreach(KeyValuePair<string,ScriptFunction> funcPair in functions)
			{
				funcPair.Value.ResolveModuleLinks();
			}
		}
		
		internal void AddInstancedFunction(ScriptFunction func)
		{
			if(!instancedFunctions.Contains(func))
			{
				instancedFunctions.Add(func);
			}
		}
		
		internal void RemoveInstancedFunction(ScriptFunction func)
		{
			instancedFunctions.Remove(func);
		}

		#endregion
		
		#region Variables handling

		/// <summary>
		/// Returns null in the same cases as the non-generic overload.
		/// </summary>
		public ScriptVariable<T> CreateVariable<T>(string variablePath, string variableName)
		{
			return CreateVariable(typeof(T), variablePath, variableName) as ScriptVariable<T>;
		}
		
		/// <summary>
		/// Returns null when the module can't be edited or the name is taken. Empty path segments
		/// are dropped, so "a//b/" becomes "a/b" and "/" becomes null, meaning the root folder. The
		/// variable is built by reflection as ScriptVariable&lt;inputType&gt; from the name, the
		/// path and false.
		/// </summary>
		public IScriptVariable CreateVariable(Type inputType, string variablePath, string variableName)
		{
			if(!CanEdit)
			{
				return null;
			}
			
			if(!variables.ContainsKey(variableName))
			{
				if(variablePath != null)
				{
					string[] variablePieces = variablePath.Split(new char[]{'/'}, StringSplitOptions.RemoveEmptyEntries);
			
					variablePath = string.Join("/", variablePieces);
				}
				
				if(variablePath != null && variablePath.Length == 0)
				{
					variablePath = null;
				}
				
				Type variableType = typeof(ScriptVariable<>).MakeGenericType(new Type[]{inputType});
			
				IScriptVariable variable = Activator.CreateInstance(variableType, new object[]{ variableName, variablePath, false }) as IScriptVariable;
				
				variable.Module = this;
				
				variables.Add(variableName, variable);
			
				variableRoot.AddItem(variablePath, variable);
				
				SetModified();
				
				return variable;
			}
			else
			{
				return null;
			}
		}
		
		/// <summary>
		/// A name that isn't found is ignored; otherwise the variable leaves both the dictionary
		/// and the folder tree before ScriptModifications is told.
		/// </summary>
		public void RemoveVariable(string variableName)
		{
			if(!CanEdit)
			{
				return;
			}
			
			IScriptVariable variable;
			
			if(variables.TryGetValue(variableName, out variable))
			{
				variables.Remove(variableName);

				variableRoot.RemoveItemFromAny(variable);
				
				ScriptModifications.RemoveVariable(variable);
				
				SetModified();
			}
		}
		
		/// <summary>
		/// Does nothing when newName is already a key, including the variable's current name. The
		/// old key is removed before the rename so the new key matches variable.Name.
		/// </summary>
		public void RenameVariable(IScriptVariable variable, string newName)
		{
			if(isReadOnly)
			{
				return;
			}
			
			if(!variables.ContainsKey(newName))
			{
				variables.Remove(variable.Name);
				
				variable.Name = newName;

				variables.Add(variable.Name, variable);
				
				SetModified();
			}
		}
		
		/// <summary>
		/// Only an empty path is turned into null; unlike CreateVariable, empty segments are kept.
		/// The variable leaves its old folder before its path changes and is then added under the
		/// new one.
		/// </summary>
		public void MoveVariable(IScriptVariable variable, string newPath)
		{
			if(isReadOnly)
			{
				return;
			}
			
			if(newPath != null)
			{
				string[] variablePieces = newPath.Split(new char[]{'/'});
			
				newPath = string.Join("/", variablePieces);
			}
			
			if(newPath != null && newPath.Length == 0)
			{
				newPath = null;
			}
			
			variableRoot.RemoveItemFromAny(variable);
			
			variable.Path = newPath;
			
			variableRoot.AddItem(newPath, variable);
			
			SetModified();
		}
		
		/// <summary>
		/// Splits at the first dot, so "Other.speed" looks up "speed" in module "Other", and
		/// "A.B.c" asks module A for "B.c". A prefix equal to this module's name is handled
		/// locally. The lookup helper is allowed only outside play mode.
		/// </summary>
		public bool VariableExists(string variableName)
		{
			if(variableName == null)
			{
				return false;
			}
			
			int dotIdx = variableName.IndexOf('.');
			
			if(dotIdx >= 0)
			{
				string modulePart = variableName.Substring(0, dotIdx);
				variableName = variableName.Substring(dotIdx + 1);
				
				if(string.Equals(modulePart, moduleName))
				{
					return VariableExists(variableName);
				}
				
				bool allowHelper = !Application.isPlaying;
				
				ScriptModule module = FindModuleByName(modulePart, allowHelper);
				
				return module != null && module.VariableExists(variableName);
			}
			else
			{
				return variables.ContainsKey(variableName);
			}
		}
		
		/// <summary>
		/// Resolves qualified names the same way as VariableExists and returns null when the module
		/// or the variable is missing.
		/// </summary>
		public IScriptVariable FindVariable(string variableName)
		{
			if(variableName == null)
			{
				return null;
			}
			
			int dotIdx = variableName.IndexOf('.');
			
			if(dotIdx >= 0)
			{
				string modulePart = variableName.Substring(0, dotIdx);
				variableName = variableName.Substring(dotIdx + 1);
				
				if(string.Equals(modulePart, moduleName))
				{
					return FindVariable(variableName);
				}
				else
				{
					bool allowHelper = !Application.isPlaying;
					
					ScriptModule module = FindModuleByName(modulePart, allowHelper);
				
					return module != null ? module.FindVariable(variableName) : null;
				}
			}
			else
			{
				IScriptVariable variable;
			
				if(variables.TryGetValue(variableName, out variable))
				{
					return variable;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Qualified names resolve as in FindVariable; a variable whose type is not
		/// ScriptVariable&lt;T&gt; yields null.
		/// </summary>
		public ScriptVariable<T> FindVariable<T>(string variableName)
		{
			int dotIdx = variableName.IndexOf('.');
			
			if(dotIdx >= 0)
			{
				string modulePart = variableName.Substring(0, dotIdx);
				variableName = variableName.Substring(dotIdx + 1);
				
				if(string.Equals(modulePart, moduleName))
				{
					return FindVariable<T>(variableName);
				}
				else
				{
					bool allowHelper = !Application.isPlaying;

					ScriptModule module = FindModuleByName(modulePart, allowHelper);
				
					return module != null ? module.FindVariable<T>(variableName) : null;
				}
			}
			else
			{
				IScriptVariable variable;
			
				if(variables.TryGetValue(variableName, out variable))
				{
					return variable as ScriptVariable<T>;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Lazy: yields each variable whose InputType is inputType or can be assigned to it,
		/// enumerating the live dictionary on every pass.
		/// </summary>
		public IEnumerable<IScriptVariable> GetVariablesWithInput(Type inputType)
		{
			foreach(KeyValuePair<string,IScriptVariable> variable in variables)
			{
				if(variable.Value.InputType == inputType || inputType.IsAssignableFrom(variable.Value.InputType))
				{
					yield return variable.Value;
				}
			}
		}
		
		public IEnumerable<string> GetVariableNamesWithInput(Type inputType)
		{
			IEnumerable<IScriptVariable> varEnum = GetVariablesWithInput(inputType);
			
			foreach(IScriptVariable variable in varEnum)
			{
				yield return variable.Name;
			}
		}
		
		/// <summary>
		/// A generic type matches variables whose runtime type is that type or derives from it. An
		/// interface type yields every variable, and any other type yields nothing.
		/// </summary>
		public IEnumerable<IScriptVariable> GetVariablesWithType(Type variableType)
		{
			if(variableType.IsGenericType)
			{
				foreach(KeyValuePair<string,IScriptVariable> variable in variables)
				{
					Type variableTypeToCheck = variable.Value.GetType();
					
					if(variableTypeToCheck == variableType || variableTypeToCheck.IsSubclassOf(variableType))
					{
						yield return variable.Value;
					}
				}
			}
			else if(variableType.IsInterface)
			{
				foreach(KeyValuePair<string,IScriptVariable> variable in variables)
				{
					yield return variable.Value;
				}
			}
		}
		
		public IEnumerable<string> GetVariableNamesWithType(Type variableType)
		{
			IEnumerable<IScriptVariable> varEnum = GetVariablesWithType(variableType);
			
			foreach(IScriptVariable variable in varEnum)
			{
				yield return variable.Name;
			}
		}

		#endregion
		
		#region Functions handling

		/// <summary>
		/// Returns null when the module can't be edited or the name is taken, and normalises the
		/// path as in CreateVariable. The new function starts with an entry node at (100, 100), so
		/// it always has a start point.
		/// </summary>
		public ScriptFunction CreateFunction(string functionPath, string functionName)
		{
			if(!CanEdit)
			{
				return null;
			}
			
			if(!functions.ContainsKey(functionName))
			{
				if(functionPath != null)
				{
					string[] functionPieces = functionPath.Split(new char[]{'/'}, StringSplitOptions.RemoveEmptyEntries);
			
					functionPath = string.Join("/", functionPieces);
				}
				
				if(functionPath != null && functionPath.Length == 0)
				{
					functionPath = null;
				}
				
				ScriptFunction function = new ScriptFunction(this, functionName, functionPath);
				
				functions.Add(functionName, function);
			
				functionRoot.AddItem(functionPath, function);
				
				// Create a default function entry node
				function.InternalStage.CreateNode<FunctionEntryScriptEvent>(new Vector2(100f, 100f));
				
				SetModified();
				
				return function;
			}
			else
			{
				return null;
			}
		}
		
		/// <summary>
		/// A name that isn't found is ignored; otherwise the function leaves the dictionary and the
		/// folder tree, and ScriptModifications is told.
		/// </summary>
		public void RemoveFunction(string functionName)
		{
			if(!CanEdit)
			{
				return;
			}
			
			ScriptFunction function;
			
			if(functions.TryGetValue(functionName, out function))
			{
				functions.Remove(functionName);
				
				functionRoot.RemoveItemFromAny(function);

				ScriptModifications.RemoveFunction(function);
				
				SetModified();
			}
		}
		
		/// <summary>
		/// As in MoveVariable, only an empty path becomes null, and the function is re-placed in
		/// the folder tree after its path changes.
		/// </summary>
		public void MoveFunction(ScriptFunction function, string newPath)
		{
			if(isReadOnly)
			{
				return;
			}
			
			if(newPath != null)
			{
				string[] functionPieces = newPath.Split(new char[]{'/'});
			
				newPath = string.Join("/", functionPieces);
			}
			
			if(newPath != null && newPath.Length == 0)
			{
				newPath = null;
			}
			
			functionRoot.RemoveItemFromAny(function);
			
			function.Path = newPath;
			
			functionRoot.AddItem(newPath, function);
			
			SetModified();
		}
		
		/// <summary>
		/// Does nothing when newName is already taken; the old key is removed before the rename so
		/// the key matches func.Name.
		/// </summary>
		public void RenameFunction(ScriptFunction func, string newName)
		{
			if(isReadOnly)
			{
				return;
			}
			
			if(!functions.ContainsKey(newName))
			{
				functions.Remove(func.Name);
				
				func.Name = newName;

				functions.Add(func.Name, func);
				
				SetModified();
			}
		}

		/// <summary>
		/// Splits at the first dot like FindVariable, so "Math.Add" asks module "Math" for "Add";
		/// null on any miss.
		/// </summary>
		public ScriptFunction FindFunction(string functionName)
		{
			if(functionName == null)
			{
				return null;
			}

			int dotIdx = functionName.IndexOf('.');
			
			if(dotIdx >= 0)
			{
				string modulePart = functionName.Substring(0, dotIdx);
				functionName = functionName.Substring(dotIdx + 1);
				
				if(string.Equals(modulePart, moduleName))
				{
					return FindFunction(functionName);
				}
				else
				{
					bool allowHelper = !Application.isPlaying;

					ScriptModule module = FindModuleByName(modulePart, allowHelper);
				
					return module != null ? module.FindFunction(functionName) : null;
				}
			}
			else
			{
				ScriptFunction function;
			
				if(functions.TryGetValue(functionName, out function))
				{
					return function;
				}
				else
				{
					return null;
				}
			}
		}

		#endregion
		
		#region Object handling

		/// <summary>
		/// Tries the object database first and falls back to ScriptUtility on a miss. Without a
		/// database it logs an error and returns null without trying the fallback.
		/// </summary>
		public UnityEngine.Object FindObjectByGuid(string guid)
		{
			if(objectDB != null)
			{
				UnityEngine.Object ur;
				
				if(objectDB.TryFindObjectByGuid(guid, out ur))
				{
					return ur;
				}
				else
				{
					return ScriptUtility.GetObjectByGUID(guid);
				}
			}
			else
			{
				Debug.LogError("Unable to find object by GUID in module without loaded object database.");
				
				return null;
			}
		}
		
		#endregion
		
		#region Scene connections
		
		public void RefreshSceneConnections()
		{
			foreach(KeyValuePair<string,ScriptFunction> func in functions)
			{
				func.Value.RefreshSceneConnections();
			}
		}
		
		#endregion
		
		#region Internal

		/// <summary>
		/// Modules known to this module's object database take precedence over those in the static
		/// loader.
		/// </summary>
		ScriptModule FindModuleByName(string moduleName, bool allowHelper)
		{
			ScriptModule module = objectDB != null ? objectDB.FindModule(moduleName, allowHelper) : null;
			
			if(module != null)
			{
				return module;
			}

			return ScriptModuleLoader.FindModule(moduleName, allowHelper);
		}

		/// <summary>
		/// Each node of each function adds the modules it needs to the cleared list.
		/// </summary>
		internal void CollectDependencies()
		{
			moduleDependencies.Clear();
			
			foreach(KeyValuePair<string,ScriptFunction> funcPair in functions)
			{
				IEnumerable<ScriptNode> nodesEnum = funcPair.Value.InternalStage.Nodes;
				
				foreach(ScriptNode node in nodesEnum)
				{
					node.CollectDependencies(moduleDependencies);
				}
			}
		}
		
		/// <summary>
		/// Works only after ParseTextAsset has set both the asset and the database; the asset is
		/// re-parsed, replacing every edit, and ScriptModifications is told of the reimport.
		/// </summary>
		internal bool RevertLocalChanges()
		{
			if(internalAsset != null && objectDB != null)
			{
				ParseTextAsset(internalAsset, objectDB);
				
				ScriptModifications.ReimportedModule(this);
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// The asset is remembered before parsing so a later RevertLocalChanges can reload it.
		/// </summary>
		public void ParseTextAsset(TextAsset textAsset, ObjectDB objectDB)
		{
			if(textAsset == null)
			{
				throw new ArgumentNullException("textAsset");
			}
			
			if(objectDB == null)
			{
				throw new ArgumentNullException("objectDB");
			}
			
			string str = textAsset.text;
			
			using(StringReader strReader = new StringReader(str))
			{
				internalAsset = textAsset;
				
				Parse(strReader, objectDB);
			}
		}
		
		/// <summary>
		/// Reads lines until "&lt;/module&gt;" or the end of input. Lines starting with
		/// '&lt;variable name="' go to ScriptUtility, and function headers collect their bodies.
		/// All other lines are ignored.
		/// </summary>
		public void Parse(TextReader reader, ObjectDB objectDB)
		{
			if(reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			
			if(objectDB == null)
			{
				throw new ArgumentNullException("objectDB");
			}
			
			// This module is about to be parsed
			if(beforeParsingInvoker != null)
			{
				beforeParsingInvoker(this);
			}
			
			this.objectDB = objectDB;
				
			// Setting the flag first makes every SetModified call during parsing a no-op, so
			// loading raises no modification notices; it is cleared at the end.
			isModified = true;
			
			// Previous contents are discarded, so parsing twice replaces rather than merges.
			variables.Clear();
			functions.Clear();
			variableRoot.Clean();
			functionRoot.Clean();
			
			instancedFunctions.Clear();
			
			moduleDependencies.Clear();
			
			bool loadedDependencies = false;
			
			List<KeyValuePair<ScriptFunction,string>> parsedFunctions = new List<KeyValuePair<ScriptFunction, string>>();
			
			string line;
			
			while(true)
			{
				line = reader.ReadLine();
				
				if(line == null)
				{
					break;
				}
						
				if(line.StartsWith("<variable name=\""))
				{
					// 16 is the length of the '<variable name="' prefix, where the value starts.
					ScriptUtility.ParseVariableFromFile(this, line, 16, variableRoot, variables, false);
				}
				else if(line.StartsWith("<function name=\""))
				{
					// Dependencies load once, at the first function header, or after the loop when
					// the module has no functions.
					if(!loadedDependencies)
					{
						loadedDependencies = true;
						LoadDependencies();
					}
					
					// 16 is the length of the '<function name="' prefix. A header without a
					// closing quote is skipped.
					int firstQuote = 16;

					int secondQuote = line.IndexOf('"', firstQuote + 1);

					if(secondQuote > firstQuote)
					{
						string functionName = line.Substring(firstQuote, secondQuote - firstQuote);

						string functionPath = null;
						
						// The name is split at its last slash: "Math/Add" gives path "Math" and
						// name "Add", while "/Add" gives an empty path that becomes null.
						int lastSlash = functionName.LastIndexOf('/');
						
						if(lastSlash != -1)
						{
							functionPath = functionName.Substring(0, lastSlash);
							
							functionName = functionName.Substring(lastSlash + 1);

							if(functionPath.Length == 0)
							{
								functionPath = null;
							}
						}
				
						// For a duplicate name only a warning is logged, and its body lines are
						// left to the outer loop.
						if(!functions.ContainsKey(functionName))
						{
							StringBuilder functionCode = new StringBuilder();

							// The body runs up to and including the line that starts with
							// "</function>", or to the end of input.
							while(true)
							{
								string functionLine = reader.ReadLine();
								
								if(functionLine == null)
								{
									break;
								}
								
								functionCode.AppendLine(functionLine);
								
								if(functionLine.Length >= 11 && functionLine.StartsWith("</function>"))
								{
									break;
								}
							}

							ScriptFunction func = new ScriptFunction(this, functionName, functionPath);
							
							functions.Add(functionName, func);
							
							parsedFunctions.Add(new KeyValuePair<ScriptFunction, string>(func, functionCode.ToString()));

							// The folder tree is filled only in the editor, so in a player
							// FunctionRoot stays empty after parsing.
							if(Application.isEditor)
							{
								functionRoot.AddItem(functionPath, func);
							}
						}
						else
						{
							Debug.LogWarning("Several functions found with the same name: " + functionName);
						}
					}
				}
				else if(line.StartsWith("</module>"))
				{
					break;
				}
			}
			
			// Incase the module don't have any functions, we still need to load its dependencies
			if(!loadedDependencies)
			{
				loadedDependencies = true;
				LoadDependencies();
			}
			
			// Now that we have created all functions, we can parse the function code
			for(int i = 0;i < parsedFunctions.Count;i++)
			{
				KeyValuePair<ScriptFunction,string> pair = parsedFunctions[i];
				
				ScriptFunction func = pair.Key;
				
				string code = parsedFunctions[i].Value;
				
				func.ParseFromString(code);
			}
			
			// Resolve edit/run-time module links
			ResolveModuleLinks();
			
			// Editable modules resolve through ScriptModifications; read-only ones have the loader
			// resolve every module it has loaded.
			if(!isReadOnly)
			{
				ScriptModifications.ResolveModuleLinks();
			}
			else
			{
				ScriptModuleLoader.ResolveModuleLinks();
			}
			
			loadDate = DateTime.UtcNow;
			isModified = false;
			
			// This module has been parsed
			if(afterParsingInvoker != null)
			{
				afterParsingInvoker(this);
			}
		}
		
		/// <summary>
		/// Modules of a sub script skip this and leave moduleDependencies empty.
		/// </summary>
		void LoadDependencies()
		{
			// Load any dependencies (unless this is a sub script (which mean the parent script already have loaded all modules))
			if(parentScript == null)
			{
				IEnumerable<ScriptModule> dependencies = objectDB.LoadDependencies(loadModuleDelegate);
				
				moduleDependencies.AddRange(dependencies);
			}
		}
		
		/// <summary>
		/// Read-only modules write nothing. Output is "&lt;module&gt;", one line per variable, each
		/// function wrapped in a header with its full path and "&lt;/function&gt;", then
		/// "&lt;/module&gt;", which is the layout Parse reads.
		/// </summary>
		public void Serialize(ScriptWriter writer)
		{
			if(isReadOnly)
			{
				return;
			}

			// Rebuilds the dependency list from the current nodes before writing.
			CollectDependencies();
			
			writer.WriteLine("<module>");
			
			foreach(KeyValuePair<string,IScriptVariable> varPair in variables)
			{
				ScriptUtility.SerializeVariableIntoFile(writer, "variable", varPair.Value);
			}
			
			writer.Flush();
			
			foreach(KeyValuePair<string,ScriptFunction> funcPair in functions)
			{
				writer.WriteLine("<function name=\"{0}\">", funcPair.Value.FullPath);
				
				funcPair.Value.Serialize(writer);
				
				writer.WriteLine("</function>");
				
				writer.Flush();
			}
			
			writer.WriteLine("</module>");
			
			writer.Flush();
			
			// A successful write counts as a fresh load and clears the modified flag, so the next
			// edit notifies again.
			loadDate = DateTime.UtcNow;
			isModified = false;
		}
		
		#endregion
		
		public int AddRef()
		{
			return ++refCount;
		}
		
		/// <summary>
		/// Throws at zero rather than letting the count go negative.
		/// </summary>
		public int ReleaseRef()
		{
			if(refCount == 0)
			{
				throw new Exception("Unable to release when reference count is zero.");
			}
			
			return --refCount;
		}

		public override string ToString()
		{
			return moduleName;
		}
	}
}
