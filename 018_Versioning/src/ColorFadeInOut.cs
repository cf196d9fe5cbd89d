/*
 * Fades the material color of every listed renderer from start (fade value 0) to end (fade value
 * 1) as the base fade moves. When hideOnFadedOut is set, it also disables the renderers once fully
 * faded out and turns them back on when a fade in starts.
 */
using UnityEngine;

public class ColorFadeInOut : FadeInOut
{
    public Renderer[] renderers;

    public Color start = Color.white;
    public Color end = Color.white;

    public bool hideOnFadedOut = true;

    protected override void OnFadeChanged(float t)
    {
        Color col = Color.Lerp(start, end, t);

        for (int i = 0; i < renderers.Length; ++i)
        {
            // Reading material gives each renderer its own material instance in Unity, so the
            // shared material asset is left unchanged.
            renderers[i].material.SetColor("_Color", col);
        }
    }
    protected override void OnFadeInStarted()
    {
        base.OnFadeInStarted();

        if (hideOnFadedOut)
        {
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i].enabled = true;
            }
        }
    }
    protected override void OnFadeOutFinished()
    {
        if (hideOnFadedOut)
        {
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i].enabled = false;
            }
        }

        base.OnFadeOutFinished();
    }
}
