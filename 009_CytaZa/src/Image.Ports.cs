// The port fields of the nodes in Image.cs; each node's constructor creates them.
using UnityEngine.UI;

namespace CytaZa {
    public sealed partial class ImageGetEventAlphaThreshold { public InputPort<Image> image; public OutputPort<float> result; }
    public sealed partial class ImageGetFillAmount { public InputPort<Image> image; public OutputPort<float> result; }
    public sealed partial class ImageGetFillCenter { public InputPort<Image> image; public OutputPort<bool> result; }
    public sealed partial class ImageGetFillClockwise { public InputPort<Image> image; public OutputPort<bool> result; }
    public sealed partial class ImageGetFillMethod { public InputPort<Image> image; public OutputPort<Image.FillMethod> result; }
    public sealed partial class ImageGetFillOrigin { public InputPort<Image> image; public OutputPort<int> result; }
    public sealed partial class ImageGetFlexibleHeight { public InputPort<Image> image; public OutputPort<float> result; }
    public sealed partial class ImageGetFlexibleWidth { public InputPort<Image> image; public OutputPort<float> result; }
    public sealed partial class ImageGetHasBorder { public InputPort<Image> image; public OutputPort<bool> result; }
}
