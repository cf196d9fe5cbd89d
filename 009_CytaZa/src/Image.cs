/*
 * Provides script-graph getter nodes for UnityEngine.UI Image properties: fill settings, layout
 * sizes, the event alpha threshold and border presence. Each node reads the Image port once,
 * copies one property into its output port and calls SetAsDone. A null or destroyed Image yields
 * 0, false or the zero-valued enum member instead of an error, so these defaults cannot be told
 * apart from real values.
 */
using UnityEngine.UI;

namespace CytaZa {
    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Image",
        label: "Get Image.eventAlphaThreshold"
    )]
    public sealed partial class ImageGetEventAlphaThreshold: ScriptAction {
        /// <summary>
        /// Creates the Image input and the float output; every node below uses this same two-port
        /// layout.
        /// </summary>
        public ImageGetEventAlphaThreshold() {
            image = new InputPort<Image>();
            result = new OutputPort<float>();
        }

        /// <summary>
        /// The threshold is read as a float; a missing Image gives 0.
        /// </summary>
        protected override void OnExecuted() {
            var value = image.GetValue();
            result.Value = value != null ? value.eventAlphaThreshold : 0;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Image",
        label: "Get Image.fillAmount"
    )]
    public sealed partial class ImageGetFillAmount: ScriptAction {
        public ImageGetFillAmount() {
            image = new InputPort<Image>();
            result = new OutputPort<float>();
        }

        /// <summary>
        /// fillAmount is the filled fraction, from 0 to 1. A null Image outputs 0, which looks the
        /// same as an empty fill.
        /// </summary>
        protected override void OnExecuted() {
            var value = image.GetValue();
            result.Value = value != null ? value.fillAmount : 0;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Image",
        label: "Get Image.fillCenter"
    )]
    public sealed partial class ImageGetFillCenter: ScriptAction {
        public ImageGetFillCenter() {
            image = new InputPort<Image>();
            result = new OutputPort<bool>();
        }

        protected override void OnExecuted() {
            var value = image.GetValue();
            // A missing Image gives false, the same as a real Image whose center is not filled.
            result.Value = value != null ? value.fillCenter : false;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Image",
        label: "Get Image.fillClockwise"
    )]
    public sealed partial class ImageGetFillClockwise: ScriptAction {
        public ImageGetFillClockwise() {
            image = new InputPort<Image>();
            result = new OutputPort<bool>();
        }

        protected override void OnExecuted() {
            var value = image.GetValue();
            // false for a null Image reads the same as counter-clockwise, so check the Image
            // separately when the direction matters.
            result.Value = value != null ? value.fillClockwise : false;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Image",
        label: "Get Image.fillMethod"
    )]
    public sealed partial class ImageGetFillMethod: ScriptAction {
        public ImageGetFillMethod() {
            image = new InputPort<Image>();
            result = new OutputPort<Image.FillMethod>();
        }

        protected override void OnExecuted() {
            var value = image.GetValue();
            // default(Image.FillMethod) is the enum's zero-valued member, returned when no Image
            // is present.
            result.Value = value != null ? value.fillMethod : default(Image.FillMethod);
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Image",
        label: "Get Image.fillOrigin"
    )]
    public sealed partial class ImageGetFillOrigin: ScriptAction {
        public ImageGetFillOrigin() {
            image = new InputPort<Image>();
            result = new OutputPort<int>();
        }

        protected override void OnExecuted() {
            var value = image.GetValue();
            // fillOrigin is an int whose meaning depends on fillMethod; the fallback 0 is also a
            // valid origin for each method.
            result.Value = value != null ? value.fillOrigin : 0;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Image",
        label: "Get Image.flexibleHeight"
    )]
    public sealed partial class ImageGetFlexibleHeight: ScriptAction {
        public ImageGetFlexibleHeight() {
            image = new InputPort<Image>();
            result = new OutputPort<float>();
        }

        protected override void OnExecuted() {
            var value = image.GetValue();
            // Outputs the Image's flexible height from its layout data, or 0 when the Image is
            // missing.
            result.Value = value != null ? value.flexibleHeight : 0;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Image",
        label: "Get Image.flexibleWidth"
    )]
    public sealed partial class ImageGetFlexibleWidth: ScriptAction {
        public ImageGetFlexibleWidth() {
            image = new InputPort<Image>();
            result = new OutputPort<float>();
        }

        protected override void OnExecuted() {
            var value = image.GetValue();
            // Same as the flexible height node, but for width.
            result.Value = value != null ? value.flexibleWidth : 0;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Image",
        label: "Get Image.hasBorder"
    )]
    public sealed partial class ImageGetHasBorder: ScriptAction {
        public ImageGetHasBorder() {
            image = new InputPort<Image>();
            result = new OutputPort<bool>();
        }

        protected override void OnExecuted() {
            var value = image.GetValue();
            // Reports whether the Image's sprite has a non-zero border; a missing Image also gives
            // false.
            result.Value = value != null ? value.hasBorder : false;
            // Finishes the node on every run, whether or not an Image was supplied.
            SetAsDone();
        }
    }
}
