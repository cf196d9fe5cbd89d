/*
 * Holds inspector settings for water splashes: sound clips, an effect prefab, a check radius, a
 * velocity cap and a volume.
 */
using UnityEngine;

public class UnitWaterEvents : MonoBehaviour
{
    public AudioClip[] waterSplashSounds;
    public GameObject waterSplashPrefab;

    public float checkRadius = 0.7f;

    public float maximumIncomingVelocity = 15.0f;
    public float waterSplashVolume = 1.0f;

    void Start()
    {

    }

    void LateUpdate()
    {
    }

    void PlayWaterSplash(Vector3 velocity, float waterLevel)
    {
    }
}
