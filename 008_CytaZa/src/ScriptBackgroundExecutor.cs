/*
 * Runs scripts and invocations every frame on a hidden, persistent Unity object after callers hand
 * them off. PushScript and PushInvocation add items to lock-guarded staging lists. Each Update
 * moves staged items into the active lists, skipping any already there, and then advances them by
 * the frame time. Scripts that are no longer active are dropped and disposed, finished invocations
 * are dropped, and CleanUp disposes or releases everything when the application quits.
 * CreateInstance must run before any of this is driven by Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZa {
    /// <summary>
    /// An empty menu path keeps this component out of Unity's Add Component menu; only
    /// CreateInstance creates it.
    /// </summary>
    [AddComponentMenu("")]
    internal sealed class ScriptBackgroundExecutor : MonoBehaviour {
        private static ScriptBackgroundExecutor instance = null;

        /// <summary>
        /// This staging list is locked on itself wherever it is used, so pushes can come from
        /// outside the frame loop; scriptList is only touched by UpdateScripts and CleanUp.
        /// </summary>
        private static List<Script> newScriptList = new List<Script>();
        private static List<Script> scriptList = new List<Script>();

        private static List<ScriptInvocation> newInvocationList = new List<ScriptInvocation>();
        private static List<ScriptInvocation> invocationList = new List<ScriptInvocation>();

        /// <summary>
        /// Staged items are disposed too, because after quit they would never reach an active list.
        /// </summary>
        internal static void CleanUp() {
            lock (newScriptList) {
                for (int i = 0; i < newScriptList.Count; i++) {
                    newScriptList[i].Dispose();
                }
                newScriptList.Clear();
            }
            for (int i = 0; i < scriptList.Count; i++) {
                scriptList[i].Dispose();
            }
            scriptList.Clear();

            lock (newInvocationList) {
                for (int i = 0; i < newInvocationList.Count; i++) {
                    newInvocationList[i].Release();
                }
                newInvocationList.Clear();
            }
            for (int i = 0; i < invocationList.Count; i++) {
                invocationList[i].Release();
            }
            invocationList.Clear();
        }

        private void OnApplicationQuit() {
            CleanUp();
        }

        private void Update() {
            UpdateScripts(Time.deltaTime);
        }

        /// <summary>
        /// Staged items are merged before the update loops, so an item pushed while this call runs
        /// waits until the next frame.
        /// </summary>
        internal static void UpdateScripts(float dt) {
            // Add new scripts from cache
            lock (newScriptList) {
                if (newScriptList.Count > 0) {
                    for (int i = 0; i < newScriptList.Count; i++) {
                        // The Contains check keeps a script that was pushed twice, or pushed while
                        // already running, from being updated twice per frame.
                        if (!scriptList.Contains(newScriptList[i])) {
                            scriptList.Add(newScriptList[i]);
                        }
                    }
                    newScriptList.Clear();
                }
            }

            // Add new invocations from cache
            lock (newInvocationList) {
                if (newInvocationList.Count > 0) {
                    for (int i = 0; i < newInvocationList.Count; i++) {
                        if (!invocationList.Contains(newInvocationList[i])) {
                            invocationList.Add(newInvocationList[i]);
                        }
                    }
                    newInvocationList.Clear();
                }
            }

            // Work on active scripts and remove inactive ones
            for (int i = 0; i < scriptList.Count; i++) {
                Script script = scriptList[i];
                // A script that turns inactive inside its own Update stays in the list until the
                // next frame checks it.
                if (script.IsActive) {
                    script.Update(dt);
                }
                else {
                    // Decrementing i after RemoveAt makes the next iteration look at the element
                    // that slid into this slot.
                    scriptList.RemoveAt(i--);
                    script.Dispose();
                }
            }

            // Work on unfinished invocations and remove finished ones
            for (int i = 0; i < invocationList.Count; i++) {
                if (!invocationList[i].Finished) {
                    invocationList[i].Update(dt);
                }
                else {
                    invocationList.RemoveAt(i--);
                }
            }
        }

        internal static void CreateInstance() {
            if (instance == null) {
                // Setup monobehaviour instance
                GameObject executor = new GameObject("__CYTAZA_EXECUTOR__", typeof(ScriptBackgroundExecutor));
                executor.hideFlags = HideFlags.HideAndDontSave;

                instance = executor.GetComponent<ScriptBackgroundExecutor>();
                GameObject.DontDestroyOnLoad(instance);
            }
        }

        /// <summary>
        /// Push script into background execution.  It will also be deactivated.
        /// </summary>
        internal static void PushScript(Script script) {
            lock (newScriptList) {
                // Inactive or already staged scripts are ignored, so calling this repeatedly is
                // harmless.
                if (script.IsActive && !newScriptList.Contains(script)) {
                    // The scripts will be deactivated after sent into background execution.
                    script.DeactivateAfterStageExit();

                    // Clear any references to its owner.
                    script.Owner = null;

                    // Add the script to the new script list.
                    newScriptList.Add(script);
                }
            }
        }

        /// <summary>
        /// Push invocation into background execution.
        /// </summary>
        internal static void PushInvocation(ScriptInvocation invocation) {
            lock (newInvocationList) {
                // Finished invocations are never staged, which matches the removal rule in
                // UpdateScripts.
                if (!invocation.Finished && !newInvocationList.Contains(invocation)) {
                    // Add the invocation to the new invocation list.
                    newInvocationList.Add(invocation);
                }
            }
        }
    }
}
