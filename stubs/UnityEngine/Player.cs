// Stand-in for the engine's player loop: the scene's objects, the frame (Start, FixedUpdate, Update,
// coroutines, Invoke, LateUpdate, end of frame, deferred Destroy), level loading by name and quitting.
// The host drives it with Player.Frame and registers the levels the code loads by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Player
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(Object obj, float time)> timedDestroys = new List<(Object, float)>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
        static readonly List<string> levelOrder = new List<string>();

        class InvokeEntry { public MonoBehaviour target; public string method; public float time; public float repeat; }

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static void Unregister(GameObject go) { objects.Remove(go); }
        internal static IEnumerable<GameObject> AllGameObjects() { return objects.Where(g => !g.destroyed).ToList(); }
        internal static void DestroyAtEndOfFrame(Object obj) { if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj); }
        internal static void DestroyLater(Object obj, float time) { timedDestroys.Add((obj, time)); }

        /// <summary>Registers a level by name: the action builds the level's objects when it loads.</summary>
        public static void RegisterLevel(string name, Action build)
        {
            if (!levels.ContainsKey(name)) levelOrder.Add(name);
            levels[name] = build;
        }
        internal static int LevelIndex(string name) { return levelOrder.IndexOf(name); }

        internal static bool LoadLevel(string name, bool additive)
        {
            if (!levels.TryGetValue(name, out Action build)) { Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings."); return false; }
            if (!additive)
            {
                foreach (GameObject go in AllGameObjects().Where(g => g.transform.parent == null && !g.dontDestroyOnLoad)) go.DestroyNow();
                Time.levelLoadTime = Time.time;
                Application.loadedLevelName = name;
                Application.loadedLevel = LevelIndex(name);
            }
            build();
            foreach (MonoBehaviour mb in Behaviours()) Lifecycle.Call(mb, "OnLevelWasLoaded", LevelIndex(name), true);
            return true;
        }

        static List<MonoBehaviour> Behaviours()
        {
            return AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>())
                .Where(b => b.enabled && b.awoken && !b.destroyed).ToList();
        }

        static void Each(string message, List<MonoBehaviour> list)
        {
            foreach (MonoBehaviour mb in list)
                if (mb.isActiveAndEnabled && !mb.destroyed) Lifecycle.Call(mb, message, null, false);
        }

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void Frame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            Input.BeginFrame();
            foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>()) source.Advance(deltaTime);
            foreach (MonoBehaviour mb in Behaviours().Where(b => !b.started))
            {
                if (!mb.isActiveAndEnabled || mb.destroyed || mb.started) continue;
                mb.started = true;
                Lifecycle.Call(mb, "Start", null, false);
            }
            List<MonoBehaviour> running = Behaviours().Where(b => b.started).ToList();
            Each("FixedUpdate", running);
            Each("Update", running);
            Coroutines.Resume();
            RunInvokes();
            Each("LateUpdate", running);
            // Scripts on an object with a visible renderer hear OnWillRenderObject when a camera renders.
            List<MonoBehaviour> visible = running.Where(b => b.GetComponent<Renderer>() is Renderer r && r.isVisible).ToList();
            if (visible.Count > 0 && Object.FindObjectOfType(typeof(Camera)) != null) Each("OnWillRenderObject", visible);
            EndFrame();
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.Where(i => i.time <= Time.time).ToList())
            {
                if (!invokes.Contains(e)) continue;
                if (e.target == null) { invokes.Remove(e); continue; }
                if (e.repeat > 0f) e.time += e.repeat; else invokes.Remove(e);
                if (e.target.isActiveAndEnabled || e.repeat <= 0f) Lifecycle.Call(e.target, e.method, null, false);
            }
        }

        /// <summary>Runs the deferred destroys, as the engine does at the end of each frame.</summary>
        public static void EndFrame()
        {
            foreach (var d in timedDestroys.Where(d => d.time <= Time.time).ToList()) { timedDestroys.Remove(d); DestroyAtEndOfFrame(d.obj); }
            while (destroyQueue.Count > 0)
            {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                o.DestroyNow();
            }
        }

        /// <summary>Quits: OnApplicationQuit to every script, then the scene is destroyed.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in Behaviours()) Lifecycle.Call(mb, "OnApplicationQuit", null, false);
            foreach (GameObject go in AllGameObjects().Where(g => g.transform.parent == null)) go.DestroyNow();
            PlayerPrefs.Save();
        }

        /// <summary>Sends focus or pause to every script, as the engine does when the player window changes.</summary>
        public static void SendApplicationMessage(string message, bool value)
        {
            foreach (MonoBehaviour mb in Behaviours()) Lifecycle.Call(mb, message, value, true);
        }

        /// <summary>Destroys every object and forgets pending work and registered levels, so a new scene starts clean.</summary>
        public static void Reset()
        {
            foreach (GameObject go in AllGameObjects().Where(g => g.transform.parent == null)) go.DestroyNow();
            objects.Clear(); destroyQueue.Clear(); timedDestroys.Clear(); invokes.Clear(); levels.Clear(); levelOrder.Clear();
            Coroutines.Clear();
        }

        internal static void Invoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour target)
        {
            invokes.RemoveAll(i => i.target == (object)target);
        }
    }
}
