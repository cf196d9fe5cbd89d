/*
 * Adds no visual change of its own, and each fade out lasts the full fadeTime.
 */
using UnityEngine;

public class EmptyFadeInOut : FadeInOut
{
    protected override void OnFadeChanged(float t)
    {
    }
    protected override void OnFadeOutStarted()
    {
        // Resetting elapsed time makes the fade out count down from 1 over the whole fadeTime,
        // whatever fadeT was.
        SetElapsed(0.0f);
        base.OnFadeOutStarted();
    }
}
