using UnityEngine;

namespace Analytics
{
    /// <summary>
    /// Script component that will initialize the https://analytics.cloud.unity3d.com/ analytics.
    /// </summary>
    [AddComponentMenu("Analytics/Analytics Initializer")]
    public sealed class AnalyticsInitializer : MonoBehaviour
    {
        /// <summary>
        /// The default project ID.
        /// </summary>
        private const string DefaultProjectId = "UNITY_ANALYTICS_PROJECT_ID_HERE";

        /// <summary>
        /// The https://analytics.cloud.unity3d.com/ Project ID.
        /// </summary>
        [SerializeField]
        [Tooltip("The Unity Analytics Project ID.")]
        private string projectId = DefaultProjectId;

        /// <summary>
        /// If log messages are to be sent to the analytics.
        /// </summary>
        [Tooltip("If log messages are to be sent to the analytics.")]
        [SerializeField]
        private bool enableLogging = true;

        /// <summary>
        /// The lowest log level to send to the analytics.
        /// </summary>
        [Tooltip("The lowest log level to send to the analytics.")]
        [SerializeField]
        private LogLevel logLevel = LogLevel.Error;

        /// <summary>
        /// When the component awakes.
        /// </summary>
        private void Awake()
        {
            // The placeholder ID means analytics stays uninitialized and every send returns false.
            if (!string.Equals(projectId, DefaultProjectId))
            {
                // Logging is configured before Initialize, and on every Awake, even when
                // Initialize ignores a repeat call.
                if (enableLogging)
                {
                    Analytics.EnableLogging(logLevel);
                }
                else
                {
                    Analytics.DisableLogging();
                }

                Analytics.Initialize(projectId);
            }
            else
            {
                Debug.LogError("[ANALYTICS] The Unity Analytics Project ID has not yet been set.", this);
            }
        }
    }
}
