/*
 * Makes a character blink by swapping one material slot on the eye renderer between its starting
 * material and a closed-eyes material. Start tidies the interval range, remembers the slot's
 * original material and arms a random countdown; Update runs the timer down and, at zero,
 * alternates between a closed phase lasting blinkTime and an open phase of random length.
 */
using UnityEngine;

public class CharacterBlinking : MonoBehaviour
{
    public Renderer eyeRenderer;
    public int eyeMaterialIndex;
    public Material closedEyesMaterial;

    public float blinkTime = 0.2f;
    public float timeBetweenBlinkMin = 1;
    public float timeBetweenBlinkMax = 10;

    Material openEyesMaterial;

    float blinkTimer;
    bool isBlinking;

    bool eyesOpen = true;

    void Start()
    {
        // Clamps the range so min is at least 0 and not above max, then lifts max to min; e.g. min
        // -2 and max 10 become 0 to 10, while min 12 and max 10 become 10 to 10.
        timeBetweenBlinkMin = timeBetweenBlinkMin < 0 ? 0 : timeBetweenBlinkMin;
        timeBetweenBlinkMin = timeBetweenBlinkMin > timeBetweenBlinkMax ? timeBetweenBlinkMax : timeBetweenBlinkMin;

        timeBetweenBlinkMax = timeBetweenBlinkMax < timeBetweenBlinkMin ? timeBetweenBlinkMin : timeBetweenBlinkMax;

        if (eyeRenderer != null)
        {
            openEyesMaterial = eyeRenderer.sharedMaterials[eyeMaterialIndex];
        }

        blinkTimer = Random.Range(timeBetweenBlinkMin, timeBetweenBlinkMax);
    }

    void Update()
    {
        if (eyesOpen)
        {
            blinkTimer -= Time.deltaTime;

            if (blinkTimer <= 0)
            {
                if (isBlinking)
                {
                    isBlinking = false;
                    blinkTimer = Random.Range(timeBetweenBlinkMin, timeBetweenBlinkMax);
                    SetEyesOpenMaterial();
                }
                else
                {
                    isBlinking = true;
                    blinkTimer = blinkTime;
                    SetEyesClosedMaterial();
                }
            }
        }
    }

    void SetEyesOpenMaterial()
    {
        if (eyeRenderer != null)
        {
            // The array is edited and then assigned back, because a slot change only reaches the
            // renderer through the setter.
            Material[] materials = eyeRenderer.sharedMaterials;
            materials[eyeMaterialIndex] = openEyesMaterial;
            eyeRenderer.sharedMaterials = materials;
        }
    }

    void SetEyesClosedMaterial()
    {
        if (eyeRenderer != null)
        {
            Material[] materials = eyeRenderer.sharedMaterials;
            materials[eyeMaterialIndex] = closedEyesMaterial;
            eyeRenderer.sharedMaterials = materials;
        }
    }
}
