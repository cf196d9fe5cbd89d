/*
 * Caches read-only modules loaded from text assets, keyed both by asset and by lower-cased name.
 * GetOrLoadModule creates and parses a module on its first request, and FindModule looks modules
 * up by name without regard to case, with an optional fallback helper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZa
{
	public static class ScriptModuleLoader
	{
		static List<ScriptModule> moduleList = new List<ScriptModule>();
		
		static Dictionary<TextAsset,ScriptModule> loadedModules = new Dictionary<TextAsset, ScriptModule>();
		static Dictionary<string,ScriptModule> modulesByName = new Dictionary<string, ScriptModule>();
		
		/// <summary>
		/// Cache for GetAvailableModuleNames, cleared whenever a new module is loaded.
		/// </summary>
		static string[] availableModules = null;

		internal static FindModuleDelegate findModuleHelper = null;

		public static ScriptModule GetOrLoadModule(TextAsset moduleAsset, ObjectDB moduleDB)
		{
			ScriptModule module;
			
			if(!loadedModules.TryGetValue(moduleAsset, out module))
			{
				module = new ScriptModule(true, moduleAsset.name);
				
				moduleList.Add(module);
				
				availableModules = null;
				
				// The module is registered before parsing, so a dependency load during parsing
				// that asks for this asset gets this instance. A later asset whose name differs
				// only in case replaces the name entry.
				loadedModules.Add(moduleAsset, module);
				modulesByName[module.Name.ToLower()] = module;
				
				module.ParseTextAsset(moduleAsset, moduleDB);
			}

			return module;
		}
		
		public static ScriptModule FindModule(string moduleName, bool allowHelper)
		{
			ScriptModule module;
			
			// Names are lower-cased on both sides, so "Math" and "math" match; the helper receives
			// the name as given.
			if(modulesByName.TryGetValue(moduleName.ToLower(), out module))
			{
				return module;
			}
			else
			{
				if(allowHelper && findModuleHelper != null)
				{
					return findModuleHelper(moduleName);
				}
				else
				{
					return null;
				}
			}
		}
		
		public static string[] GetAvailableModuleNames()
		{
			if(availableModules == null)
			{
				// Slot 0 holds a prompt entry and modules follow in load order, so two loaded
				// modules give an array of three; the cached array itself is returned.
				availableModules = new string[1 + moduleList.Count];
				
				availableModules[0] = "- Select Module to load -";
				
				for(int i = 0;i < moduleList.Count;i++)
				{
					availableModules[1 + i] = moduleList[i].Name;
				}
			}
			
			return availableModules;
		}
		
		internal static void ResolveModuleLinks()
		{
			if(loadedModules != null)
			{
				for(int i = 0;i < moduleList.Count;i++)
				{
					moduleList[i].ResolveModuleLinks();
				}
			}
		}
		
		public delegate ScriptModule FindModuleDelegate(string moduleName);
	}
}
