using System;
using UnityEngine;

namespace CalmAndroid
{
    /// <summary>
    /// Handles the download of the Android expansion (OBB) files.
    /// </summary>
    [AddComponentMenu("")]
    public class CalmOBB : MonoBehaviour
    {
        /// <summary>
        /// The game object name.
        /// </summary>
        private const string GameObjectName = "__CalmOBB__";

        /// <summary>
        /// The downloader states.
        /// </summary>
        public enum DownloaderState
        {
            /// <summary>
            /// None.
            /// </summary>
            STATE_NONE,

            /// <summary>
            /// Downloader is idle, and nothing is going on.
            /// </summary>
            STATE_IDLE,

            /// <summary>
            /// Fetching the URL for the smaller, alternate APK expansion from the server.
            /// </summary>
            STATE_FETCHING_URL,

            /// <summary>
            /// Connecting to the server.
            /// </summary>
            STATE_CONNECTING,

            /// <summary>
            /// Actual file is being downloaded.
            /// </summary>
            STATE_DOWNLOADING,

            /// <summary>
            /// Download is completed.
            /// </summary>
            STATE_COMPLETED,

            /// <summary>
            /// You're paused because there's no network available - this will time out in 40 minutes.
            /// </summary>
            STATE_PAUSED_NETWORK_UNAVAILABLE,

            /// <summary>
            /// Download paused by request.
            /// </summary>
            STATE_PAUSED_BY_REQUEST,

            /// <summary>
            /// The download has been paused because Wi-Fi has been disabled and cell connection should be not used based on the user's preferences.
            /// </summary>
            STATE_PAUSED_WIFI_DISABLED_NEED_CELLULAR_PERMISSION,

            /// <summary>
            /// Not enough Wi-Fi bandwidth and cellular downloads are not allowed. This download requires Wi-Fi for completion.
            /// </summary>
            STATE_PAUSED_NEED_CELLULAR_PERMISSION,

            /// <summary>
            /// Download paused due to wi-fi disabled.
            /// </summary>
            STATE_PAUSED_WIFI_DISABLED,

            /// <summary>
            /// Paused because this network type is not allowed for large downloads, for example roaming networks.
            /// </summary>
            STATE_PAUSED_NEED_WIFI,

            /// <summary>
            /// Download paused due to roaming.
            /// </summary>
            STATE_PAUSED_ROAMING,

            /// <summary>
            /// Download paused due to network setup failure.
            /// </summary>
            STATE_PAUSED_NETWORK_SETUP_FAILURE,

            /// <summary>
            /// The download has been paused because SD card can not be used. Either because SD card was ejected, not inserted, full or corrupted.
            /// </summary>
            STATE_PAUSED_SDCARD_UNAVAILABLE,

            /// <summary>
            /// This download was rejected by the market server.
            /// </summary>
            STATE_FAILED_UNLICENSED,

            /// <summary>
            /// Fetching the URL for the APK expansion failed.
            /// </summary>
            STATE_FAILED_FETCHING_URL,

            /// <summary>
            /// The download has failed because SD card is full or is not publicly readable for install.
            /// </summary>
            STATE_FAILED_SDCARD_FULL,

            /// <summary>
            /// The download was cancelled.
            /// </summary>
            STATE_FAILED_CANCELED,

            /// <summary>
            /// Sometimes the Market will report that the download has failed even though it hasn't, so don't use this it to tell if failed.
            /// </summary>
            STATE_FAILED
        }

        /// <summary>
        /// The results of starting a download.
        /// </summary>
        public enum StartResults
        {
            /// <summary>
            /// The native activity returns a plain int that is cast here, so these members must
            /// keep values 0, 1 and 2.
            /// </summary>
            NO_DOWNLOAD_REQUIRED,
            LVL_CHECK_REQUIRED,
            DOWNLOAD_REQUIRED,
        }

        /// <summary>
        /// The instance of the game object/
        /// </summary>
        private static GameObject s_instanceObj = null;

        /// <summary>
        /// The instance.
        /// </summary>
        private static CalmOBB s_instance = null;

