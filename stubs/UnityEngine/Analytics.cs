// Stand-in for the Unity Cloud Analytics service (UnityEngine.Cloud.Analytics): nothing goes over the
// network; what the game sends is written to the Debug log, and each call answers Ok once the SDK is
// started, NotInitialized before.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Cloud.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public enum LogLevel { None, Error, Warning, Info }

    public static class UnityAnalytics
    {
        static string projectId;

        public static AnalyticsResult StartSDK(string appId)
        {
            if (string.IsNullOrEmpty(appId)) return AnalyticsResult.InvalidData;
            projectId = appId;
            Debug.Log("[UnityAnalytics] started for project " + appId);
            return AnalyticsResult.Ok;
        }

        /// <summary>
        /// The level and flag are only written to the log and change nothing that later calls log,
        /// whereas the real SDK uses them to filter its own logging.
        /// </summary>
        public static void SetLogLevel(LogLevel logLevel, bool enableLogging)
        {
            Debug.Log("[UnityAnalytics] log level " + logLevel + (enableLogging ? ", logging on" : ", logging off"));
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (projectId == null) return AnalyticsResult.NotInitialized;
            Debug.Log("[UnityAnalytics] event " + customEventName + " {" + string.Join(", ", eventData.Select(kv => kv.Key + "=" + kv.Value)) + "}");
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            if (projectId == null) return AnalyticsResult.NotInitialized;
            Debug.Log("[UnityAnalytics] transaction " + productId + " " + amount.ToString(CultureInfo.InvariantCulture) + " " + currency + (receiptPurchaseData != null ? " with receipt" : ""));
            return AnalyticsResult.Ok;
        }
    }
}
