/*
 * ScriptableObject that indexes a set of WordDatabase assets by their DatabaseKey, upper-cased so
 * GetDatabase ignores case. The map is built in OnEnable or on the first lookup; two databases
 * whose keys match after upper-casing make Dictionary.Add throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WordDatabaseHub : ScriptableObject
{
    [SerializeField]
    private WordDatabase[] databases;

    private Dictionary<string, WordDatabase> databaseMap;

    void OnEnable()
    {
        if (databaseMap == null)
        {
            Initialize();
        }
    }

    void Initialize()
    {
        if (databaseMap == null)
        {
            databaseMap = new Dictionary<string, WordDatabase>();

            if (databases != null)
            {
                for (int i = 0; i < databases.Length; i++)
                {
                    databaseMap.Add(databases[i].DatabaseKey.ToUpper(), databases[i]);
                }
            }
        }
    }

    public WordDatabase GetDatabase(string key)
    {
        if (databaseMap == null)
        {
            Initialize();
        }

        WordDatabase entry;
        if (databaseMap.TryGetValue(key.ToUpper(), out entry))
        {
            return entry;
        }

        return null;
    }

    public WordDatabase[] GetAllDatabases()
    {
        // Returns the serialized array itself, so writing to it changes this hub's array, though
        // not the map already built.
        return databases;
    }
}
