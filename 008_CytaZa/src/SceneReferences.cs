/*
 * Turns a script node and property name into a scene object by working out the collection name and
 * the stage or function key from where the node sits, then delegating to the static
 * SceneConnectionDB lookup.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace CytaZa
{
#pragma warning disable 0618 
	// Used to look up scene objects for CytaZa scripts and libraries
	internal static class SceneReferences
	{
		/// <summary>
		/// Walks from node to stage to library. Inside a script it looks up by function when the
		/// stage has one and by stage index otherwise; outside a script it uses the library name
		/// and the function. A missing node, stage or library gives null.
		/// </summary>
		[Obsolete("Use the new ScriptReferences system instead.")]
		public static UnityEngine.Object GetSceneObject(ScriptNode node, string propName)
		{
			if(node != null)
			{
				ScriptStage stage = node.Stage;
				if(stage != null)
				{
					ScriptLibrary library = stage.Library;
					if(library != null)
					{
						Script script = library.Script;
						ScriptFunction function = stage.Function;

						if(script != null)
						{
							if(function != null)
								return GetScriptSceneObject(script.ScriptName, function.Name, node.ID, propName);

							return GetScriptSceneObject(script.ScriptName, stage.StageIndex, node.ID, propName);
						}
						else
							return GetLibrarySceneObject(library.Name, function.Name, node.ID, propName);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Collection names carry an "S:" prefix for scripts and "M:" for libraries and are
		/// lowercased, so a script and a library with the same name get separate keys.
		/// </summary>
		private static UnityEngine.Object GetScriptSceneObject(string scriptName, int stageIndex, ulong nodeID, string propName)
		{
			return GetSceneObject("S:" + scriptName.ToLower(), stageIndex, nodeID, propName);
		}

		private static UnityEngine.Object GetScriptSceneObject(string scriptName, string funcName, ulong nodeID, string propName)
		{
			return GetSceneObject("S:" + scriptName.ToLower(), funcName, nodeID, propName);
		}

		private static UnityEngine.Object GetLibrarySceneObject(string libraryName, string funcName, ulong nodeID, string propName)
		{
			return GetSceneObject("M:" + libraryName.ToLower(), funcName, nodeID, propName);
		}

		private static UnityEngine.Object GetSceneObject(string entryName, int stageIndex, ulong nodeID, string propName)
		{
			return SceneConnectionDB.GetSceneObject(entryName, stageIndex, nodeID, propName);
		}

		private static UnityEngine.Object GetSceneObject(string entryName, string funcName, ulong nodeID, string propName)
		{
			return SceneConnectionDB.GetSceneObject(entryName, funcName, nodeID, propName);
		}
	}
}
