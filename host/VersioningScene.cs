// The game-side part of the scene (018): the analytics initializer with the project id given by
// --analytics, and on Android, when OBB_DEVICE names a simulated device, the expansion-file check a
// game's loading screen makes at its start (its two buttons are the typed lines "wifi", which opens the
// Wi-Fi settings, and "cellular", which resumes the download over mobile data).
using CalmAndroid;
using UnityEngine;

static class VersioningScene
{
    internal static void Build(string analyticsProjectId)
    {
        if (analyticsProjectId != null)
        {
            GameObject go = new GameObject("AnalyticsInitializer");
            go.SetActive(false);
            Program.Set(go.AddComponent<Analytics.AnalyticsInitializer>(), "projectId", analyticsProjectId);
            go.SetActive(true);
        }
        if (Application.platform == RuntimePlatform.Android && System.Environment.GetEnvironmentVariable("OBB_DEVICE") != null)
            new GameObject("ObbLoadingScreen").AddComponent<ObbLoadingScreen>();
    }

    sealed class ObbLoadingScreen : MonoBehaviour
    {
        int shown = -1;
        bool completed;

        void Start()
        {
            if (!CalmOBB.Initialize()) Debug.Log("[OBB] no external storage");
            else if (CalmOBB.IsUpToDate()) Debug.Log("[OBB] up to date: " + CalmOBB.MainPath);
            else Debug.Log("[OBB] " + CalmOBB.StartDownload());
        }

        void Update()
        {
            if (Input.inputString == "wifi\n") CalmOBB.OpenWifiSettings();
            if (Input.inputString == "cellular\n") CalmOBB.ResumeOverCellular();
            // The progress bar, in tenths.
            if ((int)(CalmOBB.Progress * 10) != shown && CalmOBB.State == CalmOBB.DownloaderState.STATE_DOWNLOADING)
            {
                shown = (int)(CalmOBB.Progress * 10);
                Debug.Log("[OBB] " + CalmOBB.DownloadedBytes + " of " + CalmOBB.TotalBytes + " bytes, " + CalmOBB.TimeLeft.TotalSeconds.ToString("0.0") + " s left");
            }
            if (CalmOBB.State == CalmOBB.DownloaderState.STATE_COMPLETED && CalmOBB.IsUpToDate() && !completed)
            {
                Debug.Log("[OBB] up to date: " + CalmOBB.MainPath);
                completed = true;
            }
        }
    }
}
