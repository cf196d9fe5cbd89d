using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZa
{
	public static class ScriptManager
	{
		/// <summary>
		/// Lists keep load order for indexing and iteration, and dictionaries give lookup by GUID;
		/// every add or clear must touch both.
		/// </summary>
		static List<Script> scriptList = new List<Script>();
		static List<ScriptLibrary> libraryList = new List<ScriptLibrary>();
		static Dictionary<Guid, Script> loadedScripts = new Dictionary<Guid, Script>();
		static Dictionary<Guid, ScriptLibrary> loadedLibraries = new Dictionary<Guid, ScriptLibrary>();
		static string[] availableLibraryNames = null;

		/// <summary>
		/// Only filled and emptied in the editor while not playing.
		/// </summary>
		static List<Guid> usedSceneRefGuids = new List<Guid>();

		internal delegate Script FindEditorScriptDelegate(Guid scriptGuid);
		/// <summary>
		/// While any of these delegates is null, the method that uses it returns null.
		/// </summary>
		internal static FindEditorScriptDelegate findEditorScript = null;
		internal static FindEditorScriptDelegate getOrLoadEditorScript = null;

		internal delegate ScriptLibrary FindEditorLibraryDelegate(Guid libGuid);
		internal static FindEditorLibraryDelegate findEditorLibrary = null;

		internal delegate ScriptLibrary FindEditorLibraryByNameDelegate(string libName);
		internal static FindEditorLibraryByNameDelegate findEditorLibraryByName = null;
		internal static FindEditorLibraryDelegate getOrLoadEditorLibrary = null;

		internal delegate TextAsset FindTextAsset(Guid assetGuid, out bool isEditorAsset);
		internal static FindTextAsset findTextAsset = null;

		/// <summary>Create new script object in scriptList and loadedScripts lists if currently not existing.
		/// Then call ParseTextAsset method on the Script object.</summary>
		public static Script GetOrLoadScript(Guid scriptGuid, TextAsset scriptAsset, bool isEditorScript)
		{
			Script script;
			if (!loadedScripts.TryGetValue(scriptGuid, out script))
			{
				script = new Script(true, isEditorScript, scriptGuid, scriptAsset.name, string.Format("Cached({0})", scriptAsset.name));
				// The script is registered before ParseTextAsset runs, so any lookup of this GUID
				// during parsing returns this object instead of creating a second one.
				scriptList.Add(script);
				loadedScripts.Add(scriptGuid, script);
				script.ParseTextAsset(scriptAsset);
			}
			return script;
		}

		/// <summary>Create or load a read-only script from its text asset OR create or load the editor script.
		/// Returns null if the application is not running in the editor or if no script could be found.
		/// To load an editor script use this method with the isReadOnly parameter value of 'false'.</summary>
		public static Script GetOrLoadScriptInEditor(Guid scriptGuid, bool isReadOnly)
		{
			if (Application.isEditor)
			{
				if (isReadOnly)
				{
					if (findTextAsset != null)
					{
						bool isEditorAsset;
						TextAsset scriptAsset = findTextAsset(scriptGuid, out isEditorAsset);
						if (scriptAsset != null)
							return GetOrLoadScript(scriptGuid, scriptAsset, isEditorAsset);
					}
				}
				else
				{
					if (getOrLoadEditorScript != null)
						return getOrLoadEditorScript(scriptGuid);
				}
			}
			return null;
		}

		/// <summary>Create new library object in libraryList and loadedLibraries lists if currently not existing.
		/// Then call ParseTextAsset method on the Library object.</summary>
		public static ScriptLibrary GetOrLoadLibrary(Guid libraryGuid, TextAsset libraryAsset, bool isEditorLib)
		{
			ScriptLibrary lib;
			if (!loadedLibraries.TryGetValue(libraryGuid, out lib))
			{
				lib = new ScriptLibrary(true, isEditorLib, libraryGuid, libraryAsset.name);
				libraryList.Add(lib);
				// Clears the cached name array so the next GetAvailableLibraryNames call rebuilds
				// it with this library included.
				availableLibraryNames = null;
				loadedLibraries.Add(libraryGuid, lib);
				lib.ParseTextAsset(libraryAsset, false);
			}
			return lib;
		}

		/// <summary>Create or load a read-only library from its text asset OR create or load the editor library.
		/// Returns null if the application is not running in the editor or if no library could be found.
		/// To load an editor library use this method with the isReadOnly parameter value of 'false'.</summary>
		public static ScriptLibrary GetOrLoadLibraryInEditor(Guid libraryGuid, bool isReadOnly)
		{
			if (Application.isEditor)
			{
				if (isReadOnly)
				{
					if (findTextAsset != null)
					{
						bool isEditorAsset;
						TextAsset libAsset = findTextAsset(libraryGuid, out isEditorAsset);
						if (libAsset != null)
							return GetOrLoadLibrary(libraryGuid, libAsset, isEditorAsset);
					}
				}
				else
				{
					if (getOrLoadEditorLibrary != null)
						return getOrLoadEditorLibrary(libraryGuid);
				}
			}
			return null;
		}

		/// <summary>Two-pass loading of many library assets at one time so that lib links can get resolved
		/// within all libraries.</summary>
		internal static void LoadLibraries(ReferenceDB.RefLibrary[] libraries)
		{
			// A slot stays null when that GUID was already loaded, so PostParse runs only on
			// libraries created by this call.
			ScriptLibrary[] parsedLibs = new ScriptLibrary[libraries.Length];

			for (int i = 0; i < libraries.Length; ++i)
			{
				// new Guid(string) throws FormatException on a malformed string; entries before it
				// are already registered by then.
				Guid libraryGuid = new Guid(libraries[i].guid);
				TextAsset libraryAsset = libraries[i].libAsset;
				ScriptLibrary lib;
				if (!loadedLibraries.TryGetValue(libraryGuid, out lib))
				{
					lib = new ScriptLibrary(true, false, libraryGuid, libraryAsset.name);
					libraryList.Add(lib);
					availableLibraryNames = null;
					loadedLibraries.Add(libraryGuid, lib);
					// Passing true here, unlike the single-library loader, goes with the separate
					// PostParse pass below.
					lib.ParseTextAsset(libraryAsset, true);
					parsedLibs[i] = lib;
				}
				else
					parsedLibs[i] = null;
			}

			// PostParse waits until every library in the batch is registered and parsed, because
			// lib links can only be resolved then.
			for (int i = 0; i < parsedLibs.Length; ++i) //! need it separatedly because of lib links that can only be
			{                                                //! resolved when all libs are initialized and parsed
				if (parsedLibs[i] != null)
					parsedLibs[i].PostParse();
			}
		}

		/// <summary>If the script associated with the guid param is currently loaded, returns the script object.</summary>
		public static Script FindScript(Guid guid)
		{
			Script script;
			if (loadedScripts.TryGetValue(guid, out script))
				return script;
			return null;
		}

		/// <summary>Get the script in editor with associated guid. Returns null if called when not in editor.</summary>
		public static Script FindEditorScript(Guid guid)
		{
			if (findEditorScript != null)
				return findEditorScript(guid);
			return null;
		}

		/// <summary>If the library associated with the guid param is currently loaded, returns the library object.</summary>
		public static ScriptLibrary FindLibrary(Guid guid)
		{
			ScriptLibrary lib;
			if (loadedLibraries.TryGetValue(guid, out lib))
				return lib;
			return null;
		}

		/// <summary>Get the library in editor with associated guid. Returns null if called when not in editor.</summary>
		public static ScriptLibrary FindEditorLibrary(Guid guid)
		{
			if (findEditorLibrary != null)
				return findEditorLibrary(guid);
			return null;
		}

		/// <summary>Get the library in editor with associated name. Returns null if called when not in editor.</summary>
		[Obsolete("Use library GUIDs rather than library names.", false)]
		public static ScriptLibrary FindEditorLibrary(string libraryName)
		{
			if (findEditorLibraryByName != null)
				return findEditorLibraryByName(libraryName);
			return null;
		}

		/// <summary>Returns a new scene reference GUID that is not yet registered and registers it. Only works in the
		/// editor while not playing; otherwise returns Guid.Empty.</summary>
		public static Guid GetNewSceneRefGUID()
		{
			if (Application.isEditor && !Application.isPlaying)
			{
				bool inUse = false;
				Guid g = Guid.Empty;
				// A fresh GUID is drawn until it is not in usedSceneRefGuids, so the returned
				// value is never one already registered here.
				do
				{
					g = System.Guid.NewGuid();
					inUse = usedSceneRefGuids.Contains(g);
				}
				while (inUse);
				usedSceneRefGuids.Add(g);
				return g;
			}
			return Guid.Empty;
		}

		/// <summary>Scene reference GUIDs are not allowed to have collisions. In the editor while not playing, registers
		/// the GUID and returns true, or logs an error and returns false if it is already registered.
		/// Always returns true otherwise.</summary>
		public static bool RegisterSceneReferenceGUID(Guid refGuid)
		{
			if (Application.isEditor && !Application.isPlaying)
			{
				if (!usedSceneRefGuids.Contains(refGuid))
				{
					usedSceneRefGuids.Add(refGuid);
					return true;
				}
				Debug.LogError(string.Format("[ScriptManager] A conflict in scene reference GUIDs found at {0}. Be aware that" +
					" this might break scene references in different scenes using this GUID.", refGuid.ToString()));
				return false;
			}
			else
			{
				// Outside edit mode nothing is tracked, so any GUID, including duplicates, is
				// accepted.
				return true;
			}
		}

		/// <summary>Makes this GUID available again for allocation in scene references.</summary>
		public static void ReleaseSceneReferenceGUID(Guid refGuid)
		{
			if (Application.isEditor && !Application.isPlaying)
				usedSceneRefGuids.Remove(refGuid);
		}

		/// <summary>Refreshes the scene references of all loaded scripts and libraries.</summary>
		internal static void RefreshSceneReferences()
		{
			for (int i = 0; i < scriptList.Count; ++i)
				scriptList[i].RefreshSceneReferences();
			for (int i = 0; i < libraryList.Count; ++i)
				libraryList[i].RefreshSceneReferences();
		}
		#region load scripts from library assets and set libs as default links
		/// <summary>Get an array of names. First array element is "- Select Library to load -", following array
		/// elements are the names of loaded libraries. The array is cached and rebuilt after a new library was loaded.</summary>
		public static string[] GetAvailableLibraryNames()
		{
			if (availableLibraryNames == null)
			{
				// One extra slot for the placeholder, e.g. 3 loaded libraries give 4 entries, and
				// entry n names libraryList[n - 1].
				availableLibraryNames = new string[1 + libraryList.Count];
				availableLibraryNames[0] = "- Select Library to load -";
				for (int i = 0; i < libraryList.Count; ++i)
					availableLibraryNames[1 + i] = libraryList[i].Name;
			}
			return availableLibraryNames;
		}

		/// <summary>Get a reference to a library by its index in the order of library loading. Returns null if the
		/// index is out of range.</summary>
		public static ScriptLibrary GetLibraryAtIndex(int index)
		{
			// Zero-based over load order, so a name-array index must have 1 subtracted before it
			// is passed here.
			if (index >= 0 && index < libraryList.Count)
				return libraryList[index];
			return null;
		}
		#endregion
		/// <summary>Resolves the library links of all loaded libraries.</summary>
		internal static void ResolveLibraryLinks()
		{
			if (libraryList != null)
			{
				for (int i = 0; i < libraryList.Count; ++i)
					libraryList[i].ResolveLibraryLinks();
			}
		}

		/// <summary>Disposes and unloads all loaded scripts and libraries.</summary>
		internal static void UnloadEverything()
		{
			// Each object is disposed before the collections are cleared, since the collections
			// hold the only references kept here.
			for (int i = 0; i < scriptList.Count; ++i)
				scriptList[i].Dispose();
			scriptList.Clear();
			loadedScripts.Clear();

			for (int i = 0; i < libraryList.Count; ++i)
				libraryList[i].Dispose();
			libraryList.Clear();
			loadedLibraries.Clear();
		}
	}
}
