/*
 * Drives a fade value between 0 (faded out) and 1 (faded in) over fadeTime seconds and passes each
 * new value to a subclass through OnFadeChanged. FadeIn and FadeOut set a direction flag and seed
 * the elapsed time from the current value, so a reversed fade carries on from where it stands.
 * Update advances the value each frame and fires the finished hook when the value reaches an end.
 * The start and finish hooks swap the in and out particle systems. When disableOnFadedOut is set,
 * they also activate the GameObject on fade in and deactivate it once it has faded out.
 */
using UnityEngine;

public abstract class FadeInOut : MonoBehaviour
{
    public ParticleSystem fadeInParticles;
    public ParticleSystem fadeOutParticles;

    public bool startFadedOut = true;
    public float fadeTime = 1.5f;

    private bool fadingIn = false, fadingOut = false;
    private float elapsedTime = 0.0f;

    private float fadeT = 1.0f;

    public bool disableOnFadedOut = true;

    public bool IsFadedIn
    {
        get { return (fadeT == 1.0f); }
    }
    public bool IsFadedOut
    {
        get { return (fadeT == 0.0f); }
    }

    public void FadeIn()
    {
        if (!fadingIn && fadeT < 1.0f)
        {
            fadingIn = true;
            fadingOut = false;

            // Example: with fadeTime 1.5 and fadeT 0.4, elapsed becomes 0.6, so the fade in takes
            // the remaining 0.9 s instead of starting over.
            elapsedTime = fadeT * fadeTime;

            OnFadeInStarted();
        }
        else if (fadingOut)
        {
            // This branch runs only when fadeT is already 1 and a fade out was requested but has
            // not moved it yet; both fade-in hooks fire at once to cancel it.
            fadingOut = false;

            OnFadeInStarted();
            OnFadeInFinished();
        }
    }
    public void FadeOut()
    {
        if (!fadingOut && fadeT > 0.0f)
        {
            fadingOut = true;
            fadingIn = false;

            // Example: fadeT 0.4 with fadeTime 1.5 gives elapsed 0.9, leaving 0.6 s to reach 0.
            elapsedTime = (1.0f - fadeT) * fadeTime;

            OnFadeOutStarted();
        }
        else if (fadingIn)
        {
            // This mirrors FadeIn: fadeT is already 0, so the pending fade in is cancelled with
            // both fade-out hooks.
            fadingIn = false;

            OnFadeOutStarted();
            OnFadeOutFinished();
        }
    }

    /// <summary>
    /// Activation comes first because Unity runs no Update on an inactive GameObject, so the fade
    /// could never advance otherwise.
    /// </summary>
    protected virtual void OnFadeInStarted()
    {
        if (disableOnFadedOut && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (fadeOutParticles != null && fadeOutParticles.isPlaying)
        {
            fadeOutParticles.Stop();
        }
        if (fadeInParticles != null && !fadeInParticles.isPlaying)
        {
            fadeInParticles.Play();
        }
    }
    protected virtual void OnFadeOutStarted()
    {
        if (fadeInParticles != null && fadeInParticles.isPlaying)
        {
            fadeInParticles.Stop();
        }
        if (fadeOutParticles != null && !fadeOutParticles.isPlaying)
        {
            fadeOutParticles.Play();
        }
    }
    /// <summary>
    /// Only looping systems are stopped; a non-looping burst is left to play out.
    /// </summary>
    protected virtual void OnFadeInFinished()
    {
        if (fadeInParticles != null && fadeInParticles.loop && fadeInParticles.isPlaying)
        {
            fadeInParticles.Stop();
        }
    }
    /// <summary>
    /// Deactivation happens last, after the particles have been handled.
    /// </summary>
    protected virtual void OnFadeOutFinished()
    {
        if (fadeOutParticles != null && fadeOutParticles.loop && fadeOutParticles.isPlaying)
        {
            fadeOutParticles.Stop();
        }

        if (disableOnFadedOut)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// t is a fraction of fadeTime, measured from the end the current direction started at, so 0
    /// restarts a full-length fade.
    /// </summary>
    protected void SetElapsed(float t)
    {
        elapsedTime = t * fadeTime;
    }

    /// <summary>
    /// Jumps straight to 0 between the fade-out hooks, so the object starts hidden, with particles
    /// and activation handled as for a finished fade.
    /// </summary>
    protected void Awake()
    {
        if (startFadedOut)
        {
            OnFadeOutStarted();

            fadeT = 0.0f;
            OnFadeChanged(fadeT);

            OnFadeOutFinished();
        }
    }

    protected void Update()
    {
        // Get t
        float targetT = fadeT;
        // The direction flag is cleared on reaching the end, but the clamped value still applies
        // this frame, so the finished hook fires once. The clamp also makes the exact ==1 and ==0
        // checks in IsFadedIn and IsFadedOut reliable.
        if (fadingIn)
        {
            elapsedTime += Time.deltaTime;
            targetT = elapsedTime / fadeTime;
            if (targetT >= 1.0f)
            {
                fadingIn = false;
            }
            targetT = Mathf.Clamp01(targetT);
        }
        else if (fadingOut)
        {
            elapsedTime += Time.deltaTime;
            targetT = 1.0f - (elapsedTime / fadeTime);
            if (targetT <= 0.0f)
            {
                fadingOut = false;
            }
            targetT = Mathf.Clamp01(targetT);
        }

        // Hooks run only when the value changes, so an idle fade makes no OnFadeChanged calls.
        if (targetT != fadeT)
        {
            // Set t
            fadeT = targetT;
            OnFadeChanged(fadeT);

            if (IsFadedIn)
            {
                OnFadeInFinished();
            }
            else if (IsFadedOut)
            {
                OnFadeOutFinished();
            }
        }
    }

    protected abstract void OnFadeChanged(float t);
}
