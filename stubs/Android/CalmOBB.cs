// Stand-in for the Java side of CalmOBB: the game activity's StartOBBDownload, OpenWifiSettings and
// ResumeOverCellular (on com.unity3d.player.UnityPlayerActivity, which the game's activity extends), the
// expansion-file downloader service they drive, com.galdevel.calmobb.EmptyActivity (relaunches the game's
// activity) and the Android classes these touch (android.content.Intent, java.lang.Class). The device and
// the Play store are simulated from the file named by OBB_DEVICE (ObbDevice); the service copies the
// store's file to the device over the frames at the file's speed and reports its state and progress to
// __CalmOBB__ by UnitySendMessage, as the Java side does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using com.galdevel.calmobb;
using com.unity3d.player;
using UnityEngine;

namespace com.unity3d.player
{
    public partial class UnityPlayerActivity
    {
        public int StartOBBDownload() { return DownloaderService.StartIfRequired(); }
        public void OpenWifiSettings() { startActivity(new android.content.Intent("android.settings.WIFI_SETTINGS")); }
        public void ResumeOverCellular() { DownloaderService.ContinueOverCellular(); }
        public java.lang.Class getClass() { return new java.lang.Class(GetType()); }

        public void startActivity(android.content.Intent intent)
        {
            if (intent.component == null) { Debug.Log("[Android] activity started: " + intent.action); return; }
            intent.component.GetMethod("onCreate").Invoke(Activator.CreateInstance(intent.component), new object[] { intent });
        }
    }
}

namespace com.galdevel.calmobb
{
    /// <summary>Starts the activity class named by the intent's "unityplayer.Activity" extra afresh: the game restarts.</summary>
    public class EmptyActivity
    {
        public void onCreate(android.content.Intent intent)
        {
            string name = intent.getStringExtra("unityplayer.Activity");
            UnityPlayer.currentActivity = (UnityPlayerActivity)Activator.CreateInstance(typeof(UnityPlayer).Assembly.GetType(name));
            Debug.Log("[Android] " + name + " restarted");
        }
    }

    /// <summary>
    /// The simulated device and store, read afresh at each use from the text file named by OBB_DEVICE, one
    /// `key value` a line: `storage FOLDER` (the external storage; absent or missing: not mounted),
    /// `versionCode N` (the installed package's), `server FILE` (the main expansion file the store serves),
    /// `network wifi|cellular|none`, `speed BYTES` (a second). No file: no storage.
    /// </summary>
    static class ObbDevice
    {
        static Dictionary<string, string> Read()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            string path = Environment.GetEnvironmentVariable("OBB_DEVICE");
            if (path != null && File.Exists(path))
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] kv = line.Split('#')[0].Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (kv.Length == 2) values[kv[0]] = kv[1].Trim();
                }
            return values;
        }

        static string Get(string key) { return Read().TryGetValue(key, out string v) ? v : null; }
        internal static string Storage { get { string s = Get("storage"); return s != null && Directory.Exists(s) ? s : null; } }
        internal static int VersionCode { get { return int.TryParse(Get("versionCode"), out int v) ? v : 0; } }
        internal static string Server { get { return Get("server"); } }
        internal static string Network { get { return Get("network") ?? "wifi"; } }
        internal static long Speed { get { return long.TryParse(Get("speed"), out long v) && v > 0 ? v : 1 << 20; } }
    }

    /// <summary>The downloader service: fetches the main expansion file from the store while the network allows.</summary>
    sealed class DownloaderService : MonoBehaviour
    {
        const int NoDownloadRequired = 0, DownloadRequired = 2;
        const int Connecting = 3, Downloading = 4, Completed = 5, PausedNetworkUnavailable = 6,
            PausedWifiDisabledNeedCellularPermission = 8, PausedSdcardUnavailable = 14, FailedFetchingUrl = 16;

        static DownloaderService running;
        int state = -1;
        long done;
        bool overCellular;

        static string MainFile
        {
            get { return GooglePlayDownloader.OBBFile(GooglePlayDownloader.GetExpansionFilePath(), "main"); }
        }

        /// <summary>Nothing to do when the main file is there at the store's size; else the service starts.</summary>
        internal static int StartIfRequired()
        {
            string server = ObbDevice.Server;
            if (ObbDevice.Storage != null && File.Exists(MainFile) && server != null && File.Exists(server) && new FileInfo(MainFile).Length == new FileInfo(server).Length)
                return NoDownloadRequired;
            if (running == null)
            {
                GameObject go = new GameObject("DownloaderService") { hideFlags = HideFlags.HideAndDontSave };
                DontDestroyOnLoad(go);
                running = go.AddComponent<DownloaderService>();
            }
            return DownloadRequired;
        }

        internal static void ContinueOverCellular() { if (running != null) running.overCellular = true; }

        void Update()
        {
            int next = NextState();
            if (next != state)
            {
                state = next;
                UnityPlayer.UnitySendMessage("__CalmOBB__", "OnStateChanged", state.ToString(CultureInfo.InvariantCulture));
            }
            if (state == Downloading) Download();
            else if (state == FailedFetchingUrl) Stop();
        }

        int NextState()
        {
            if (ObbDevice.Server == null || !File.Exists(ObbDevice.Server)) return FailedFetchingUrl;
            if (ObbDevice.Storage == null) return PausedSdcardUnavailable;
            string network = ObbDevice.Network;
            if (network == "none") return PausedNetworkUnavailable;
            if (network == "cellular" && !overCellular) return PausedWifiDisabledNeedCellularPermission;
            return state == Connecting || state == Downloading ? Downloading : Connecting;
        }

        /// <summary>Copies this frame's share of the store's file, then reports done!total!msLeft!bytesPerMs.</summary>
        void Download()
        {
            string part = MainFile + ".part";
            Directory.CreateDirectory(Path.GetDirectoryName(part));
            float perMs = ObbDevice.Speed / 1000f;
            using (FileStream from = File.OpenRead(ObbDevice.Server))
            using (FileStream to = new FileStream(part, done == 0 ? FileMode.Create : FileMode.Append))
            {
                byte[] chunk = new byte[Math.Min(from.Length - done, Math.Max(1L, (long)(perMs * Time.unscaledDeltaTime * 1000f)))];
                from.Seek(done, SeekOrigin.Begin);
                done += from.Read(chunk, 0, chunk.Length);
                to.Write(chunk, 0, chunk.Length);
                UnityPlayer.UnitySendMessage("__CalmOBB__", "OnProgress", done + "!" + from.Length + "!" + (long)((from.Length - done) / perMs) + "!" + perMs.ToString(CultureInfo.InvariantCulture));
                if (done < from.Length) return;
            }
            File.Move(part, MainFile, true);
            state = Completed;
            UnityPlayer.UnitySendMessage("__CalmOBB__", "OnStateChanged", state.ToString(CultureInfo.InvariantCulture));
            Stop();
        }

        void Stop()
        {
            running = null;
            Destroy(gameObject);
        }
    }
}

namespace android.content
{
    public class Intent
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();
        internal readonly string action;
        internal readonly Type component;
        int flags;

        public Intent(string action) { this.action = action; }
        public Intent(object packageContext, Type cls) { component = cls; }
        public Intent addFlags(int flags) { this.flags |= flags; return this; }
        public Intent putExtra(string name, string value) { extras[name] = value; return this; }
        public string getStringExtra(string name) { return extras.TryGetValue(name, out string v) ? v : null; }
    }
}

namespace java.lang
{
    public class Class
    {
        readonly Type type;
        public Class(Type type) { this.type = type; }
        public string getName() { return type.FullName; }
    }
}
