using Analytics;
using UnityEngine;
using Versioning;
using Xunit;

namespace Tests
{
    public class VersioningTests : Scene
    {
        [Fact]
        public void VersionComesFromTheShippedAsset()
        {
            Assert.Equal("1.4.2.7", VersionInfo.FullBuildVersion);
            Assert.Equal("1.4.2", VersionInfo.BuildVersion);
            Assert.Equal("1.4", VersionInfo.ShortBuildVersion);
            Assert.Equal(10402, VersionInfo.AndroidVersionCode);
            Assert.Equal(5127, VersionInfo.SVNRevision);
            Assert.True(VersionInfo.IsBuiltWithCloudBuild);
        }

        [Fact]
        public void AnalyticsStartsWithItsProjectAndSendsEventsAndTransactions()
        {
            new GameObject("Placeholder").AddComponent<AnalyticsInitializer>();
            Assert.Contains("[ANALYTICS] The Unity Analytics Project ID has not yet been set.", Log);
            Assert.False(Analytics.Analytics.SendEvent("early", Analytics.Analytics.GetEvent()));

            GameObject scene = new GameObject("Analytics");
            scene.SetActive(false);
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
    }
}
