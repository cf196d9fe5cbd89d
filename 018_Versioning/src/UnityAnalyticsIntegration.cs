using Analytics;
using UnityEngine;

/// <summary>
/// Integration script for Unity Analytics.
/// </summary>
[AddComponentMenu("")]
public class UnityAnalyticsIntegration : MonoBehaviour  
{
    /// <summary>
    /// When the component starts.
    /// </summary>
    private void Start()
    {
        // Runs after Analytics.Initialize has stored the project ID.
        UnityEngine.Cloud.Analytics.UnityAnalytics.StartSDK(Analytics.Analytics.ProjectID);
    }
}
