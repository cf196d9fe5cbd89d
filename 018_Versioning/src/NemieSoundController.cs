/*
 * Crossfades this object's AudioSource between clips by driving the volume of a SoundGroup
 * component. ReplaceSound starts a transition that lasts transitionTime. In the first half, the
 * volume falls from its current level to zero. In the second half, the new clip plays while the
 * volume rises to maxLoopSoundVolume; with a null clip, the source is instead stopped and cleared.
 * OnIdle and OnDragged start a transition only when the clip must change; otherwise they drift the
 * volume toward zero or the maximum at soundChangeSpeed per second.
 */
using UnityEngine;

public class NemieSoundController : MonoBehaviour
{
    [SerializeField]
    public AudioClip nemieLoopSound;
    [SerializeField]
    public AudioClip nemieTapSound;
    [SerializeField]
    public AudioClip nemieCompleteSound;
    [SerializeField]
    public AudioClip nemieNFCScannedSound;
    [SerializeField]
    public AudioClip nemieSpawnSound;

    public float soundChangeSpeed = 2.0f;

    public float minLoopSoundVolume = 0.0f;
    public float maxLoopSoundVolume = 1.0f;

    private SoundGroup soundGroup;

    // Replace sound
    private bool isReplacing;
    private float replaceTimer;
    private float replaceDelay;
    private float replaceStartVolume;
    private AudioClip replacedClip;
    private bool replaceLoop;

    void Awake()
    {
        soundGroup = GetComponent<SoundGroup>();
    }

    void Update()
    {
        if (isReplacing)
        {
            // Update timer
            replaceTimer += Time.deltaTime;

            // Time
            float halfDelay = replaceDelay * 0.5f;
            // Example: replaceDelay 0.5 fades out over 0 to 0.25 s and fades in over 0.25 to 0.5
            // s; at 0.375 s the fade-in t is 0.5.
            if (replaceTimer < halfDelay)
            {
                // Fade out
                float t = replaceTimer / halfDelay;
                soundGroup.Volume = Mathf.Lerp(replaceStartVolume, 0, t);
            }
            else if (replaceTimer < replaceDelay)
            {
                if (replacedClip != null)
                {
                    // Play next sound
                    float t = (replaceTimer - halfDelay) / halfDelay;
                    audio.clip = replacedClip;
                    audio.loop = replaceLoop;
                    audio.Play();
                    soundGroup.Volume = Mathf.Lerp(0, maxLoopSoundVolume, t);
                }
                else
                {
                    // With no next clip, the transition ends here at the halfway point with the
                    // source silent and cleared.
                    isReplacing = false;
                    audio.clip = null;
                    audio.loop = false;
                    soundGroup.Volume = 0;
                    if (audio.isPlaying)
                    {
                        audio.Stop();
                    }
                }
            }
            else
            {
                // Past the full delay, the end state is fixed: clip, loop flag and maximum volume.
                isReplacing = false;

                audio.clip = replacedClip;
                audio.loop = replaceLoop;
                soundGroup.Volume = maxLoopSoundVolume;
            }
        }
    }

    public float PlaySpawnSound()
    {
        // Returns the clip length in seconds, which NemieSounds counts down before it applies
        // state sounds.
        ReplaceSound(nemieSpawnSound, false, 0.5f);
        return nemieSpawnSound.length;
    }
    public void OnIdle()
    {
        if (audio.clip == null)
        {
            KeepVolumeMin();
        }
        else
        {
            ReplaceSound(null, false, 0.5f);
        }
    }
    public void OnDragged()
    {
        if (audio.clip == nemieLoopSound)
        {
            KeepVolumeMax();
        }
        else
        {
            ReplaceSound(nemieLoopSound, true, 0.5f);
        }
    }

    public void ReplaceSound(AudioClip audioClip, bool looping, float transitionTime)
    {
        // Replace
        isReplacing = true;
        // A silent source has nothing to fade out, so the timer starts at the halfway point and
        // goes straight to the fade in: a 0.5 s transition starts at 0.25 s.
        replaceTimer = audio.isPlaying ? 0.0f : transitionTime * 0.5f;
        replaceDelay = transitionTime;
        // The current volume is captured so the fade out starts from where the volume stands, not
        // from the maximum.
        replaceStartVolume = soundGroup.Volume;
        replacedClip = audioClip;
        replaceLoop = looping;
    }

    private void KeepVolumeMax()
    {
        soundGroup.Volume = Mathf.MoveTowards(soundGroup.Volume, maxLoopSoundVolume, (soundChangeSpeed * Time.deltaTime));
    }
    private void KeepVolumeMin()
    {
        soundGroup.Volume = Mathf.MoveTowards(soundGroup.Volume, 0.0f, (soundChangeSpeed * Time.deltaTime));
    }
}
