/*
 * Stores, as a Unity asset, a list of scene or project objects keyed by GUID strings, plus a list
 * of other script modules this one depends on, each of which pairs a text asset with its own
 * ObjectDB. The serialized objectList holds the data, while objMap is a runtime GUID index that
 * OnEnable rebuilds. Every add, remove, clean and clear method updates both structures together,
 * so lookups by GUID agree with the list. Dependencies are saved unresolved. Their ScriptModule is
 * filled in at runtime by LoadDependencies through a caller-supplied loader, by FindModule's
 * fallback lookup, or by OnModuleReimport.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace CytaZa
{
    public class ObjectDB : ScriptableObject
    {

        /// <summary>
        /// Module is an auto-property, so Unity does not serialize it. After the asset reloads it
        /// stays null until LoadDependencies, FindModule or OnModuleReimport assigns it.
        /// </summary>
        [System.Serializable]
        class Dependency
        {
            public TextAsset moduleAsset;
            public ObjectDB moduleDB;

            public ScriptModule Module
            {
                get;
                internal set;
            }

            /// <summary>
            /// Prefers the text asset's name, falls back to the database's name, and returns null
            /// when both are unset. FindModule matches against this, so an entry holding only a
            /// database is found under the database's name.
            /// </summary>
            public string ModuleName
            {
                get
                {
                    if (moduleAsset != null)
                    {
                        return moduleAsset.name;
                    }
                    else if (moduleDB != null)
                    {
                        return moduleDB.name;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// One stored reference; its guid is also the key of the same instance in objMap.
        /// </summary>
        [System.Serializable]
        class DBObject
        {
            public string guid;
            public UnityEngine.Object obj;
        }
        

        [SerializeField]
        List<Dependency> moduleDependencies;

        [SerializeField]
        List<DBObject> objectList;

        /// <summary>
        /// Not serialized, so it starts empty on every load and depends on OnEnable to mirror
        /// objectList.
        /// </summary>
        Dictionary<string, DBObject> objMap = new Dictionary<string, DBObject>();

        /// <summary>
        /// Counts entries whose object has since been destroyed as well, until CleanDatabase drops
        /// them.
        /// </summary>
        public int ObjectCount => objectList == null ? 0 : objectList.Count;

        /// <summary>
        /// Yields in list order and can yield null for missing or destroyed objects.
        /// </summary>
        public IEnumerable<UnityEngine.Object> Objects
        {
            get
            {
                if(objectList != null)
                {
                    for(int i = 0;i < objectList.Count;i++)
                    {
                        yield return objectList[i].obj;
                    }
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key. This relies on AddReference never storing the
        /// same guid twice.
        /// </summary>
        void OnEnable()
        {
            objMap.Clear();

            if (objectList != null)
            {
                for (int i = 0; i < objectList.Count; i++)
                {
                    objMap.Add(objectList[i].guid, objectList[i]);
                }
            }
        }



        /// <summary>
        /// Does nothing when the guid is already present, even if obj differs: adding ("g1", A)
        /// then ("g1", B) keeps A.
        /// </summary>
        public void AddReference(string guid, UnityEngine.Object obj)
        {
            if (!objMap.ContainsKey(guid))
            {
                if(objectList == null)
                {
                    objectList = new List<DBObject>();
                }

                DBObject dbObj = new DBObject()
                {
                    guid = guid,
                    obj = obj,
                };

                objectList.Add(dbObj);
                objMap.Add(guid, dbObj);
            }
        }


        /// <summary>
        /// Returns false when nothing was stored or the guid is unknown. List.Remove finds the
        /// exact DBObject instance taken from the map.
        /// </summary>
        public bool RemoveReference(string guid)
        {
            if(objectList != null)
            {
                if(objMap.TryGetValue(guid, out DBObject obj))
                {
                    objectList.Remove(obj);
                    objMap.Remove(guid);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes only the first entry holding obj. If the same object was stored under two GUIDs,
        /// a second call is needed for the other.
        /// </summary>
        public bool RemoveReference(UnityEngine.Object obj)
        {
            int index = FindDBObject(obj);
            if(index != -1)
            {
                string guid = objectList[index].guid;
                objectList.RemoveAt(index);
                objMap.Remove(guid);
                return true;
            }

            return false;
        }



        /// <summary>
        /// Requires the module to expose both its text asset and its database. The module is cached
        /// right away, so it needs no later loading. Duplicates are detected by text asset alone.
        /// </summary>
        public void AddDependency(ScriptModule module)
        {
            if (module != null)
            {
                var moduleAsset = module.internalAsset;
                var moduleDB = module.objectDB;
                if (moduleAsset != null && moduleDB != null && !ContainsDependency(moduleAsset))
                {
                    if(moduleDependencies == null)
                    {
                        moduleDependencies = new List<Dependency>();
                    }

                    Dependency dependency = new Dependency()
                    {
                        moduleAsset = moduleAsset,
                        moduleDB = moduleDB,
                        Module = module
                    };

                    moduleDependencies.Add(dependency);
                }
            }
        }

        /// <summary>
        /// Unlike the module overload, this leaves Module unset, so it is resolved later by
        /// LoadDependencies or FindModule.
        /// </summary>
        public void AddDependency(TextAsset moduleAsset, ObjectDB moduleDB)
        {
            if(moduleAsset != null && moduleDB != null && !ContainsDependency(moduleAsset))
            {
                if (moduleDependencies == null)
                {
                    moduleDependencies = new List<Dependency>();
                }

                Dependency dependency = new Dependency()
                {
                    moduleAsset = moduleAsset,
                    moduleDB = moduleDB
                };

                moduleDependencies.Add(dependency);
            }
        }

        public bool RemoveDependency(ScriptModule module)
        {
            // A null module returns false rather than searching for a null asset.
            return module != null ? RemoveDependency(module.internalAsset) : false;
        }

        /// <summary>
        /// Removes only the first matching entry and returns straight away, so the index shift from
        /// RemoveAt never affects the loop.
        /// </summary>
        public bool RemoveDependency(TextAsset moduleAsset)
        {
            if(moduleDependencies != null)
            {
                for(int i = 0;i < moduleDependencies.Count;i++)
                {
                    if(moduleDependencies[i].moduleAsset == moduleAsset)
                    {
                        moduleDependencies.RemoveAt(i);
                        return true;
                    }
                }
            }

            return false;
        }

        public bool ContainsDependency(TextAsset moduleAsset)
        {
            if(moduleDependencies != null)
            {
                for(int i = 0;i < moduleDependencies.Count; i++)
                {
                    if(moduleDependencies[i].moduleAsset == moduleAsset)
                    {
                        return true;
                    }
                }
            }

            return false;
        }





        /// <summary>
        /// Both loops advance the index only when nothing was removed, so the item that shifts into
        /// the freed slot is checked too. For [A, null, null, B], index 1 is tested three times and
        /// the result is [A, B].
        /// </summary>
        public void CleanDatabase()
        {
            if (moduleDependencies != null)
            {
                int index = 0;
                while (index < moduleDependencies.Count)
                {
                    if (moduleDependencies[index] == null)
                    {
                        moduleDependencies.RemoveAt(index);
                    }
                    else
                    {
                        index++;
                    }
                }
            }

            if (objectList != null)
            {
                int index = 0;
                while (index < objectList.Count)
                {
                    // Unity's overloaded equality makes destroyed objects compare equal to null,
                    // so they are pruned as well as unassigned ones.
                    if (objectList[index].obj == null)
                    {
                        // The map entry is removed first because its guid is read from the entry
                        // that RemoveAt is about to drop.
                        objMap.Remove(objectList[index].guid);
                        objectList.RemoveAt(index);
                    }
                    else
                    {
                        index++;
                    }
                }
            }
        }


        /// <summary>
        /// Empties the lists but keeps them allocated, and also clears the runtime index.
        /// </summary>
        public void ClearDatabase()
        {
            if(moduleDependencies != null)
            {
                moduleDependencies.Clear();
            }

            if(objectList != null)
            {
                objectList.Clear();
            }
            objMap.Clear();
        }



        /// <summary>
        /// This is an iterator, so nothing loads until the caller enumerates it. Each loaded module
        /// is cached in Dependency.Module and yielded. Failures are logged and skipped, so fewer
        /// modules than dependencies may come back.
        /// </summary>
        public IEnumerable<ScriptModule> LoadDependencies(LoadModuleDelegate loadModule)
        {
            if(moduleDependencies != null)
            {
                // In the editor outside play mode, a dependency with a text asset but no database
                // is still passed to loadModule with a null database. In play mode or a player
                // build it is logged as an error instead.
                bool ensureNonEditorDependencies = !Application.isEditor || Application.isPlaying;

                for (int i = 0;i < moduleDependencies.Count; i++)
                {
                    Dependency dependency = moduleDependencies[i];

                    if(dependency.moduleAsset != null)
                    {
                        if (ensureNonEditorDependencies && dependency.moduleDB == null)
                        {
                            Debug.LogError($"[CytaZa][{this.name}] Module dependency missing object database. Module: {dependency.ModuleName}", this);
                        }
                        else
                        {
                            ScriptModule dependedModule = null;

                            // C# forbids yield return inside a try block that has a catch, so the
                            // result is held here and yielded after the block.
                            try
                            {
                                dependedModule = loadModule(dependency.moduleAsset, dependency.moduleDB);
                                if(dependedModule != null)
                                {
                                    dependency.Module = dependedModule;
                                }
                                else
                                {
                                    Debug.LogError($"Unable to load module dependency: {dependency.ModuleName}");
                                }
                            }
                            catch (Exception ex)
                            {
                                dependedModule = null;
                                Debug.LogError($"Failed to load module dependency: {dependency.ModuleName}");
                                Debug.LogException(ex);
                            }

                            if (dependedModule != null)
                            {
                                yield return dependedModule;
                            }
                        }
                    }
                    else if(dependency.moduleAsset == null && dependency.moduleDB == null)
                    {
                        Debug.LogError($"[CytaZa][{this.name}] Module dependency missing text asset and object database.", this);
                    }
                    else if(dependency.moduleAsset == null)
                    {
                        // Here only the database is set, so ModuleName reports the database's
                        // name.
                        Debug.LogError($"[CytaZa][{this.name}] Module dependency missing text asset. Module: {dependency.ModuleName}", this);
                    }
                    else
                    {
                        Debug.LogError($"[CytaZa][{this.name}] Module dependency missing object database. Module: {dependency.ModuleName}", this);
                    }

                }
            }
        }



        /// <summary>
        /// Returns null both for an unknown guid and for a stored object that is missing.
        /// TryFindObjectByGuid tells these cases apart by returning true with a null result.
        /// </summary>
        public UnityEngine.Object FindObjectByGuid(string guid)
        {
            if(objMap.TryGetValue(guid, out DBObject obj))
            {
                return obj.obj;
            }
            else
            {
                return null;
            }
        }

        public bool TryFindObjectByGuid(string guid, out UnityEngine.Object result)
        {
            if(objMap.TryGetValue(guid, out DBObject obj))
            {
                result = obj.obj;
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }


        /// <summary>
        /// Uses a case-insensitive match on ModuleName and the first matching entry wins. When
        /// nothing matches it returns null without asking ScriptModuleLoader.
        /// </summary>
        public ScriptModule FindModule(string moduleName, bool allowHelper)
        {
            if(moduleDependencies != null)
            {
                for(int i = 0;i < moduleDependencies.Count;i++)
                {
                    if(string.Equals(moduleDependencies[i].ModuleName, moduleName, StringComparison.OrdinalIgnoreCase))
                    {
                        ScriptModule module = moduleDependencies[i].Module;
                        if(module == null)
                        {
                            // The loader result is cached even when null, so a null result is
                            // retried on the next call because the cache check sees null again.
                            module = ScriptModuleLoader.FindModule(moduleName, allowHelper);
                            moduleDependencies[i].Module = module;
                        }
                        return module;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Updates every entry sharing the module's text asset, not just the first. module is
        /// dereferenced, so it must not be null while dependencies exist.
        /// </summary>
        internal void OnModuleReimport(ScriptModule module)
        {
            if(moduleDependencies != null)
            {
                TextAsset asset = module.internalAsset;

                for(int i = 0;i < moduleDependencies.Count;i++)
                {
                    if(moduleDependencies[i].moduleAsset == asset)
                    {
                        moduleDependencies[i].Module = module;
                    }
                }
            }
        }




        /// <summary>
        /// Returns the index of the first entry whose object equals obj, or -1 when there is none
        /// or no list. Because of Unity's equality, passing null matches the first entry whose
        /// object was destroyed.
        /// </summary>
        int FindDBObject(UnityEngine.Object obj)
        {
            if (objectList != null)
            {
                for (int i = 0; i < objectList.Count; i++)
                {
                    if(objectList[i].obj == obj)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }

}
