/*
 * Starts and stops one drag particle effect, including its child systems, on drag, snap, scan and
 * idle calls. Awake stops the effect, so it plays only after one of the play calls.
 */
using UnityEngine;

public class NemieParticleController : MonoBehaviour
{
    public ParticleSystem dragParticleEffect;

    void Awake()
    {
        if (dragParticleEffect != null)
        {
            dragParticleEffect.Stop(true);
        }
    }

    void Update()
    {
    }

    public void OnDragged()
    {
        if (dragParticleEffect != null)
        {
            dragParticleEffect.Play(true);
        }
    }

    public void OnIdle()
    {
        if (dragParticleEffect != null)
        {
            dragParticleEffect.Stop(true);
        }
    }
    public void OnNemieSnapped()
    {
        if (dragParticleEffect != null)
        {
            dragParticleEffect.Play(true);
        }
    }
    public void OnNFCScanned()
    {
        if (dragParticleEffect != null)
        {
            dragParticleEffect.Play(true);
        }
    }
}
