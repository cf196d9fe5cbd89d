/*
 * Checks three plugin surfaces against fake environments: version getter nodes run in a script
 * stage, the analytics service across its start-up frame, and the Android expansion file
 * downloader driven by a device description file. The OBB test swaps the platform and an
 * environment variable and restores both in a finally block so later tests see the default state.
 */
using System;
using System.IO;
using System.Linq;
using Analytics;
using CalmAndroid;
using UnityEngine;
using Versioning;
using Xunit;

namespace Tests
{
    public class VersioningTests : Scene
    {
        [Fact]
        public void VersionNodesGiveTheShippedAssetsValues()
        {
            // Each entry is "node class:output": the class is prefixed with N, and the output
            // names the result the following Print reads.
            const string N = "Versioning.Nodes.";
            string[] getters = { "GetFullBuildVersionScriptAction:fullBuildVersion", "GetBuildVersionScriptAction:buildVersion",
                "GetShortBuildVersionScriptAction:shortBuildVersion", "GetAndroidVersionCodeScriptAction:versionCode",
                "GetSVNRevisionScriptAction:svnRevision", "GetCloudBuildNumberScriptAction:buildNumber" };
            // The entry event jumps straight to id 10, the first getter.
            string nodes = Node(1, "CytaZa.StageEntrypointScriptEvent", "'onEvent':'10'");
            for (int i = 0; i < getters.Length; i++)
            {
                string[] g = getters[i].Split(':');
                // Getter i sits at id 10 + 2i and hands off to its Print at 11 + 2i, which moves
                // on to 12 + 2i; after six getters the last Print continues to 22, the cloud build
                // check.
                nodes += Node(10 + 2 * i, N + g[0], "'onFinished':'" + (11 + 2 * i) + "'") + Print(11 + 2 * i, "link(" + (10 + 2 * i) + ":" + g[1] + ")", 12 + 2 * i);
            }
            // The log expects only the cloud build branch to print.
            nodes += Node(22, N + "IsBuiltWithCloudBuildScriptAction", "'onTrue':'23'", "'onFalse':'24'") + Print(23, "\"cloud build\"", 0) + Print(24, "\"local build\"", 0);
            GameObject go = new GameObject("version");
            go.SetActive(false);
            Set(go.AddComponent<CytaZa.ScriptComponent>(), "script", new CytaZa.ScriptBrowser { scriptAsset = new TextAsset("<script>\n<stage index=0 name=\"Version\">\n" + nodes + "</stage>\n</script>\n") { name = "version" } });
            go.SetActive(true);
            Frames(2);
            Assert.Equal(new[] { "1.4.2.7", "1.4.2", "1.4", "10402", "5127", "38", "cloud build" }, Log);
        }

        [Fact]
        public void AnalyticsStartsWithItsProjectAndSendsEventsAndTransactions()
        {
            // An initializer without a project id logs that it is unset, and events sent at this
            // point are refused.
            new GameObject("Placeholder").AddComponent<AnalyticsInitializer>();
            Assert.Contains("[ANALYTICS] The Unity Analytics Project ID has not yet been set.", Log);
            Assert.False(Analytics.Analytics.SendEvent("early", Analytics.Analytics.GetEvent()));

            GameObject scene = new GameObject("Analytics");
            scene.SetActive(false);
            // Inactive while projectId and logLevel are set, so activation sees both; the log
            // level line appears at once, while start-up waits a frame.
            AnalyticsInitializer init = scene.AddComponent<AnalyticsInitializer>();
            Set(init, "projectId", "4f1c-test");
            Set(init, "logLevel", Analytics.LogLevel.Warning);
            scene.SetActive(true);
            Assert.Contains("[UnityAnalytics] log level Warning, logging on", Log);

            // The SDK starts at the next frame; until then the service refuses.
            Assert.False(Analytics.Analytics.Transaction("coins", 0.99m, "EUR"));
            Assert.Contains("[ANALYTICS] Analytics has not yet been initialized. Ignored transaction.", Log);
            Frames(1);
            Assert.Contains("[UnityAnalytics] started for project 4f1c-test", Log);

            // Add and Set both put values into the payload, which the sent event logs as {level=3,
            // won=True}.
            AnalyticsEventData data = Analytics.Analytics.GetEvent();
            data.Add("level", 3);
            data.Set("won", true);
            Assert.True(Analytics.Analytics.SendEvent("level_done", data));
            Assert.Contains("[UnityAnalytics] event level_done {level=3, won=True}", Log);
            Assert.True(Analytics.Analytics.Transaction("coins", 0.99m, "EUR"));
            Assert.Contains("[UnityAnalytics] transaction coins 0.99 EUR", Log);
            // The sent payload is pooled and handed out again empty.
            Assert.Same(data, Analytics.Analytics.GetEvent());
            Assert.Equal(0, data.Count);
        }

