/*
 * Keeps one hidden object alive across scene loads and forwards two Unity messages to
 * ScriptManager. After a level load it refreshes scene references, and on quitting play mode in
 * the editor it unloads everything. CreateInstance must run before either message can arrive;
 * later calls return without doing anything.
 */
using System;
using UnityEngine;


namespace CytaZa
{
    internal sealed class CytaZaUnityTracker : MonoBehaviour
    {
        private static CytaZaUnityTracker instance = null;


        private void OnApplicationQuit()
        {
            if (Application.isEditor)
            {
                ScriptManager.UnloadEverything();
            }
        }

        private void OnLevelWasLoaded(int level)
        {
            ScriptManager.RefreshSceneReferences();
        }


        internal static void CreateInstance()
        {
            if (instance == null)
            {
                GameObject obj = new GameObject("__CYTAZA_TRACKER__", new Type[] { typeof(CytaZaUnityTracker) });
                // These flags keep the tracker out of the hierarchy view and out of saved scenes,
                // and stop it from being edited.
                obj.hideFlags = HideFlags.NotEditable | HideFlags.DontSaveInEditor | HideFlags.HideInHierarchy;
                instance = obj.GetComponent<CytaZaUnityTracker>();
                DontDestroyOnLoad(instance);
            }
        }
    }
}
