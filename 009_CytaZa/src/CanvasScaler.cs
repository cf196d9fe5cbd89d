/*
 * Exposes a UnityEngine.UI CanvasScaler to the script graph as one node per property: ten getters
 * copy a property into an output port, and ten setters copy an input port into the property. Each
 * node creates its ports in its constructor, then in OnExecuted reads the CanvasScaler port, does
 * one property access and calls SetAsDone. The nodes share no state, so their order matters only
 * where one setter changes what a later getter reads. A null or destroyed scaler makes a getter
 * emit a default value and makes a setter do nothing, and the node is still marked done.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa {
    // --- gettter / setter ---

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/CanvasScaler",
        label: "Get CanvasScaler.defaultSpriteDPI"
    )]
    public sealed partial class CanvasScalerGetDefaultSpriteDPI: ScriptAction {
        /// <summary>
        /// The ports are created here so that they exist before the node runs; the graph fills the
        /// input and reads the output after OnExecuted.
        /// </summary>
        public CanvasScalerGetDefaultSpriteDPI() {
            canvasScaler = new InputPort<CanvasScaler>();
            result = new OutputPort<float>();
        }

        /// <summary>
        /// Reads the target once, takes the property from that one reference, and finishes the node
        /// in the same call.
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            // Unity's overloaded != treats a destroyed component as null, so both a missing and a
            // destroyed scaler produce 0 here, which the graph cannot tell apart from a real 0.
            result.Value = value != null ? value.defaultSpriteDPI : 0;
            // Reached on both branches, so the graph moves past this node whether or not a scaler
            // was wired in.
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/CanvasScaler",
        label: "Get CanvasScaler.dynamicPixelsPerUnit"
    )]
    public sealed partial class CanvasScalerGetDynamicPixelsPerUnit: ScriptAction {
        public CanvasScalerGetDynamicPixelsPerUnit() {
            canvasScaler = new InputPort<CanvasScaler>();
            result = new OutputPort<float>();
        }

        /// <summary>
        /// Follows the same pattern as the other float getters: a null scaler yields 0.
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            result.Value = value != null ? value.dynamicPixelsPerUnit : 0;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/CanvasScaler",
        label: "Get CanvasScaler.fallbackScreenDPI"
    )]
    public sealed partial class CanvasScalerGetFallbackScreenDPI: ScriptAction {
        public CanvasScalerGetFallbackScreenDPI() {
            canvasScaler = new InputPort<CanvasScaler>();
            result = new OutputPort<float>();
        }

        /// <summary>
        /// The scaler uses this DPI in physical-size scaling when the screen reports no DPI; with
        /// no scaler the output is 0.
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            result.Value = value != null ? value.fallbackScreenDPI : 0;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/CanvasScaler",
        label: "Get CanvasScaler.matchWidthOrHeight"
    )]
    public sealed partial class CanvasScalerGetMatchWidthOrHeight: ScriptAction {
        public CanvasScalerGetMatchWidthOrHeight() {
            canvasScaler = new InputPort<CanvasScaler>();
            result = new OutputPort<float>();
        }

        /// <summary>
        /// With ScaleWithScreenSize and the MatchWidthOrHeight screen match mode, 0 matches width,
        /// 1 matches height and 0.5 blends the two. A null scaler outputs 0, which reads the same
        /// as "match width".
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            result.Value = value != null ? value.matchWidthOrHeight : 0;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/CanvasScaler",
        label: "Get CanvasScaler.physicalUnit"
    )]
    public sealed partial class CanvasScalerGetPhysicalUnit: ScriptAction {
        public CanvasScalerGetPhysicalUnit() {
            canvasScaler = new InputPort<CanvasScaler>();
            result = new OutputPort<CanvasScaler.Unit>();
        }

        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            // default(CanvasScaler.Unit) is the enum's zero-valued member, so a null scaler
            // outputs a real unit value rather than an "unknown" marker.
            result.Value = value != null ? value.physicalUnit : default(CanvasScaler.Unit);
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/CanvasScaler",
        label: "Get CanvasScaler.referencePixelsPerUnit"
    )]
    public sealed partial class CanvasScalerGetReferencePixelsPerUnit: ScriptAction {
        public CanvasScalerGetReferencePixelsPerUnit() {
            canvasScaler = new InputPort<CanvasScaler>();
            result = new OutputPort<float>();
        }

        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            // The null fallback is 0, which is not a usable pixels-per-unit value; downstream math
            // that divides by this output must handle a missing scaler.
            result.Value = value != null ? value.referencePixelsPerUnit : 0;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/CanvasScaler",
        label: "Get CanvasScaler.referenceResolution"
    )]
    public sealed partial class CanvasScalerGetReferenceResolution: ScriptAction {
        public CanvasScalerGetReferenceResolution() {
            canvasScaler = new InputPort<CanvasScaler>();
            result = new OutputPort<Vector2>();
        }

        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            // Vector2.zero stands for a missing scaler; a real reference resolution of (0, 0)
            // would look the same.
            result.Value = value != null ? value.referenceResolution : Vector2.zero;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/CanvasScaler",
        label: "Get CanvasScaler.scaleFactor"
    )]
    public sealed partial class CanvasScalerGetScaleFactor: ScriptAction {
        public CanvasScalerGetScaleFactor() {
            canvasScaler = new InputPort<CanvasScaler>();
            result = new OutputPort<float>();
        }

        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            // Outputs the stored factor. In scale modes other than a constant pixel size, the
            // scaler recomputes this value itself, so the reading reflects its last update.
            result.Value = value != null ? value.scaleFactor : 0;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/CanvasScaler",
        label: "Get CanvasScaler.screenMatchMode"
    )]
    public sealed partial class CanvasScalerGetScreenMatchMode: ScriptAction {
        public CanvasScalerGetScreenMatchMode() {
            canvasScaler = new InputPort<CanvasScaler>();
            result = new OutputPort<CanvasScaler.ScreenMatchMode>();
        }

        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            // A null scaler outputs the enum's zero-valued member, following the same rule as the
            // other enum getters in this file.
            result.Value = value != null ? value.screenMatchMode : default(CanvasScaler.ScreenMatchMode);
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/CanvasScaler",
        label: "Get CanvasScaler.uiScaleMode"
    )]
    public sealed partial class CanvasScalerGetUiScaleMode: ScriptAction {
        public CanvasScalerGetUiScaleMode() {
            canvasScaler = new InputPort<CanvasScaler>();
            result = new OutputPort<CanvasScaler.ScaleMode>();
        }

        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            // The zero-valued ScaleMode member is returned for a null scaler, so this output alone
            // cannot show whether a scaler was present.
            result.Value = value != null ? value.uiScaleMode : default(CanvasScaler.ScaleMode);
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Setter,
        category: "UI/CanvasScaler",
        label: "Set CanvasScaler.defaultSpriteDPI"
    )]
    public sealed partial class CanvasScalerSetDefaultSpriteDPI: ScriptAction {
        public CanvasScalerSetDefaultSpriteDPI() {
            canvasScaler = new InputPort<CanvasScaler>();
            defaultSpriteDPI = new InputPort<float>();
        }

        /// <summary>
        /// The value port is read only inside the null check, so with no scaler the input is never
        /// read and nothing is written.
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            if (value != null) {
                value.defaultSpriteDPI = defaultSpriteDPI.GetValue();
            }

            // Runs even when the write was skipped; a setter node gives the graph no sign that its
            // target was missing.
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Setter,
        category: "UI/CanvasScaler",
        label: "Set CanvasScaler.dynamicPixelsPerUnit"
    )]
    public sealed partial class CanvasScalerSetDynamicPixelsPerUnit: ScriptAction {
        public CanvasScalerSetDynamicPixelsPerUnit() {
            canvasScaler = new InputPort<CanvasScaler>();
            dynamicPixelsPerUnit = new InputPort<float>();
        }

        /// <summary>
        /// Same guarded write as the other setters: the value is read and assigned only when a
        /// scaler exists.
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            if (value != null) {
                value.dynamicPixelsPerUnit = dynamicPixelsPerUnit.GetValue();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Setter,
        category: "UI/CanvasScaler",
        label: "Set CanvasScaler.fallbackScreenDPI"
    )]
    public sealed partial class CanvasScalerSetFallbackScreenDPI: ScriptAction {
        public CanvasScalerSetFallbackScreenDPI() {
            canvasScaler = new InputPort<CanvasScaler>();
            fallbackScreenDPI = new InputPort<float>();
        }

        /// <summary>
        /// Writes the fallback DPI; it affects the layout only when the scaler is in physical-size
        /// mode and the screen DPI is unavailable.
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            if (value != null) {
                value.fallbackScreenDPI = fallbackScreenDPI.GetValue();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Setter,
        category: "UI/CanvasScaler",
        label: "Set CanvasScaler.matchWidthOrHeight"
    )]
    public sealed partial class CanvasScalerSetMatchWidthOrHeight: ScriptAction {
        public CanvasScalerSetMatchWidthOrHeight() {
            canvasScaler = new InputPort<CanvasScaler>();
            matchWidthOrHeight = new InputPort<float>();
        }

        /// <summary>
        /// Passes the float on to the scaler unchanged; this node applies no range check of its
        /// own.
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            if (value != null) {
                value.matchWidthOrHeight = matchWidthOrHeight.GetValue();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Setter,
        category: "UI/CanvasScaler",
        label: "Set CanvasScaler.physicalUnit"
    )]
    public sealed partial class CanvasScalerSetPhysicalUnit: ScriptAction {
        public CanvasScalerSetPhysicalUnit() {
            canvasScaler = new InputPort<CanvasScaler>();
            physicalUnit = new InputPort<CanvasScaler.Unit>();
        }

        /// <summary>
        /// Writes the physical unit enum. Like the other setters, it skips the read and the write
        /// for a null scaler.
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            if (value != null) {
                value.physicalUnit = physicalUnit.GetValue();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Setter,
        category: "UI/CanvasScaler",
        label: "Set CanvasScaler.referencePixelsPerUnit"
    )]
    public sealed partial class CanvasScalerSetReferencePixelsPerUnit: ScriptAction {
        public CanvasScalerSetReferencePixelsPerUnit() {
            canvasScaler = new InputPort<CanvasScaler>();
            referencePixelsPerUnit = new InputPort<float>();
        }

        /// <summary>
        /// Sets reference pixels per unit through a single guarded assignment.
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            if (value != null) {
                value.referencePixelsPerUnit = referencePixelsPerUnit.GetValue();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Setter,
        category: "UI/CanvasScaler",
        label: "Set CanvasScaler.referenceResolution"
    )]
    public sealed partial class CanvasScalerSetReferenceResolution: ScriptAction {
        public CanvasScalerSetReferenceResolution() {
            canvasScaler = new InputPort<CanvasScaler>();
            referenceResolution = new InputPort<Vector2>();
        }

        /// <summary>
        /// Copies the Vector2 into the scaler. Because Vector2 is a struct, later changes to the
        /// source value do not follow it.
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            if (value != null) {
                value.referenceResolution = referenceResolution.GetValue();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Setter,
        category: "UI/CanvasScaler",
        label: "Set CanvasScaler.scaleFactor"
    )]
    public sealed partial class CanvasScalerSetScaleFactor: ScriptAction {
        public CanvasScalerSetScaleFactor() {
            canvasScaler = new InputPort<CanvasScaler>();
            scaleFactor = new InputPort<float>();
        }

        /// <summary>
        /// Assigns the factor directly. Under a screen-size or physical-size mode, the scaler's own
        /// update can replace it.
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            if (value != null) {
                value.scaleFactor = scaleFactor.GetValue();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Setter,
        category: "UI/CanvasScaler",
        label: "Set CanvasScaler.screenMatchMode"
    )]
    public sealed partial class CanvasScalerSetScreenMatchMode: ScriptAction {
        public CanvasScalerSetScreenMatchMode() {
            canvasScaler = new InputPort<CanvasScaler>();
            screenMatchMode = new InputPort<CanvasScaler.ScreenMatchMode>();
        }

        /// <summary>
        /// Changes how width and height are matched. The scaler applies the change on its next
        /// update, not inside this call.
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            if (value != null) {
                value.screenMatchMode = screenMatchMode.GetValue();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Setter,
        category: "UI/CanvasScaler",
        label: "Set CanvasScaler.uiScaleMode"
    )]
    public sealed partial class CanvasScalerSetUiScaleMode: ScriptAction {
        public CanvasScalerSetUiScaleMode() {
            canvasScaler = new InputPort<CanvasScaler>();
            uiScaleMode = new InputPort<CanvasScaler.ScaleMode>();
        }

        /// <summary>
        /// Switching the scale mode changes which of the other properties set through these nodes
        /// the scaler uses.
        /// </summary>
        protected override void OnExecuted() {
            var value = canvasScaler.GetValue();
            if (value != null) {
                value.uiScaleMode = uiScaleMode.GetValue();
            }

            // Completes the node on both the written and the skipped path.
            SetAsDone();
        }
    }
}
