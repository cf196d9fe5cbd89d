/*
 * Swaps the shared material of the first SkinnedMeshRenderer found on this object or its children,
 * timed by a countdown that uses unscaled time so it still runs when Time.timeScale is 0.
 * ChangeMaterial arms the countdown for the chosen mode, and Update acts when it expires.
 * AbortChanging and the RandomOverTime expiry put back the material captured in Start, so Start
 * must run before any other call.
 */
using UnityEngine;

public class ChangeMaterialHelper : MonoBehaviour
{
    public enum ChangeMethod
    {
        Animated,
        RandomOverTime,
        OneShot
    }

    public ChangeMethod changeMethod;
    public Material[] otherMaterials;
    public bool autoStartChanging;
    public float changeTime = 1.0f;
    private SkinnedMeshRenderer skinnedRenderer;
    private Material originalMaterial;
    private bool activated;
    private float deactivateTimer;
    private int currentMaterialIndex;

    void Start()
    {
        skinnedRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        originalMaterial = skinnedRenderer.sharedMaterial;

        if (autoStartChanging)
        {
            ChangeMaterial();
        }
    }

    void Update()
    {
        if (activated)
        {
            deactivateTimer -= Time.unscaledDeltaTime;
            if (deactivateTimer <= 0.0f)
            {
                if (changeMethod == ChangeMethod.Animated)
                {
                    // Adding instead of assigning keeps the overshoot: with changeTime 1.0 and a
                    // timer at -0.1, the next swap comes 0.9 seconds later. Animated keeps cycling
                    // until AbortChanging.
                    deactivateTimer += changeTime;
                    // Wraps through the array: with 3 materials the index runs 0, 1, 2, 0 and so
                    // on.
                    currentMaterialIndex = (currentMaterialIndex + 1) % otherMaterials.Length;
                    skinnedRenderer.sharedMaterial = otherMaterials[currentMaterialIndex];
                }
                else if (changeMethod == ChangeMethod.OneShot)
                {
                    // OneShot advances one step from the stored index, so on a first run from
                    // index 0 it shows otherMaterials[1]. It then clears activated without
                    // restoring, and after that AbortChanging does nothing.
                    currentMaterialIndex = (currentMaterialIndex + 1) % otherMaterials.Length;
                    skinnedRenderer.sharedMaterial = otherMaterials[currentMaterialIndex];
                    activated = false;
                }
                else
                {
                    // RandomOverTime ends here by restoring the original material after
                    // changeTime.
                    activated = false;
                    ReturnOriginal();
                }
            }
        }
    }

    public void ChangeMaterial()
    {
        // Calls made while a change is running are ignored, so they never restart the timer.
        if (activated)
        {
            return;
        }

        switch (changeMethod)
        {
            case ChangeMethod.Animated:
                activated = true;
                deactivateTimer = changeTime;
                // Animated shows the first alternative at once and then steps once every
                // changeTime.
                skinnedRenderer.sharedMaterial = otherMaterials[0];
                currentMaterialIndex = 0;
                break;

            case ChangeMethod.RandomOverTime:
                activated = true;
                deactivateTimer = changeTime;
                break;

            case ChangeMethod.OneShot:
                activated = true;
                deactivateTimer = changeTime;
                break;
        }
    }

    public void AbortChanging()
    {
        // Restores only while a change is in progress.
        if (activated)
        {
            activated = false;
            ReturnOriginal();
        }
    }

    private void ReturnOriginal()
    {
        skinnedRenderer.sharedMaterial = originalMaterial;
    }
}
