/*
 * Scales the Nemie's child transform toward a target: full size in the moving states, screen size
 * when collecting, and untouched while dragged or resetting. Update steps the scale toward
 * targetScale at scaleSpeed per second until it arrives, and the public setters retarget it.
 * SetScaleAtScreen(float) instead sets the scale directly along a curve from the scale saved by
 * SaveCurrentScale. Full and screen sizes are divided by this object's own scale, captured in
 * Start.
 */
using UnityEngine;

public class NemieScaler : NemieStateBehaviour
{
    private bool isScaling;

    public float scaleSpeed = 1.0f;
    public Vector3 scaleAtScreen = new Vector3(0.35f, 0.35f, 0.35f);
    public AnimationCurve scaleInCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

    private Vector3 targetScale = Vector3.one;
    private Vector3 realScaleAtScreen = Vector3.one;

    private Vector3 invParentScale = Vector3.one;
    private Vector3 startScale = Vector3.one;

    private void Start()
    {
        // Calculate scale
        Vector3 parentScale = transform.localScale;
        // Dividing by this object's scale makes the combined scale equal the requested one: a
        // parent scale of 2 and scaleAtScreen 0.35 give a child scale of 0.175.
        invParentScale = new Vector3(1.0f / parentScale.x, 1.0f / parentScale.y, 1.0f / parentScale.z);
        realScaleAtScreen = Vector3.Scale(scaleAtScreen, invParentScale);

        startScale = ChildTransform.localScale;
    }

    private void Update()
    {
        if (isScaling)
        {
            Vector3 scale = ChildTransform.localScale;
            // Exact equality works because MoveTowards returns the target itself once it is within
            // one step.
            if (scale != targetScale)
            {
                ChildTransform.localScale = Vector3.MoveTowards(scale, targetScale, (scaleSpeed * Time.deltaTime));
            }
            else
            {
                isScaling = false;
            }
        }
    }

    protected override void OnStateChanged(NemieStates newState, NemieStates oldState)
    {
        switch (newState)
        {
            case NemieStates.Flying:
            case NemieStates.Tossed:
            case NemieStates.Walking:
            case NemieStates.Climbing:
            case NemieStates.Behaviour:
                isScaling = true;
                targetScale = Vector3.one;
                break;
            case NemieStates.Collecting:
                isScaling = true;
                targetScale = realScaleAtScreen;
                break;
            // Dragged and Reseting stop scaling without setting a target, leaving the scale to
            // other components such as NemieResetor.
            case NemieStates.Dragged:
            case NemieStates.Reseting:
                isScaling = false;
                break;
        }
    }

    public void AbortScaling()
    {
        isScaling = false;
    }
    public void SaveCurrentScale(bool abortScaling)
    {
        startScale = ChildTransform.localScale;
        if (abortScaling)
            AbortScaling();
    }
    public void SetTargetScale(Vector3 scale)
    {
        isScaling = true;
        targetScale = scale;
    }
    public void SetTargetFullScale(Vector3 scale)
    {
        isScaling = true;
        targetScale = Vector3.Scale(scale, invParentScale);
    }
    public void SetDefaultScale()
    {
        isScaling = true;
        targetScale = Vector3.one;
    }
    public void SetScaleAtScreen()
    {
        isScaling = true;
        targetScale = realScaleAtScreen;
    }
    public void SetScaleAtScreen(float scaleT)
    {
        scaleT = Mathf.Clamp01(scaleInCurve.Evaluate(scaleT));

        // Set scale
        isScaling = false;
        // Scaling is turned off just above so Update does not move away from this direct
        // assignment.
        ChildTransform.localScale = Vector3.Lerp(startScale, realScaleAtScreen, scaleT);
    }

    public float ConvertT(float t)
    {
        return Mathf.Clamp01(scaleInCurve.Evaluate(t));
    }
}
