/*
 * Picks the child NemieSoundController's sound from the Nemie's state each frame. Most states get
 * idle, Dragged and Collecting get the loop, and Behaviour gets idle unless SetBehaviourWithSound
 * marked the behaviour as having its own sound. Start plays the spawn sound and holds off the
 * state sounds for the clip's length. The static activeInstance marks the latest Nemie whose Start
 * found a controller, and only that Nemie waits out its full timeout. A state change clears the
 * timeout, except a change from Invalid into Walking or Climbing.
 */
using UnityEngine;

public class NemieSounds : NemieStateBehaviour
{
    private static NemieSounds activeInstance = null;

    private NemieSoundController soundController;
    private float timeout;

    private bool behaviourWithSound;

    public NemieSoundController SoundController
    {
        get { return soundController; }
    }

    private void Start()
    {
        soundController = GetComponentInChildren<NemieSoundController>();
        if (soundController != null)
        {
            // The spawn clip's length becomes the wait before state sounds take over.
            timeout = soundController.PlaySpawnSound();

            activeInstance = this;
        }
    }

    private void Update()
    {
        if (soundController != null)
        {
            if (timeout > 0.0f)
            {
                timeout -= Time.deltaTime;
                // A Nemie that is no longer the active instance drops its remaining wait at once,
                // so only the newest spawn waits out its sound.
                if (timeout > 0.0f && activeInstance == this)
                    return;
                timeout = 0.0f;
            }

            switch (NemieState)
            {
                case NemieStates.Flying:
                case NemieStates.Holding:
                case NemieStates.Tossed:
                case NemieStates.Walking:
                case NemieStates.Climbing:
                case NemieStates.Reseting:
                case NemieStates.Despawning:
                    soundController.OnIdle();
                    break;
                case NemieStates.Behaviour:
                    {
                        // If behaviour doesn't have a sound, force removal
                        if (!behaviourWithSound)
                        {
                            soundController.OnIdle();
                        }
                    }
                    break;
                case NemieStates.Dragged:
                case NemieStates.Collecting:
                    soundController.OnDragged();

                    // Dragging or collecting clears activeInstance, so any Nemie still waiting on
                    // its spawn sound stops waiting on its next frame.
                    if (activeInstance != null)
                    {
                        activeInstance = null;
                    }
                    break;
            }
        }
    }

    protected override void OnStateChanged(NemieStates newState, NemieStates oldState)
    {
        if (oldState == NemieStates.Invalid)
        {
            if (newState == NemieStates.Walking || newState == NemieStates.Climbing)
            {
                // Do nothing
                return;
            }
        }

        // Every other state change ends the spawn wait immediately.
        timeout = 0.0f;
    }

    public void SetBehaviourWithSound(bool enabled)
    {
        behaviourWithSound = enabled;
    }
}
