// The port fields of the nodes in Graphic.cs; each node's constructor creates them.
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa {
    public sealed partial class GraphicGetCanvas { public InputPort<Graphic> graphic; public OutputPort<Canvas> result; }
    public sealed partial class GraphicGetCanvasRenderer { public InputPort<Graphic> graphic; public OutputPort<CanvasRenderer> result; }
    public sealed partial class GraphicGetColor { public InputPort<Graphic> graphic; public OutputPort<Color> result; }
    public sealed partial class GraphicGetDefaultGraphicMaterial { public OutputPort<Material> result; }
    public sealed partial class GraphicGetDefaultMaterial { public InputPort<Graphic> graphic; public OutputPort<Material> result; }
    public sealed partial class GraphicGetDepth { public InputPort<Graphic> graphic; public OutputPort<int> result; }
    public sealed partial class GraphicGetMainTexture { public InputPort<Graphic> graphic; public OutputPort<Texture> result; }
    public sealed partial class GraphicGetMaterial { public InputPort<Graphic> graphic; public OutputPort<Material> result; }
    public sealed partial class GraphicGetMaterialForRendering { public InputPort<Graphic> graphic; public OutputPort<Material> result; }
    public sealed partial class GraphicGetRectTransform { public InputPort<Graphic> graphic; public OutputPort<RectTransform> result; }
    public sealed partial class GraphicCallCrossFadeAlpha { public InputPort<Graphic> graphic; public InputPort<float> alpha; public InputPort<float> duration; public InputPort<bool> ignoreTimeScale; }
    public sealed partial class GraphicCallCrossFadeColor { public InputPort<Graphic> graphic; public InputPort<Color> targetColor; public InputPort<float> duration; public InputPort<bool> ignoreTimeScale; public InputPort<bool> useAlpha; }
    public sealed partial class GraphicCallGetPixelAdjustedRect { public InputPort<Graphic> graphic; public OutputPort<Rect> result; }
    public sealed partial class GraphicCallPixelAdjustPoint { public InputPort<Graphic> graphic; public InputPort<Vector2> point; public OutputPort<Vector2> result; }
    public sealed partial class GraphicCallRaycast { public InputPort<Graphic> graphic; public InputPort<Vector2> sp; public InputPort<Camera> eventCamera; public OutputPort<bool> result; }
    public sealed partial class GraphicCallRebuild { public InputPort<Graphic> graphic; public InputPort<CanvasUpdate> update; }
    public sealed partial class GraphicCallSetAllDirty { public InputPort<Graphic> graphic; }
    public sealed partial class GraphicCallSetLayoutDirty { public InputPort<Graphic> graphic; }
    public sealed partial class GraphicCallSetMaterialDirty { public InputPort<Graphic> graphic; }
    public sealed partial class GraphicCallSetNativeSize { public InputPort<Graphic> graphic; }
    public sealed partial class GraphicCallSetVerticesDirty { public InputPort<Graphic> graphic; }
    public sealed partial class GraphicSetColor { public InputPort<Graphic> graphic; public InputPort<Color> color; }
    public sealed partial class GraphicSetMaterial { public InputPort<Graphic> graphic; public InputPort<Material> material; }
}
