// The port fields of the nodes in CanvasScaler.cs; each node's constructor creates them.
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa {
    public sealed partial class CanvasScalerGetDefaultSpriteDPI { public InputPort<CanvasScaler> canvasScaler; public OutputPort<float> result; }
    public sealed partial class CanvasScalerGetDynamicPixelsPerUnit { public InputPort<CanvasScaler> canvasScaler; public OutputPort<float> result; }
    public sealed partial class CanvasScalerGetFallbackScreenDPI { public InputPort<CanvasScaler> canvasScaler; public OutputPort<float> result; }
    public sealed partial class CanvasScalerGetMatchWidthOrHeight { public InputPort<CanvasScaler> canvasScaler; public OutputPort<float> result; }
    public sealed partial class CanvasScalerGetPhysicalUnit { public InputPort<CanvasScaler> canvasScaler; public OutputPort<CanvasScaler.Unit> result; }
    public sealed partial class CanvasScalerGetReferencePixelsPerUnit { public InputPort<CanvasScaler> canvasScaler; public OutputPort<float> result; }
    public sealed partial class CanvasScalerGetReferenceResolution { public InputPort<CanvasScaler> canvasScaler; public OutputPort<Vector2> result; }
    public sealed partial class CanvasScalerGetScaleFactor { public InputPort<CanvasScaler> canvasScaler; public OutputPort<float> result; }
    public sealed partial class CanvasScalerGetScreenMatchMode { public InputPort<CanvasScaler> canvasScaler; public OutputPort<CanvasScaler.ScreenMatchMode> result; }
    public sealed partial class CanvasScalerGetUiScaleMode { public InputPort<CanvasScaler> canvasScaler; public OutputPort<CanvasScaler.ScaleMode> result; }
    public sealed partial class CanvasScalerSetDefaultSpriteDPI { public InputPort<CanvasScaler> canvasScaler; public InputPort<float> defaultSpriteDPI; }
    public sealed partial class CanvasScalerSetDynamicPixelsPerUnit { public InputPort<CanvasScaler> canvasScaler; public InputPort<float> dynamicPixelsPerUnit; }
    public sealed partial class CanvasScalerSetFallbackScreenDPI { public InputPort<CanvasScaler> canvasScaler; public InputPort<float> fallbackScreenDPI; }
    public sealed partial class CanvasScalerSetMatchWidthOrHeight { public InputPort<CanvasScaler> canvasScaler; public InputPort<float> matchWidthOrHeight; }
    public sealed partial class CanvasScalerSetPhysicalUnit { public InputPort<CanvasScaler> canvasScaler; public InputPort<CanvasScaler.Unit> physicalUnit; }
    public sealed partial class CanvasScalerSetReferencePixelsPerUnit { public InputPort<CanvasScaler> canvasScaler; public InputPort<float> referencePixelsPerUnit; }
    public sealed partial class CanvasScalerSetReferenceResolution { public InputPort<CanvasScaler> canvasScaler; public InputPort<Vector2> referenceResolution; }
    public sealed partial class CanvasScalerSetScaleFactor { public InputPort<CanvasScaler> canvasScaler; public InputPort<float> scaleFactor; }
    public sealed partial class CanvasScalerSetScreenMatchMode { public InputPort<CanvasScaler> canvasScaler; public InputPort<CanvasScaler.ScreenMatchMode> screenMatchMode; }
    public sealed partial class CanvasScalerSetUiScaleMode { public InputPort<CanvasScaler> canvasScaler; public InputPort<CanvasScaler.ScaleMode> uiScaleMode; }
}