        [Fact]
        public void ObbIsDownloadedOverCellularOnceAllowedThenUpToDate()
        {
            Application.platform = RuntimePlatform.Android;
            string dir = Path.Combine(Application.persistentDataPath, "device"), sdcard = Path.Combine(dir, "sdcard"), server = Path.Combine(dir, "store.obb");
            Directory.CreateDirectory(sdcard);
            File.WriteAllBytes(server, Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray());
            // The device file gives the storage root, versionCode 7, the 2500-byte server file, a
            // cellular network and a speed of 60000; OBB_DEVICE points the downloader at it.
            File.WriteAllText(Path.Combine(dir, "device.txt"), "storage " + sdcard + "\nversionCode 7\nserver " + server + "\nnetwork cellular\nspeed 60000\n");
            Environment.SetEnvironmentVariable("OBB_DEVICE", Path.Combine(dir, "device.txt"));
            try
            {
                Assert.True(CalmOBB.Initialize());
                Assert.False(CalmOBB.IsUpToDate());
                Assert.Equal(CalmOBB.StartResults.DOWNLOAD_REQUIRED, CalmOBB.StartDownload());
                Frames(1);
                // On a cellular network the download pauses for permission until
                // ResumeOverCellular is called.
                Assert.Equal(CalmOBB.DownloaderState.STATE_PAUSED_WIFI_DISABLED_NEED_CELLULAR_PERMISSION, CalmOBB.State);
                CalmOBB.OpenWifiSettings();
                Assert.Contains("[Android] activity started: android.settings.WIFI_SETTINGS", Log);
                CalmOBB.ResumeOverCellular();
                Frames(2);
                Assert.Equal(CalmOBB.DownloaderState.STATE_DOWNLOADING, CalmOBB.State);
                // 1000 of 2500 bytes gives Progress 0.4, and the remaining 1500 bytes at speed
                // 60000 take 0.025 s, the expected 25 ms.
                Assert.Equal(1000, CalmOBB.DownloadedBytes);
                Assert.Equal(0.4f, CalmOBB.Progress, 4);
                Assert.Equal(TimeSpan.FromMilliseconds(25), CalmOBB.TimeLeft);
                Frames(2);
                Assert.Equal(CalmOBB.DownloaderState.STATE_COMPLETED, CalmOBB.State);
                Assert.True(CalmOBB.IsUpToDate());
                // The main file path is built from the storage root, the package name and
                // versionCode 7, and its bytes must match the server file; a second StartDownload
                // then needs nothing.
                Assert.Equal(sdcard + "/Android/obb/com.example.game/main.7.com.example.game.obb", CalmOBB.MainPath);
                Assert.Equal(File.ReadAllBytes(server), File.ReadAllBytes(CalmOBB.MainPath));
                Assert.Equal(CalmOBB.StartResults.NO_DOWNLOAD_REQUIRED, CalmOBB.StartDownload());
                CalmOBB.RefreshUnity();
                Assert.Contains("[Android] com.unity3d.player.UnityPlayerActivity restarted", Log);
            }
            finally { Environment.SetEnvironmentVariable("OBB_DEVICE", null); Application.platform = RuntimePlatform.LinuxPlayer; }
        }
    }
}
