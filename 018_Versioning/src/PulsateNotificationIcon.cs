using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script to make an icon pulsate its alpha value.
/// </summary>
public class PulsateNotificationIcon : MonoBehaviour
{
    /// <summary>
    /// The icon image.
    /// </summary>
    [SerializeField]
    private Image iconImage;

    /// <summary>
    /// The minimum alpha value.
    /// </summary>
    [SerializeField]
    private float minAlpha = 0.4f;

    /// <summary>
    /// The maximum alpha value.
    /// </summary>
    [SerializeField]
    private float maxAlpha = 0.7f;

    /// <summary>
    /// The speed of the pulse.
    /// </summary>
    [SerializeField]
    private float pulsateSpeed = 1f;

    /// <summary>
    /// Update.
    /// </summary>
    private void Update()
    {
        // Cos plus 1, halved, runs 0 to 1. At speed 1, one cycle takes about 6.28 s and starts at
        // maxAlpha.
        float value = (Mathf.Cos(Time.time * pulsateSpeed) + 1f) * 0.5f;
        float alpha = Mathf.Lerp(minAlpha, maxAlpha, value);

        // Only alpha changes; the image's RGB is preserved.
        Color color = iconImage.color;
        color.a = alpha;
        iconImage.color = color;
    }
}