        /// <summary>
        /// The expansion files path.
        /// </summary>
        private static string s_expansionFilesPath = string.Empty;

        /// <summary>
        /// The state.
        /// </summary>
        private static DownloaderState s_state = DownloaderState.STATE_NONE;

        /// <summary>
        /// The download progress.
        /// </summary>
        private static long s_progress = 0;

        /// <summary>
        /// The total to download.
        /// </summary>
        private static long s_total = 0;

        /// <summary>
        /// The percentage.
        /// </summary>
        private static float s_percentage = 0f;

        /// <summary>
        /// The time left.
        /// </summary>
        private static TimeSpan s_timeLeft = TimeSpan.Zero;

        /// <summary>
        /// The speed.
        /// </summary>
        private static float s_speed = 0f;

        /// <summary>
        /// Gets the main obb path.
        /// </summary>
        public static string MainPath
        {
            // This resolves against the path stored by Initialize. Before Initialize, that path is
            // still empty.
            get { return GooglePlayDownloader.GetMainOBBPath(s_expansionFilesPath); }
        }

        /// <summary>
        /// Gets the patch obb path.
        /// </summary>
        public static string PatchPath
        {
            get { return GooglePlayDownloader.GetPatchOBBPath(s_expansionFilesPath); }
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        public static DownloaderState State
        {
            get { return s_state; }
        }

        /// <summary>
        /// Gets the downloaded bytes.
        /// </summary>
        public static long DownloadedBytes
        {
            get { return s_progress; }
        }

        /// <summary>
        /// Gets the total bytes.
        /// </summary>
        public static long TotalBytes
        {
            get { return s_total; }
        }

        /// <summary>
        /// Gets the progress percentage.
        /// </summary>
        public static float Progress
        {
            get { return s_percentage; }
        }

        /// <summary>
        /// Gets the time left.
        /// </summary>
        public static TimeSpan TimeLeft
        {
            get { return s_timeLeft; }
        }

        /// <summary>
        /// Gets the speed.
        /// </summary>
        public static float Speed
        {
            get { return s_speed; }
        }

        /// <summary>
        /// Gets the obb version code.
        /// </summary>
        public static int OBBVersionCode
        {
            get { return GooglePlayDownloader.OBBVersionCode; }
        }

        /// <summary>
        /// When the component awakes.
        /// </summary>
        private void Awake()
        {
            // The first instance is kept. Later duplicates remove only this component, not their
            // GameObject.
            if (s_instance == null)
            {
                s_instance = this;
                DontDestroyOnLoad(this);
            }
            else
            {
                Destroy(this);
            }
        }

        /// <summary>
        /// Initializes OBB downloads
        /// </summary>
        public static bool Initialize()
        {
            // The hidden object is created once. Its component's Awake registers the singleton
            // that receives the state and progress messages.
            if (s_instanceObj == null)
            {
                s_instanceObj = new GameObject(GameObjectName);
                s_instanceObj.hideFlags = HideFlags.HideAndDontSave;
                s_instanceObj.AddComponent<CalmOBB>();
            }

            try
            {
                // A null path or a thrown exception both yield false, and the exception is only
                // logged.
                s_expansionFilesPath = GooglePlayDownloader.GetExpansionFilePath();
                return (s_expansionFilesPath != null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Checks if OBB is up-to-date.
        /// </summary>
        /// <returns>If the OBB is up-to-date.</returns>
        public static bool IsUpToDate()
        {
            // Up to date here means the downloader found a main OBB path. No version or size is
            // checked.
            if (s_expansionFilesPath != null)
            {
                string result = GooglePlayDownloader.GetMainOBBPath(s_expansionFilesPath);
                return (result != null);
            }

            return false;
        }

        /// <summary>
        /// Start the OBB download process.
        /// </summary>
        /// <returns>A <see cref="StartResults"/> value.</returns>
        public static StartResults StartDownload()
        {
            try
            {
                // Every native call goes through the current Unity activity, so these methods only
                // work on Android with that activity in place.
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    // The returned int is cast without a range check; see StartResults.
                    int ret = currentActivity.Call<int>("StartOBBDownload");
                    return (StartResults)ret;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // On any failure, such as running outside Android, this reports that no download
                // is needed, so callers carry on without the OBB.
                return StartResults.NO_DOWNLOAD_REQUIRED;
            }
        }

        /// <summary>
        /// Open WI-FI settings.
        /// </summary>
        public static void OpenWifiSettings()
        {
            try
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    currentActivity.Call("OpenWifiSettings");
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Resumes the download over cellular (mobile data).
        /// </summary>
        public static void ResumeOverCellular()
        {
            try
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    currentActivity.Call("ResumeOverCellular");
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Re-starts the Unity application.
        /// </summary>
        public static void RefreshUnity()
        {
            try
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    // Builds an Intent for the EmptyActivity class in the calmobb package,
                    // launched from the current activity.
                    var emptyActivity = new AndroidJavaObject("android.content.Intent", currentActivity, new AndroidJavaClass("com.galdevel.calmobb.EmptyActivity"));

                    // Add 'FLAG_ACTIVITY_NO_ANIMATION' = 0x10000.
                    int flagActivityNoAnimation = 0x10000;
                    // The Intent's own return value is unused.
                    emptyActivity.Call<AndroidJavaObject>("addFlags", flagActivityNoAnimation);

                    // The extra carries the current activity's class name under
                    // "unityplayer.Activity".
                    emptyActivity.Call<AndroidJavaObject>("putExtra", "unityplayer.Activity", currentActivity.Call<AndroidJavaObject>("getClass").Call<string>("getName"));
                    currentActivity.Call("startActivity", emptyActivity);

                    // A Java exception from these calls can be left pending in JNI. It is printed
                    // and cleared so later JNI calls do not run with it pending.
                    if (AndroidJNI.ExceptionOccurred() != IntPtr.Zero)
                    {
                        Debug.LogError("Exception occurred while attempting to start EmptyActivity - is the AndroidManifest.xml incorrect?");
                        AndroidJNI.ExceptionDescribe();
                        AndroidJNI.ExceptionClear();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// On state changed.
        /// </summary>
        /// <param name="stateText">The state text.</param>
        private void OnStateChanged(string stateText)
        {
            int state;
            // Text that is not an int is logged and leaves the previous state unchanged. Any
            // parsed int is cast, even one outside the enum.
            if (int.TryParse(stateText, out state))
            {
                s_state = (DownloaderState)state;
                Debug.Log("[CalmOBB] DownloadState: " + s_state);
            }
            else
            {
                Debug.LogError("[CalmOBB] Failed to parse state integer: " + stateText);
            }
        }

        /// <summary>
        /// Update progress.
        /// </summary>
        /// <param name="progressText">The text.</param>
        private void OnProgress(string progressText)
        {
            // The expected format is "progress!total!timeLeftMs!speed". Limit 4 leaves any extra
            // '!' in the last part, where the float parse then fails.
            string[] components = progressText.Split(new char[] { '!' }, 4);
            if (components.Length == 4)
            {
                long progress;
                long total;
                long timeLeft;
                float speed;

                // All four parts must parse, or nothing is updated, so the values never come from
                // two different messages.
                if (long.TryParse(components[0], out progress)
                    && long.TryParse(components[1], out total)
                    && long.TryParse(components[2], out timeLeft)
                    && float.TryParse(components[3], out speed))
                {
                    s_progress = progress;
                    s_total = total;
                    // Progress is a fraction, not a percent: 512 of 2048 bytes gives 0.25.
                    s_percentage = (float)progress / (float)total;
                    // Time left arrives in milliseconds: 30000 becomes 30 seconds.
                    s_timeLeft = TimeSpan.FromMilliseconds(timeLeft);
                    s_speed = speed;
                }
                else
                {
                    Debug.LogError("[CalmOBB] Failed to parse progress: " + progressText);
                }
            }
            else
            {
                Debug.LogError("[CalmOBB] Failed to parse progress: " + progressText);
            }
        }
    }
}
