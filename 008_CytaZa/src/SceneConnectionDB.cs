/*
 * Stores and resolves links from script graph nodes to Unity scene objects as a tree: a named
 * collection, then either a numbered stage or a named function, then a node keyed by a 64-bit ID,
 * then a property name mapped to an object. Unity saves only the serialized arrays and lists, so
 * each level rebuilds a lookup dictionary from them in Initialize, and Add, Remove and Clean
 * update both together. Each instance registers itself in a static list on Awake and leaves it on
 * OnDestroy. The static GetSceneObject methods search that list in order, collecting databases
 * first if no Awake has run yet. Function names are lowercased on the public add, remove and find
 * paths that take one, so function keys match regardless of case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZa
{
	// Database used by Script and ScriptLibrary to look up (named) objects in the current scene
	[AddComponentMenu("")]
	public class SceneConnectionDB : MonoBehaviour
	{
		// Private
		[Serializable]
		internal struct NodeID
		{
			/// <summary>
			/// The 64-bit ID is saved through two serialized int fields, the low 32 bits in part1
			/// and the high 32 bits in part2.
			/// </summary>
			[SerializeField] private int part1;
			[SerializeField] private int part2;

			private NodeID(ulong value)
			{
				// Unchecked casts keep the bit pattern: 0x1FFFFFFFF gives part1 = -1 and part2 =
				// 1.
				part1 = unchecked((int)(value & 0xFFFFFFFF));
				part2 = unchecked((int)((value >> 32) & 0xFFFFFFFF)); 
			}

			/// <summary>
			/// Casting each half to uint before widening stops sign extension; without it part1 =
			/// -1 would fill the high 32 bits with ones. With part1 = -1 and part2 = 1 the result
			/// is 0xFFFFFFFF | (1 &lt;&lt; 32) = 0x1FFFFFFFF.
			/// </summary>
			public static implicit operator ulong(NodeID id) { return unchecked((ulong)((uint)id.part1) | ((ulong)((uint)id.part2) << 32)); }
			/// <summary>
			/// These two conversions let EntryNode.nodeID be assigned from a ulong and read back as
			/// a ulong dictionary key.
			/// </summary>
			public static implicit operator NodeID(ulong id) { return new NodeID(id); }
		}

		/// <summary>
		/// Holds every link for one collection name: stages addressed by index and functions
		/// addressed by name.
		/// </summary>
		[Serializable]
		private class EntryCollection
		{
			public string name;
			/// <summary>
			/// The index in this array is the stage index, so it can hold empty stages as padding
			/// in front of a used one.
			/// </summary>
			[SerializeField] private EntryStage[] stages;
			[SerializeField] private EntryFunction[] functions;

			/// <summary>
			/// Not serialized, so after loading it stays null until Initialize runs, and lookups by
			/// function name fail until then.
			/// </summary>
			private Dictionary<string, EntryFunction> functionMap;

			/// <summary>
			/// A function entry counts as content even when its own stage holds no nodes; only
			/// stage contents are checked deeply.
			/// </summary>
			public bool IsEmpty
			{
				get
				{
					if(stages != null)
					{
						for(int i = 0; i < stages.Length; i++)
						{
							if(!stages[i].IsEmpty)
								return false;
						}
					}

					if(functions != null && functions.Length > 0)
						return false;

					return true;
				}
			}

			/// <summary>
			/// Stages are initialized on every call, but the function map is built only once; a
			/// repeated function name in the array would make Dictionary.Add throw.
			/// </summary>
			public void Initialize()
			{
				if(stages != null)
				{
					for(int i = 0; i < stages.Length; i++)
						stages[i].Initialize();
				}

				if(functionMap == null)
				{
					functionMap = new Dictionary<string, EntryFunction>();

					if(functions != null)
					{
						for(int i = 0; i < functions.Length; i++)
						{
							functionMap.Add(functions[i].Name, functions[i]);
							functions[i].Initialize();
						}
					}
				}
			}

			/// <summary>
			/// A negative or out-of-range stage index gives false rather than an exception.
			/// </summary>
			public bool TryFindObject(int stageIndex, ulong nodeID, string propName, out UnityEngine.Object result)
			{
				if(stages != null && stageIndex >= 0 && stageIndex < stages.Length)
					return stages[stageIndex].TryFindObject(nodeID, propName, out result);
				
				result = null;
				return false;
			}

			public bool TryFindObject(string funcName, ulong nodeID, string propName, out UnityEngine.Object result)
			{
				EntryFunction function;
				if(functionMap != null && functionMap.TryGetValue(funcName, out function))
					return function.TryFindObject(nodeID, propName, out result);
				
				result = null;
				return false;
			}

			/// <summary>
			/// Grows the array to stageIndex + 1 and fills the gap with new empty stages; with 2
			/// stages and index 4 the array becomes length 5 with slots 2 to 4 new. Callers filter
			/// out negative indices.
			/// </summary>
			public void AddConnection(int stageIndex, ulong nodeID, string propName, UnityEngine.Object obj)
			{
				if(stages == null)
				{
					stages = new EntryStage[stageIndex + 1];
					for(int i = 0; i < stages.Length; i++)
						stages[i] = new EntryStage();
				}

				if(stageIndex >= stages.Length)
				{
					EntryStage[] newStages = new EntryStage[stageIndex + 1];
					for(int i = 0; i < stages.Length; i++)
						newStages[i] = stages[i];

					for(int i = stages.Length; i < newStages.Length; i++)
						newStages[i] = new EntryStage();

					stages = newStages;
				}

				stages[stageIndex].AddConnection(nodeID, propName, obj);
			}

			/// <summary>
			/// A new function is appended to the array, which grows by one, and is also added to
			/// the map, so both hold the same function object.
			/// </summary>
			public void AddConnection(string funcName, ulong nodeID, string propName, UnityEngine.Object obj)
			{
				if(functionMap == null)
					functionMap = new Dictionary<string, EntryFunction>();

				EntryFunction function;
				if(!functionMap.TryGetValue(funcName, out function))
				{
					int count = functions != null ? functions.Length + 1 : 1;
					EntryFunction[] newFunctions = new EntryFunction[count];
					if(functions != null)
					{
						for(int i = 0; i < functions.Length; i++)
							newFunctions[i] = functions[i];
					}

					function = new EntryFunction(funcName);
					newFunctions[count - 1] = function;

					functions = newFunctions;

					functionMap.Add(funcName, function);
				}

				function.AddConnection(nodeID, propName, obj);
			}

			/// <summary>
			/// The stage slot stays in place even when it empties; trailing empty stages are
			/// trimmed only by Clean.
			/// </summary>
			public bool RemoveConnection(int stageIndex, ulong nodeID, string propName)
			{
				return stages != null && stageIndex >= 0 && stageIndex < stages.Length && stages[stageIndex].RemoveConnection(nodeID, propName);
			}

			public bool RemoveConnection(string funcName, ulong nodeID, string propName)
			{
				EntryFunction function;
				return functionMap != null && functionMap.TryGetValue(funcName, out function) && function.RemoveConnection(nodeID, propName);
			}

			/// <summary>
			/// Cleans each stage and then trims trailing empty stages. With 5 stages whose last
			/// filled one is index 2, count1 = 4 - 2 = 2 and count2 = 5 - 2 = 3, so indices 0 to 2
			/// are kept. If every stage is empty, lastFilledIndex stays -1 and the array keeps its
			/// length.
			/// </summary>
			public void Clean()
			{
				if(stages != null)
				{
					int i;
					for(i = 0; i < stages.Length; i++)
						stages[i].Clean();

					// Trim available stages
					int lastFilledIndex = -1;
					for(int j = stages.Length - 1; j >= 0; j--)
					{
						if(!stages[j].IsEmpty)
						{
							lastFilledIndex = j;
							break;
						}
					}

					if(lastFilledIndex == 0 && stages[0].IsEmpty)
						stages = new EntryStage[0];
					else if(lastFilledIndex != -1 && lastFilledIndex < stages.Length - 1)
					{
						int count1 = (stages.Length - 1) - lastFilledIndex;
						int count2 = stages.Length - count1;
						EntryStage[] newStages = new EntryStage[count2];

						for(int j = 0; j < count2; j++)
							newStages[j] = stages[j];

						stages = newStages;
					}
				}

				// Rebuilds the array with only the functions that still hold nodes after cleaning,
				// and removes the dropped names from the map as well.
				if(functions != null)
				{
					List<EntryFunction> newFunctions = new List<EntryFunction>();
					for(int i = 0; i < functions.Length; i++)
					{
						functions[i].Clean();

						if(!functions[i].IsEmpty)
							newFunctions.Add(functions[i]);
						else if(functionMap != null)
							functionMap.Remove(functions[i].Name);
					}

					functions = newFunctions.ToArray();
				}
			}
		}

		/// <summary>
		/// Wraps a single stage of nodes under one function name.
		/// </summary>
		[Serializable]
		private class EntryFunction
		{
			[SerializeField] private string funcName;
			[SerializeField] private EntryStage stage;

			public string Name { get { return funcName; } }
			public bool IsEmpty { get { return stage == null ? true : stage.IsEmpty; } }
			public EntryFunction() {}
			internal EntryFunction(string funcName) { this.funcName = funcName; }

			public void Initialize()
			{
				if(stage != null)
					stage.Initialize();
			}

			public bool TryFindObject(ulong nodeID, string propName, out UnityEngine.Object result)
			{
				if(stage != null)
					return stage.TryFindObject(nodeID, propName, out result);

				result = null;
				return false;
			}

			public void AddConnection(ulong nodeID, string propName, UnityEngine.Object obj)
			{
				if(stage == null)
					stage = new EntryStage();

				stage.AddConnection(nodeID, propName, obj);
			}

			public bool RemoveConnection(ulong nodeID, string propName)
			{
				return stage == null || stage.RemoveConnection(nodeID, propName);
			}

			public void Clean()
			{
				if(stage != null)
					stage.Clean();
			}
		}

		/// <summary>
		/// Nodes for one stage or function, kept in a serialized list with a dictionary by node ID
		/// rebuilt in Initialize.
		/// </summary>
		[Serializable]
		private class EntryStage
		{
			[SerializeField] private List<EntryNode> nodes;

			private Dictionary<ulong, EntryNode> nodeMap;

			public bool IsEmpty { get { return nodes == null || nodes.Count == 0; } }

			public void Initialize()
			{
				if(nodeMap == null)
				{
					nodeMap = new Dictionary<ulong, EntryNode>();

					if(nodes != null)
					{
						for(int i = 0; i < nodes.Count; i++)
						{
							// nodes[i].nodeID converts implicitly from NodeID to ulong here.
							nodeMap.Add(nodes[i].nodeID, nodes[i]);
							nodes[i].Initialize();
						}
					}
				}
			}

			public bool TryFindObject(ulong nodeID, string propName, out UnityEngine.Object result)
			{
				EntryNode node;
				if(nodeMap != null && nodeMap.TryGetValue(nodeID, out node))
					return node.TryFindObject(propName, out result);

				result = null;
				return false;
			}

			/// <summary>
			/// A node is created on its first property link and added to both the list and the map.
			/// </summary>
			public void AddConnection(ulong nodeID, string propName, UnityEngine.Object obj)
			{
				if(nodes == null)
					nodes = new List<EntryNode>();

				if(nodeMap == null)
					nodeMap = new Dictionary<ulong, EntryNode>();

				EntryNode node;
				if(!nodeMap.TryGetValue(nodeID, out node))
				{
					node = new EntryNode();
					node.nodeID = nodeID;
					nodes.Add(node);
					nodeMap.Add(nodeID, node);
				}

				node.AddConnection(propName, obj);
			}

			/// <summary>
			/// Once its last property is gone, the node leaves both list and map, so IsEmpty on
			/// this stage stays accurate.
			/// </summary>
			public bool RemoveConnection(ulong nodeID, string propName)
			{
				EntryNode node;
				if(nodeMap != null && nodeMap.TryGetValue(nodeID, out node))
				{
					if(node.RemoveConnection(propName))
					{
						if(node.IsEmpty)
						{
							if(nodes != null)
								nodes.Remove(node);

							nodeMap.Remove(nodeID);
						}

						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// The index advances only when nothing was removed, because RemoveAt shifts later
			/// nodes down into slot j.
			/// </summary>
			public void Clean()
			{
				if(nodes != null)
				{
					int j = 0;
					while(j < nodes.Count)
					{
						nodes[j].Clean();

						if(nodes[j].IsEmpty)
						{
							if(nodeMap != null)
								nodeMap.Remove(nodes[j].nodeID);

							nodes.RemoveAt(j);
						}
						else
						{
							j++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Property-name-to-object links for one node.
		/// </summary>
		[Serializable]
		private class EntryNode
		{
			[SerializeField] internal NodeID nodeID;

			[SerializeField] private List<EntryInput> inputs;

			/// <summary>
			/// Maps straight to the object rather than to the EntryInput, so removals must also be
			/// made from inputs by property name.
			/// </summary>
			private Dictionary<string, UnityEngine.Object> inputMap;

			public bool IsEmpty { get { return inputs == null || inputs.Count == 0; } }

			public void Initialize()
			{
				if(inputMap == null)
				{
					inputMap = new Dictionary<string, UnityEngine.Object>();

					if(inputs != null)
					{
						for(int i = 0; i < inputs.Count; i++)
							inputMap.Add(inputs[i].propName, inputs[i].obj);
					}
				}
			}

			public bool TryFindObject(string propName, out UnityEngine.Object result)
			{
				if(inputMap != null)
					return inputMap.TryGetValue(propName, out result);

				result = null;
				return false;
			}

			/// <summary>
			/// Adding a property that already exists replaces it: the old entry is removed first,
			/// so Dictionary.Add does not throw on the duplicate key.
			/// </summary>
			public void AddConnection(string propName, UnityEngine.Object obj)
			{
				if(inputs == null)
					inputs = new List<EntryInput>();

				if(inputMap == null)
					inputMap = new Dictionary<string, UnityEngine.Object>();

				if(inputMap.ContainsKey(propName))
					RemoveConnection(propName); // Just in case some ghosts are hanging around in the lists	

				EntryInput input = new EntryInput();
				input.propName = propName;
				input.obj = obj;
				inputs.Add(input);
				inputMap.Add(propName, obj);
			}

			/// <summary>
			/// Removes the first list entry with this name and the map key; it returns true if
			/// either of them held the property.
			/// </summary>
			public bool RemoveConnection(string propName)
			{
				bool result = false;

				if(inputs != null)
				{
					for(int i = 0; i < inputs.Count; i++)
					{
						if(string.Equals(inputs[i].propName, propName))
						{
							result = true;
							inputs.RemoveAt(i);
							break;
						}
					}
				}

				if(inputMap != null)
					result |= inputMap.Remove(propName);

				return result;
			}

			/// <summary>
			/// Drops inputs whose object compares equal to null, which for UnityEngine.Object
			/// includes destroyed objects. The same index-advance pattern as EntryStage.Clean
			/// avoids skipping entries.
			/// </summary>
			public void Clean()
			{
				if(inputs != null)
				{
					int i = 0;
					while(i < inputs.Count)
					{
						if(inputs[i].obj == null) // Object was destroyed
						{
							if(inputMap != null)
								inputMap.Remove(inputs[i].propName);

							inputs.RemoveAt(i);
						}
						else
						{
							i++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Serialized property-name and object pair; its contents are copied into inputMap by
		/// Initialize.
		/// </summary>
		[Serializable]
		private class EntryInput
		{
			public string propName;
			public UnityEngine.Object obj;
		}
		
		// Declaration
		[SerializeField] private List<EntryCollection> entries;
		/// <summary>
		/// Keyed by collection name and rebuilt from entries in Initialize, since it is not
		/// serialized.
		/// </summary>
		private Dictionary<string, EntryCollection> entryMap;

		// Checks if any scene connections have been made. Used for lazy initialization.
		[Obsolete("Use the new ScriptReferences system instead.", false)]
		public bool IsEmpty { get { return entries == null || entries.Count == 0; } }

		// Private
		static bool hasCollected = false;
		/// <summary>
		/// Static, so shared by every instance; in play mode it lets CollectDatabases skip a scene
		/// whose loadedLevel index was already collected.
		/// </summary>
		static int lastCollectedLevelIndex = -1; // Last scene level that was collected. This allows us to know whether we need to re-collect databases or not.
		/// <summary>
		/// Registry searched by the static GetSceneObject methods; its order decides which database
		/// answers first.
		/// </summary>
		private static List<SceneConnectionDB> sceneDbs = new List<SceneConnectionDB>();

		/// <summary>
		/// Setting hasCollected here stops the static lookups from calling CollectDatabases once
		/// any database has woken.
		/// </summary>
		private void Awake()
		{
			hasCollected = true;
			Initialize();

			if(!sceneDbs.Contains(this))
				sceneDbs.Add(this);
		}

		private void OnDestroy()
		{
			sceneDbs.Remove(this);
		}

		/// <summary>
		/// Builds entryMap once and initializes every collection; later calls do nothing. A
		/// repeated collection name would make Dictionary.Add throw.
		/// </summary>
		[Obsolete("Use the new ScriptReferences system instead.", false)]
		public void Initialize()
		{
			if(entryMap == null)
			{
				entryMap = new Dictionary<string, EntryCollection>();

				if(entries != null)
				{
					for(int i = 0; i < entries.Count; i++)
					{
						entryMap.Add(entries[i].name, entries[i]);
						entries[i].Initialize();
					}
				}
			}
		}

		/// <summary>
		/// Ignores a negative stage index or a null or destroyed object; the named collection is
		/// created on first use.
		/// </summary>
		[Obsolete("Use the new ScriptReferences system instead.", false)]
		public void AddConnection(string entryName, int stageIndex, ulong nodeID, string propName, UnityEngine.Object obj)
		{
			if(stageIndex < 0 || obj == null)
				return;

			if(entries == null)
				entries = new List<EntryCollection>();

			if(entryMap == null)
				entryMap = new Dictionary<string, EntryCollection>();

			EntryCollection entry;
			if(!entryMap.TryGetValue(entryName, out entry))
			{
				entry = new EntryCollection();
				entry.name = entryName;
				entries.Add(entry);
				entryMap.Add(entryName, entry);
			}

			entry.AddConnection(stageIndex, nodeID, propName, obj);
		}

		/// <summary>
		/// Unlike the stage overload, this one does not check obj for null, so a null object can be
		/// stored.
		/// </summary>
		[Obsolete("Use the new ScriptReferences system instead.", false)]
		public void AddConnection(string entryName, string funcName, ulong nodeID, string propName, UnityEngine.Object obj)
		{
			if(entries == null)
				entries = new List<EntryCollection>();

			if(entryMap == null)
				entryMap = new Dictionary<string, EntryCollection>();

			// Lowercasing here and in the find and remove paths makes function names match
			// regardless of case.
			funcName = funcName.ToLower();

			EntryCollection entry;
			if(!entryMap.TryGetValue(entryName, out entry))
			{
				entry = new EntryCollection();
				entry.name = entryName;
				entries.Add(entry);
				entryMap.Add(entryName, entry);
			}

			entry.AddConnection(funcName, nodeID, propName, obj);
		}

		/// <summary>
		/// When the removal empties the collection, the collection is dropped from both the list
		/// and the map.
		/// </summary>
		[Obsolete("Use the new ScriptReferences system instead.", false)]
		public bool RemoveConnection(string entryName, int stageIndex, ulong nodeID, string propName)
		{
			EntryCollection entry;
			if(entryMap != null && entryMap.TryGetValue(entryName, out entry))
			{
				if(entry.RemoveConnection(stageIndex, nodeID, propName))
				{
					if(entry.IsEmpty)
					{
						if(entries != null)
							entries.Remove(entry);

						entryMap.Remove(entryName);
					}

					return true;
				}
			}

			return false;
		}

		[Obsolete("Use the new ScriptReferences system instead.", false)]
		public bool RemoveConnection(string entryName, string funcName, ulong nodeID, string propName)
		{
			if(entryMap != null)
			{
				funcName = funcName.ToLower();

				EntryCollection entry;
				if(entryMap.TryGetValue(entryName, out entry))
				{
					if(entry.RemoveConnection(funcName, nodeID, propName))
					{
						if(entry.IsEmpty)
						{
							if(entries != null)
								entries.Remove(entry);

							entryMap.Remove(entryName);
						}
						
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Cleans each collection in place and removes collections left empty; the index advances
		/// only when nothing was removed.
		/// </summary>
		public void CleanDatabase()
		{
			if(entries != null)
			{
				int i = 0;
				while(i < entries.Count)
				{
					entries[i].Clean();

					if(entries[i].IsEmpty)
					{
						if(entryMap != null)
							entryMap.Remove(entries[i].name);

						entries.RemoveAt(i);
					}
					else
					{
						i++;
					}
				}
			}
		}

		public void ClearDatabase()
		{
			if(entries != null)
				entries.Clear();

			if(entryMap != null)
				entryMap.Clear();
		}

		/// <summary>
		/// Removes one whole collection and every link under it.
		/// </summary>
		public void ClearDatabase(string entryName)
		{
			EntryCollection entry;
			if(entryMap != null && entryMap.TryGetValue(entryName, out entry))
			{
				if(entries != null)
					entries.Remove(entry);

				entryMap.Remove(entryName);
			}
		}

		/// <summary>
		/// Returns null both when no link exists and when the link holds no object; TryFindObject
		/// tells the two apart.
		/// </summary>
		public UnityEngine.Object FindObject(string entryName, int stageIndex, ulong nodeID, string propName)
		{
			EntryCollection entry;
			UnityEngine.Object result;
			if(entryMap != null && entryMap.TryGetValue(entryName, out entry) && entry.TryFindObject(stageIndex, nodeID, propName, out result))
				return result;

			return null;
		}

		public UnityEngine.Object FindObject(string entryName, string funcName, ulong nodeID, string propName)
		{
			if(entryMap != null)
			{
				funcName = funcName.ToLower();

				EntryCollection entry;
				UnityEngine.Object result;
				if(entryMap.TryGetValue(entryName, out entry) && entry.TryFindObject(funcName, nodeID, propName, out result))
					return result;
			}

			return null;
		}

		/// <summary>
		/// Tries to find an object matching the specified criteria.
		/// </summary>
		/// <param name="entryName">Name used to set up the scene reference (e.g. script name, library name).</param>
		/// <param name="stageIndex">Stage that the script node is in. This is only required when retrieving references
		/// from scripts, and not libraries.</param>
		/// <param name="nodeID">Node that object is connected to.</param>
		/// <param name="propName">Name of the property object is connected to.</param>
		/// <param name="result"></param>
		/// <returns>True on success. If true is returned, result can still contain null, which signifies that the object
		/// was connected to a property, it's just that no object was assigned to the property at the time of scene
		/// creation.</returns>
		public bool TryFindObject(string entryName, int stageIndex, ulong nodeID, string propName, out UnityEngine.Object result)
		{
			EntryCollection entry;
			if(entryMap != null && entryMap.TryGetValue(entryName, out entry) && entry.TryFindObject(stageIndex, nodeID, propName, out result))
				return true;

			// Short-circuiting can skip the inner call and leave result unassigned, so it must be
			// set before returning.
			result = null;
			return false;
		}

		/// <summary>
		/// Tries to find an object matching the specified criteria.
		/// </summary>
		/// <param name="entryName">Name used to set up the scene reference (e.g. script or library name).</param>
		/// <param name="funcName">Name of the calling function in the script or library. This is required to determine
		/// node uniqueness.</param>
		/// <param name="nodeID">Node that object is connected to.</param>
		/// <param name="propName">Name of the property object is connected to.</param>
		/// <param name="result"></param>
		/// <returns>True on success. If true is returned, result can still contain null, which signifies that the object
		/// was connected to a property, it's just that no object was assigned to the property at the time of scene
		/// creation.</returns>
		public bool TryFindObject(string entryName, string funcName, ulong nodeID, string propName, out UnityEngine.Object result)
		{
			if(entryMap != null)
			{
				// Lowercased to match the keys stored by AddConnection.
				funcName = funcName.ToLower();

				EntryCollection entry;
				if(entryMap.TryGetValue(entryName, out entry) && entry.TryFindObject(funcName, nodeID, propName, out result))
					return true;
			}

			result = null;
			return false;
		}

		/// <summary>
		/// Collects all SceneConnectionDB objects in the scene and initializes them.
		/// </summary>
		[Obsolete("Use the new ScriptReferences system instead.", false)]
		public static void CollectDatabases()
		{
			// In play mode nothing is done when loadedLevel matches the last collected index;
			// outside play mode it always collects again.
			if(Application.isPlaying)
			{
				if(Application.loadedLevel == lastCollectedLevelIndex)
					return;

				lastCollectedLevelIndex = Application.loadedLevel;
			}

			// FindObjectsOfType returns only active objects, so databases on inactive objects are
			// not registered here.
			SceneConnectionDB[] dbs = FindObjectsOfType<SceneConnectionDB>();
			// The registry is replaced as a whole, dropping instances registered for an earlier
			// scene.
			sceneDbs.Clear();
			sceneDbs.AddRange(dbs);

			// Does nothing for databases whose Awake already built their maps.
			for(int i = 0; i < dbs.Length; i++)
				dbs[i].Initialize();
		}

		/// <summary>
		/// Returns all the currently loaded scene database objects.
		/// </summary>
		[Obsolete("Use the new ScriptReferences system instead.", false)]
		public static IEnumerable<SceneConnectionDB> GetSceneDBs()
		{
			// Returns the live static list, so later Awake, OnDestroy or CollectDatabases calls
			// change what the caller sees.
			return sceneDbs;
		}
		
		/// <summary>
		/// The first database that holds the link decides the answer. If database A links a
		/// destroyed object and database B a live one, the search stops at A and returns null.
		/// </summary>
		[Obsolete("Use the new ScriptReferences system instead.", false)]
		public static UnityEngine.Object GetSceneObject(string entryName, int stageIndex, ulong nodeID, string propName)
		{
			// SceneDBs are collected lazily if Scripts are being run before awake. Otherwise they are initialized in Awake.
			if(!hasCollected)
			{
				hasCollected = true;
				CollectDatabases();
			}

			for(int i = 0; i < sceneDbs.Count; i++)
			{
				UnityEngine.Object result;
				if(sceneDbs[i] != null && sceneDbs[i].TryFindObject(entryName, stageIndex, nodeID, propName, out result))
				{
					// Unity's equality treats a destroyed object as null, so only a live object is
					// returned.
					if(result != null)
						return result;

					return null;
				}
			}

			return null;
		}

		/// <summary>
		/// Same search as the stage overload; TryFindObject lowercases funcName.
		/// </summary>
		[Obsolete("Use the new ScriptReferences system instead.", false)]
		public static UnityEngine.Object GetSceneObject(string entryName, string funcName, ulong nodeID, string propName)
		{
			// SceneDBs are collected lazily if Scripts are being run before awake. Otherwise they are initialized in Awake.
			if(!hasCollected)
			{
				hasCollected = true;
				CollectDatabases();
			}

			for(int i = 0; i < sceneDbs.Count; i++)
			{
				UnityEngine.Object result;
				if(sceneDbs[i] != null && sceneDbs[i].TryFindObject(entryName, funcName, nodeID, propName, out result))
				{
					if(result != null)
						return result;

					return null;
				}
			}

			return null;
		}
	}
}
