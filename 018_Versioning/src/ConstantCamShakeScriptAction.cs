/*
 * Script node that starts a camera shake from its four input ports and keeps it running until the
 * owning stage is deinitialized. OnExecuted stores the ID returned by EnableShake and marks the
 * node done at once, so the graph moves on while the shake continues.
 */
using CytaZa;
using UnityEngine;

[ScriptNode("Actions/Camera/Constant Camera Shake", "Constantly shakes the camera while this stage is active.")]
public class ConstantCamShakeScriptAction : ScriptAction
{
    [ScriptPortAttribute("shakeFrequencey", "The camera shake frequency, for each axis on the screen.")]
    InputPort<Vector2> shakeFrequencey = new InputPort<Vector2>();

    [ScriptPortAttribute("shakeIntensity", "The camera shake intensity.")]
    InputPort<float> shakeIntensity = new InputPort<float>();

    [ScriptPortAttribute("shakeInterpolation", "If the camera shake is interpolated to become more smooth.")]
    InputPort<bool> shakeInterpolation = new InputPort<bool>(true);

    [ScriptPortAttribute("shakeSmoothTime", "The camera smooth time, if interpolation is used.")]
    InputPort<float> shakeSmoothTime = new InputPort<float>(0.5f);

    bool isActivated = false;
    int shakeID = 0;

    protected override void OnDeinit(bool stage)
    {
        // Only a stage-level deinit after a start stops the shake by its stored ID; the flag and
        // ID are then cleared so it is not disabled twice.
        if (stage && isActivated)
        {
            NemieCameraShake.DisableShake(shakeID);
            isActivated = false;
            shakeID = 0;
        }

        base.OnDeinit(stage);
    }

    protected override void OnExecuted()
    {
        shakeID=NemieCameraShake.EnableShake(shakeFrequencey, shakeIntensity, shakeInterpolation, shakeSmoothTime);
        isActivated = true;
        SetAsDone();
    }
}
