/*
 * Keeps a registry of loaded script libraries and scripts and passes changes to functions and
 * variables on to them. Each registered object is removed again when its Disposed event fires, and
 * each list goes back to null once it empties. A change to something owned by a script is sent
 * only to that script. Otherwise every loaded library is told, then the loadAllScripts delegate
 * runs, then every loaded script is told. Outside code hooks in by assigning the internal
 * delegates, which are invoked on modification and reimport.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// Used to notify what libraries and scripts need to update if a function or variable was changed, etc.
	/// </summary>
	public static class ScriptModifications
	{
		//Loaded stuff to track
		static List<ScriptLibrary> loadedLibraries = null;
		/// <summary>
		/// Both lists are null whenever empty, so every reader checks for null before looping.
		/// </summary>
		static List<Script> loadedScripts = null;

		/// <summary>
		/// A delegate to be called when a script is modified.
		/// </summary>
		internal static ScriptDelegate onScriptModified = null;
		/// <summary>
		/// A delegate to be called when a library is modified.
		/// </summary>
		internal static LibraryDelegate onLibraryModified = null;

		/// <summary>
		/// Invoked from ReimportedScript with no other work; ReimportedLibrary invokes its
		/// counterpart only after notifying the loaded libraries and scripts.
		/// </summary>
		internal static ScriptDelegate onScriptReimported = null;
		internal static LibraryDelegate onLibraryReimported = null;

		/// <summary>
		/// Run just before a broadcast reaches the script list; an exception it throws is logged
		/// and the broadcast goes on.
		/// </summary>
		internal static LoadAllScriptsDelegate loadAllScripts = null;

		internal static void AddLoadedLibrary( ScriptLibrary library )
		{
			if (loadedLibraries == null)
				loadedLibraries = new List<ScriptLibrary>();
			loadedLibraries.Add( library );
			// The Disposed subscription lets a disposed library drop itself from the registry;
			// adding the same library twice gives two entries and two handlers, and each removal
			// takes away one of each.
			library.Disposed += Library_Disposed;
		}

		internal static void RemoveLoadedLibrary( ScriptLibrary library )
		{
			if (loadedLibraries != null)
			{
				loadedLibraries.Remove( library );
				library.Disposed -= Library_Disposed;

				// Resets to null so the lazy creation in AddLoadedLibrary starts a fresh list next
				// time.
				if (loadedLibraries.Count == 0)
					loadedLibraries = null;
			}
		}

		internal static void AddLoadedScript( Script script )
		{
			if (loadedScripts == null)
				loadedScripts = new List<Script>();
			loadedScripts.Add( script );
			script.Disposed += Script_Disposed;
		}
		internal static void RemoveLoadedScript( Script script )
		{
			if (loadedScripts != null)
			{
				loadedScripts.Remove( script );
				script.Disposed -= Script_Disposed;

				if (loadedScripts.Count == 0)
					loadedScripts = null;
			}
		}

		static void Library_Disposed( ScriptLibrary library )
		{
			RemoveLoadedLibrary( library );
		}
		static void Script_Disposed( Script script )
		{
			RemoveLoadedScript( script );
		}

		internal static void OnModified( Script script )
		{
			if (onScriptModified != null)
				onScriptModified( script );
		}
		internal static void OnModified( ScriptLibrary library )
		{
			if (onLibraryModified != null)
				onLibraryModified( library );
		}

		static void MakeSureScriptsAreLoaded()
		{
			if (loadAllScripts != null)
			{
				try
				{
					// Caught so a failing loader cannot stop the script loop that follows in the
					// caller.
					loadAllScripts();
				}
				catch( Exception e )
				{
					Debug.LogException( e );
				}
			}
		}

		internal static void UpdatedFunction( ScriptFunction function )
		{
			// A function with an owning script is reported only to that script; a function without
			// one is broadcast to all libraries and scripts.
			if (function.Script != null)
			{
				function.Script.OnFunctionChanged( function );
			}
			else
			{
				//Update all libraries & scripts
				if (loadedLibraries != null)
				{
					for (int i = 0; i < loadedLibraries.Count; i++)
						loadedLibraries[i].OnFunctionChanged( function );
				}
				// Called between the two loops, so the script list is read only after the loader
				// has run.
				MakeSureScriptsAreLoaded();
				if (loadedScripts != null)
				{
					for (int i = 0; i < loadedScripts.Count; i++)
						loadedScripts[i].OnFunctionChanged( function );
				}
			}
		}

		internal static void RenamedFunction( ScriptFunction function )
		{
			if (function.Script != null)
			{
				function.Script.OnRenamedFunction( function );
			}
			else
			{
				//Update all libraries & scripts
				if (loadedLibraries != null)
				{
					for (int i = 0; i < loadedLibraries.Count; i++)
						loadedLibraries[i].OnRenamedFunction( function );
				}
				MakeSureScriptsAreLoaded();
				if (loadedScripts != null)
				{
					for (int i = 0; i < loadedScripts.Count; i++)
						loadedScripts[i].OnRenamedFunction( function );
				}
			}
		}

		internal static void RemoveFunction( ScriptFunction function )
		{
			if (function.Script != null)
			{
				function.Script.OnFunctionRemoved( function );
			}
			else
			{
				if (loadedLibraries != null)
				{
					for (int i = 0; i < loadedLibraries.Count; i++)
						loadedLibraries[i].OnFunctionRemoved( function );
				}
				MakeSureScriptsAreLoaded();
				if (loadedScripts != null)
				{
					for (int i = 0; i < loadedScripts.Count; i++)
						loadedScripts[i].OnFunctionRemoved( function );
				}
			}
		}

		internal static void UpdatedVariable( IScriptVariable variable )
		{
			// The owning script is used only when both the library and its Script are set; a
			// library without a Script falls through to the full broadcast.
			if (variable.Library != null && variable.Library.Script != null)
			{
				variable.Library.Script.OnVariableChanged( variable );
			}
			else
			{
				if (loadedLibraries != null) //Update all libraries
				{
					for (int i = 0; i < loadedLibraries.Count; i++)
						loadedLibraries[i].OnVariableChanged( variable );
				}
				MakeSureScriptsAreLoaded();
				if (loadedScripts != null) //Update all scripts
				{
					for (int i = 0; i < loadedScripts.Count; i++)
						loadedScripts[i].OnVariableChanged( variable );
				}
			}
		}

		internal static void RemoveVariable( IScriptVariable variable )
		{
			// Non-local variables follow the same routing as UpdatedVariable, while local ones are
			// never broadcast.
			if (!variable.IsLocal) //Static / shared
			{
				//If found within a library, update that library's scripts or the library
				if (variable.Library != null && variable.Library.Script != null)
				{
					variable.Library.Script.OnVariableRemoved( variable );
				}
				else //Unknown library, just update all libraries
				{
					if (loadedLibraries != null)
					{
						for (int i = 0; i < loadedLibraries.Count; i++)
							loadedLibraries[i].OnVariableRemoved( variable );
					}
					MakeSureScriptsAreLoaded();
					if (loadedScripts != null)
					{
						for (int i = 0; i < loadedScripts.Count; i++)
							loadedScripts[i].OnVariableRemoved( variable );
					}
				}
			}
			else //Local variable
			{
				//Check if variable is within a library first
				ScriptLibrary library = variable.Library;
				// A local variable with no library notifies nobody; with a library but no Script,
				// only that library hears of it.
				if (library != null)
				{
					if (library.Script != null)
					{
						library.Script.OnVariableRemoved( variable );
					}
					else
					{
						library.OnVariableRemoved( variable );
					}
				}
			}
		}

		internal static void ReimportedScript( Script script )
		{
			if (onScriptReimported != null)
				onScriptReimported( script );
		}
		internal static void ReimportedLibrary( ScriptLibrary library )
		{
			if (loadedLibraries != null)
			{
				for (int i = 0; i < loadedLibraries.Count; i++)
				{
					// The reimported library is skipped so it is not told about itself; unlike the
					// change broadcasts, no script loading is attempted before the script loop.
					if (loadedLibraries[i] != library)
						loadedLibraries[i].OnLibraryReimport( library );
				}
			}
			if (loadedScripts != null)
			{
				for (int i = 0; i < loadedScripts.Count; i++)
					loadedScripts[i].OnLibraryReimport( library );
			}

			// Runs after every loaded library and script has handled the reimport.
			if (onLibraryReimported != null)
				onLibraryReimported( library );
		}

		/// <summary>
		/// Called when we should try to resolve missing dependencies / libraries.
		/// </summary>
		internal static void ResolveLibraryLinks()
		{
			// Only libraries are asked to resolve links; scripts are not touched here.
			if (loadedLibraries != null)
			{
				for (int i = 0; i < loadedLibraries.Count; i++)
				{
					loadedLibraries[i].ResolveLibraryLinks();
				}
			}
		}

		//Delegates
		internal delegate void ScriptDelegate( Script script );
		internal delegate void LibraryDelegate( ScriptLibrary library );

		internal delegate void LoadAllScriptsDelegate();
	}
}
