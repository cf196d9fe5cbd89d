// Stand-in for the engine's services: Time (advanced by the frame loop), Debug (to the console),
// Application (platform and paths set by the host), Resources (the repo's Resources/ folder),
// TextAsset, PlayerPrefs (a file under persistentDataPath), Input (keyboard text fed by the host)
// and AsyncOperation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        internal static float levelLoadTime;
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }

        /// <summary>
        /// dt is taken whole, with no cap like Unity's maximumDeltaTime, so one long frame moves
        /// time by all of it.
        /// </summary>
        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static partial class Debug
    {
        /// <summary>Every line logged, with its type; the host prints them and tests read them.</summary>
        public static event Action<string, LogType> Logged;
        public static bool isDebugBuild { get; set; } = true;

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            Logged?.Invoke(text, type);
        }
        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// context is dropped, where the Unity editor console selects that object when the line is
        /// clicked.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        /// <summary>
        /// Break and DrawLine do nothing, whereas in the Unity editor Break pauses play and
        /// DrawLine draws in the Scene view.
        /// </summary>
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
        WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, TizenPlayer = 23, PSP2 = 24, PS4 = 25,
        XboxOne = 27, SamsungTVPlayer = 28, WiiU = 30, tvOS = 31
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static partial class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static bool isEditor { get; set; }
        public static bool isPlaying { get; set; } = true;
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-persistent");
        public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
        public static string unityVersion { get { return "5.0.0f4"; } }
        public static string bundleIdentifier { get; set; } = "com.example.game";
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int loadedLevel { get; internal set; }
        public static string loadedLevelName { get; internal set; } = "";
        public static bool isLoadingLevel { get; internal set; }

        public static void LoadLevelAdditive(string name) { Player.LoadLevel(name, true); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return LevelOperation(name, true); }

        static AsyncOperation LevelOperation(string name, bool additive)
        {
            AsyncOperation op = new AsyncOperation();
            isLoadingLevel = true;
            // The level is built in the next frame's Update, as the engine finishes a load in the background.
            GameObject loader = new GameObject("__LevelLoader") { hideFlags = HideFlags.HideAndDontSave };
            loader.AddComponent<LevelLoader>().Begin(name, additive, op);
            return op;
        }

        sealed class LevelLoader : MonoBehaviour
        {
            string level; bool additive; AsyncOperation op;
            internal void Begin(string name, bool add, AsyncOperation operation) { level = name; additive = add; op = operation; DontDestroyOnLoad(gameObject); }
            void Update()
            {
                bool ok = Player.LoadLevel(level, additive);
                isLoadingLevel = false;
                op.Complete(ok);
                Destroy(gameObject);
            }
        }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// ok is ignored and allowSceneActivation is never read, so the load always ends done at
        /// progress 1, while Unity holds a load at 0.9 and not done as long as allowSceneActivation
        /// is false.
        /// </summary>
        internal void Complete(bool ok) { isDone = true; progress = 1f; }
    }

    public partial class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this(new byte[0]) { }
        public TextAsset(byte[] data) { this.data = data; }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return data; } }
    }

    public static partial class Resources
    {
        /// <summary>The folder that holds the resources; the repo's Resources/ by default.</summary>
        public static string Root { get; set; } = FindRoot();

        static string FindRoot()
        {
            for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "Resources")) && File.Exists(Path.Combine(d.FullName, "Game.csproj")))
                    return Path.Combine(d.FullName, "Resources");
            return Path.Combine(Directory.GetCurrentDirectory(), "Resources");
        }

        static string FindFile(string path)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            string stem = Path.GetFileName(path);
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == stem);
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        /// <summary>
        /// Each call reads the file again and gives a new object, whereas Unity returns the same
        /// loaded asset for repeated loads of one path.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            string file = FindFile(path);
            if (file == null) return null;
            Object asset = ScriptableAssets.Load(file, type);
            if (asset == null && (type == typeof(Object) || type == typeof(TextAsset))) asset = new TextAsset(File.ReadAllBytes(file));
            if (asset != null) asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public static partial class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int eq = line.IndexOf('=');
                            if (eq > 0) values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
                        }
                }
                return values;
            }
        }
        /// <summary>Forgets what is held in memory, so the next read comes from the file (as a new run does).</summary>
        public static void Reload() { values = null; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
        }
    }

    public static partial class Input
    {
        static readonly Queue<string> typed = new Queue<string>();
        /// <summary>Keyboard text typed since the last frame; the host feeds it with Feed, one fed text per frame
        /// (lines piped in at once arrive as if typed one after another).</summary>
        public static string inputString { get; private set; } = "";
        public static void Feed(string text) { lock (typed) typed.Enqueue(text); }
        internal static void BeginFrame()
        {
            lock (typed) { inputString = typed.Count > 0 ? typed.Dequeue() : ""; }
            BeginPointerFrame();
        }
        static partial void BeginPointerFrame();
    }
}
