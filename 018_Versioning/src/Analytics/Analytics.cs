using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Cloud.Analytics;

namespace Analytics
{
    /// <summary>
    /// Represents a https://analytics.cloud.unity3d.com/ analytics.
    /// </summary>
    public static class Analytics
    {
        /// <summary>
        /// Whether the analytics has been initialized or not.
        /// </summary>
        private static bool isInitialized = false;

        /// <summary>
        /// The https://analytics.cloud.unity3d.com/ Project ID.
        /// </summary>
        private static string projectId = null;

        /// <summary>
        /// Sync object for multi-threading.
        /// </summary>
        private static object syncObject = new object();

        /// <summary>
        /// Pool of event data objects.
        /// </summary>
        private static Queue<AnalyticsEventData> eventPool = new Queue<AnalyticsEventData>();

        /// <summary>
        /// Gets the https://analytics.cloud.unity3d.com/ Project ID.
        /// </summary>
        public static string ProjectID
        {
            get { return projectId; }
        }

        /// <summary>
        /// Gets if this build is a debug build.
        /// </summary>
        private static bool IsDebugBuild
        {
            get { return Debug.isDebugBuild; }
        }

        /// <summary>
        /// Initializes the analytics.
        /// </summary>
        /// <param name="projectId">The https://analytics.cloud.unity3d.com/ Project ID.</param>
        public static void Initialize(string projectId)
        {
            // Only the first call takes effect. Later calls, even with a different project ID,
            // change nothing.
            if (!isInitialized)
            {
                // Both fields are set before the hidden object is created because its component's
                // Start passes ProjectID to the SDK.
                isInitialized = true;
                Analytics.projectId = projectId;

                // The name only labels the object. HideAndDontSave keeps it out of the hierarchy
                // and alive across scene loads.
                GameObject gObj = new GameObject("__ANALYTICS__", typeof(UnityAnalyticsIntegration));
                gObj.hideFlags = HideFlags.HideAndDontSave;
            }
        }

        /// <summary>
        /// Enables logging for the analytics.
        /// </summary>
        /// <param name="logLevel">The lowest log level to send to the analytics.</param>
        public static void EnableLogging(LogLevel logLevel)
        {
            // The cast maps by number, so each LogLevel member must keep the same value as its
            // UnityEngine.Cloud.Analytics counterpart.
            UnityEngine.Cloud.Analytics.LogLevel uLogLevel = (UnityEngine.Cloud.Analytics.LogLevel)logLevel;
            UnityAnalytics.SetLogLevel(uLogLevel, true);
        }

        /// <summary>
        /// Disables logging for the analytics.
        /// </summary>
        public static void DisableLogging()
        {
            UnityAnalytics.SetLogLevel(UnityEngine.Cloud.Analytics.LogLevel.None, false);
        }

        /// <summary>
        /// Sends an IAP transaction without a receipt or signature.
        /// </summary>
        /// <param name="productId">The product ID.</param>
        /// <param name="amount">The amount the item cost.</param>
        /// <param name="currency">The currency used for the purchase.</param>
        /// <returns>If the transaction was sent sucessfully.</returns>
        public static bool Transaction(string productId, decimal amount, string currency)
        {
            return Transaction(productId, amount, currency, null, null);
        }

        /// <summary>
        /// Sends an IAP transaction with a receipt and signature.
        /// </summary>
        /// <param name="productId">The product ID.</param>
        /// <param name="amount">The amount the item cost.</param>
        /// <param name="currency">The currency used for the purchase.</param>
        /// <param name="receiptPurchaseData">The receipt purchase data.</param>
        /// <param name="signature">The signature.</param>
        /// <returns>If the transaction was sent sucessfully.</returns>
        public static bool Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            // Nothing is sent before Initialize, and the caller gets false.
            if (!isInitialized)
            {
                return false;
            }

            // One lock serializes SDK calls from transactions and custom events.
            lock (syncObject)
            {
                AnalyticsResult msg = UnityAnalytics.Transaction(productId, amount, currency, receiptPurchaseData, signature);

                if (IsDebugBuild)
                {
                    PrintResult(msg, "Ignored transaction.");
                }

                // Any result other than Ok, including disabled or rate-limited, is reported as
                // false.
                return msg == AnalyticsResult.Ok;
            }

        }

        /// <summary>
        /// Sends a custom event.
        /// </summary>
        /// <param name="eventName">The event name.</param>
        /// <param name="eventData">The event data.</param>
        /// <returns>If the event was sent sucessfully.</returns>
        public static bool SendEvent(string eventName, AnalyticsEventData eventData)
        {
            if (!isInitialized)
            {
                return false;
            }

            // A null payload is rejected before the SDK call and is not added to the pool.
            if (eventData == null)
            {
                return false;
            }

            lock (syncObject)
            {
                AnalyticsResult msg = UnityAnalytics.CustomEvent(eventName, eventData.InternalData);

                if (IsDebugBuild)
                {
                    PrintResult(msg, "Ignored event: " + eventName);
                }

                // The event data goes back to the pool whatever the result. The caller must not
                // keep or reuse it after this call, because GetEvent may hand it out again.
                lock (eventPool)
                {
                    eventPool.Enqueue(eventData);
                }

                return msg == AnalyticsResult.Ok;
            }
        }

        /// <summary>
        /// Gets an <see cref="AnalyticsEventData"/> object.
        /// </summary>
        /// <returns>An <see cref="AnalyticsEventData"/> object.</returns>
        public static AnalyticsEventData GetEvent()
        {
            // This takes only the pool lock, never syncObject, so it cannot deadlock with
            // SendEvent, which takes syncObject first.
            lock (eventPool)
            {
                if (eventPool.Count > 0)
                {
                    AnalyticsEventData obj = eventPool.Dequeue();
                    // Pooled objects are cleared here rather than on return, so a recycled object
                    // always starts empty.
                    obj.Clear();

                    return obj;
                }
                else
                {
                    return new AnalyticsEventData();
                }
            }
        }

        /// <summary>
        /// Prints a result.
        /// </summary>
        /// <param name="result">The result message.</param>
        /// <param name="extraText">Extra text attached to the end of the message.</param>
        private static void PrintResult(AnalyticsResult result, string extraText)
        {
            if (IsDebugBuild)
            {
                switch (result)
                {
                    case AnalyticsResult.AnalyticsDisabled:
                        Debug.Log("[ANALYTICS] Analytics has is disabled. " + extraText);
                        break;
                    case AnalyticsResult.NotInitialized:
                        Debug.Log("[ANALYTICS] Analytics has not yet been initialized. " + extraText);
                        break;
                    case AnalyticsResult.InvalidData:
                        Debug.Log("[ANALYTICS] Invalid data was passed. " + extraText);
                        break;
                    case AnalyticsResult.SizeLimitReached:
                        Debug.Log("[ANALYTICS] The data exceeded the size limit. " + extraText);
                        break;
                    case AnalyticsResult.TooManyItems:
                        Debug.Log("[ANALYTICS] A field was longer than permitted. " + extraText);
                        break;
                    case AnalyticsResult.TooManyRequests:
                        Debug.Log("[ANALYTICS] There are too many requests for Analytics right now. " + extraText);
                        break;
                    case AnalyticsResult.UnsupportedPlatform:
                        Debug.Log("[ANALYTICS] The current platform is unsupported. " + extraText);
                        break;
                }
            }
        }
    }
}
