/*
 * Wraps UnityEngine.UI Graphic for the script graph as getter nodes, caller nodes that invoke one
 * Graphic method, and setter nodes for color and material. Each node builds its ports in its
 * constructor; OnExecuted reads the Graphic port, performs one access or call, and ends with
 * SetAsDone. Callers read all argument ports before checking the target, while setters read their
 * value only after the check. A null or destroyed Graphic yields a default output, or skips the
 * call, and the node still completes. The one static getter has no Graphic port at all.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CytaZa {
    // --- getter / setter ---

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Graphic",
        label: "Get Graphic.canvas"
    )]
    public sealed partial class GraphicGetCanvas: ScriptAction {
        /// <summary>
        /// Creates the target input and the Canvas output; the getter nodes below all follow this
        /// layout.
        /// </summary>
        public GraphicGetCanvas() {
            graphic = new InputPort<Graphic>();
            result = new OutputPort<Canvas>();
        }

        /// <summary>
        /// The output is null either when no Graphic is wired in or when the Graphic has no parent
        /// Canvas, so a null result does not show which of the two happened.
        /// </summary>
        protected override void OnExecuted() {
            var value = graphic.GetValue();
            result.Value = value != null ? value.canvas : null;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Graphic",
        label: "Get Graphic.canvasRenderer"
    )]
    public sealed partial class GraphicGetCanvasRenderer: ScriptAction {
        public GraphicGetCanvasRenderer() {
            graphic = new InputPort<Graphic>();
            result = new OutputPort<CanvasRenderer>();
        }

        protected override void OnExecuted() {
            var value = graphic.GetValue();
            // A null target gives a null renderer rather than an error, so downstream nodes must
            // check for null themselves.
            result.Value = value != null ? value.canvasRenderer : null;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Graphic",
        label: "Get Graphic.color"
    )]
    public sealed partial class GraphicGetColor: ScriptAction {
        public GraphicGetColor() {
            graphic = new InputPort<Graphic>();
            result = new OutputPort<Color>();
        }

        protected override void OnExecuted() {
            var value = graphic.GetValue();
            // The fallback is Color.clear (all four channels 0), which differs from a Graphic's
            // usual white default and would render fully transparent if fed to a setter.
            result.Value = value != null ? value.color : Color.clear;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Graphic",
        label: "Get Graphic.defaultGraphicMaterial"
    )]
    public sealed partial class GraphicGetDefaultGraphicMaterial: ScriptAction {
        /// <summary>
        /// Only an output port is created, because defaultGraphicMaterial is static and needs no
        /// instance.
        /// </summary>
        public GraphicGetDefaultGraphicMaterial() {
            result = new OutputPort<Material>();
        }

        protected override void OnExecuted() {
            // There is no null branch here; the value comes straight from the static property.
            result.Value = Graphic.defaultGraphicMaterial;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Graphic",
        label: "Get Graphic.defaultMaterial"
    )]
    public sealed partial class GraphicGetDefaultMaterial: ScriptAction {
        public GraphicGetDefaultMaterial() {
            graphic = new InputPort<Graphic>();
            result = new OutputPort<Material>();
        }

        protected override void OnExecuted() {
            var value = graphic.GetValue();
            // Returns the instance's default material, which a subclass can override; a null
            // Graphic yields null.
            result.Value = value != null ? value.defaultMaterial : null;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Graphic",
        label: "Get Graphic.depth"
    )]
    public sealed partial class GraphicGetDepth: ScriptAction {
        public GraphicGetDepth() {
            graphic = new InputPort<Graphic>();
            result = new OutputPort<int>();
        }

        protected override void OnExecuted() {
            var value = graphic.GetValue();
            // A null Graphic gives depth 0, which is also a real depth, so this output alone
            // cannot show that the target was missing.
            result.Value = value != null ? value.depth : 0;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Graphic",
        label: "Get Graphic.mainTexture"
    )]
    public sealed partial class GraphicGetMainTexture: ScriptAction {
        public GraphicGetMainTexture() {
            graphic = new InputPort<Graphic>();
            result = new OutputPort<Texture>();
        }

        protected override void OnExecuted() {
            var value = graphic.GetValue();
            // The texture depends on the concrete Graphic subclass; null covers both a missing
            // Graphic and one with no texture.
            result.Value = value != null ? value.mainTexture : null;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Graphic",
        label: "Get Graphic.material"
    )]
    public sealed partial class GraphicGetMaterial: ScriptAction {
        public GraphicGetMaterial() {
            graphic = new InputPort<Graphic>();
            result = new OutputPort<Material>();
        }

        protected override void OnExecuted() {
            var value = graphic.GetValue();
            // Returns the assigned material, or the default material when none is assigned; null
            // appears only when the Graphic itself is missing.
            result.Value = value != null ? value.material : null;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Graphic",
        label: "Get Graphic.materialForRendering"
    )]
    public sealed partial class GraphicGetMaterialForRendering: ScriptAction {
        public GraphicGetMaterialForRendering() {
            graphic = new InputPort<Graphic>();
            result = new OutputPort<Material>();
        }

        protected override void OnExecuted() {
            var value = graphic.GetValue();
            // Unlike material, this is the material after material modifiers such as masks have
            // been applied.
            result.Value = value != null ? value.materialForRendering : null;
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Getter,
        category: "UI/Graphic",
        label: "Get Graphic.rectTransform"
    )]
    public sealed partial class GraphicGetRectTransform: ScriptAction {
        public GraphicGetRectTransform() {
            graphic = new InputPort<Graphic>();
            result = new OutputPort<RectTransform>();
        }

        protected override void OnExecuted() {
            var value = graphic.GetValue();
            // rectTransform belongs to the Graphic's own GameObject; null appears only for a
            // missing Graphic.
            result.Value = value != null ? value.rectTransform : null;
            SetAsDone();
        }
    }

    // --- callable ---

    [ScriptNode(
        nodeType: NodeType.Caller,
        category: "UI/Graphic",
        label: "Graphic.CrossFadeAlpha"
    )]
    public sealed partial class GraphicCallCrossFadeAlpha: ScriptAction {
        public GraphicCallCrossFadeAlpha() {
            graphic = new InputPort<Graphic>();
            alpha = new InputPort<float>();
            duration = new InputPort<float>();
            ignoreTimeScale = new InputPort<bool>();
        }

        /// <summary>
        /// All three arguments are read before the null check, so their ports are read even when
        /// the call is skipped.
        /// </summary>
        protected override void OnExecuted() {
            var value = graphic.GetValue();
            var a0 = alpha.GetValue();
            var a1 = duration.GetValue();
            var a2 = ignoreTimeScale.GetValue();
            if (value != null) {
                // The fade runs over time on the Graphic's CanvasRenderer, while SetAsDone runs at
                // once, so the node finishes before the fade ends. Graphic.color does not change.
                value.CrossFadeAlpha(a0, a1, a2);
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Caller,
        category: "UI/Graphic",
        label: "Graphic.CrossFadeColor"
    )]
    public sealed partial class GraphicCallCrossFadeColor: ScriptAction {
        public GraphicCallCrossFadeColor() {
            graphic = new InputPort<Graphic>();
            targetColor = new InputPort<Color>();
            duration = new InputPort<float>();
            ignoreTimeScale = new InputPort<bool>();
            useAlpha = new InputPort<bool>();
        }

        /// <summary>
        /// Reads all four arguments up front, following the same order as CrossFadeAlpha.
        /// </summary>
        protected override void OnExecuted() {
            var value = graphic.GetValue();
            var a0 = targetColor.GetValue();
            var a1 = duration.GetValue();
            var a2 = ignoreTimeScale.GetValue();
            var a3 = useAlpha.GetValue();
            if (value != null) {
                // useAlpha decides whether the alpha channel of targetColor is faded as well. As
                // with the alpha fade, the node completes immediately.
                value.CrossFadeColor(a0, a1, a2, a3);
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Caller,
        category: "UI/Graphic",
        label: "Graphic.GetPixelAdjustedRect"
    )]
    public sealed partial class GraphicCallGetPixelAdjustedRect: ScriptAction {
        public GraphicCallGetPixelAdjustedRect() {
            graphic = new InputPort<Graphic>();
            result = new OutputPort<Rect>();
        }

        /// <summary>
        /// The result is written on both branches, so the output never keeps a value from a
        /// previous run.
        /// </summary>
        protected override void OnExecuted() {
            var value = graphic.GetValue();
            if (value != null) {
                result.Value = value.GetPixelAdjustedRect();
            } else {
                // new Rect() is zero position and zero size, the marker for a missing Graphic.
                result.Value = new Rect();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Caller,
        category: "UI/Graphic",
        label: "Graphic.PixelAdjustPoint"
    )]
    public sealed partial class GraphicCallPixelAdjustPoint: ScriptAction {
        public GraphicCallPixelAdjustPoint() {
            graphic = new InputPort<Graphic>();
            point = new InputPort<Vector2>();
            result = new OutputPort<Vector2>();
        }

        /// <summary>
        /// The point is read before the check, so it is consumed but discarded when there is no
        /// Graphic.
        /// </summary>
        protected override void OnExecuted() {
            var value = graphic.GetValue();
            var a0 = point.GetValue();
            if (value != null) {
                result.Value = value.PixelAdjustPoint(a0);
            } else {
                // new Vector2() equals (0, 0), which is also a valid adjusted point, so a missing
                // target cannot be told apart from a real (0, 0).
                result.Value = new Vector2();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Caller,
        category: "UI/Graphic",
        label: "Graphic.Raycast"
    )]
    public sealed partial class GraphicCallRaycast: ScriptAction {
        public GraphicCallRaycast() {
            graphic = new InputPort<Graphic>();
            sp = new InputPort<Vector2>();
            eventCamera = new InputPort<Camera>();
            result = new OutputPort<bool>();
        }
        
        /// <summary>
        /// Tests a screen point against this Graphic with the given camera; both inputs are read
        /// before the target check.
        /// </summary>
        protected override void OnExecuted() {
            var value = graphic.GetValue();
            var a0 = sp.GetValue();
            var a1 = eventCamera.GetValue();
            if (value != null) {
                result.Value = value.Raycast(a0, a1);
            } else {
                // false covers both a missing Graphic and a point that did not hit it.
                result.Value = false;
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Caller,
        category: "UI/Graphic",
        label: "Graphic.Rebuild"
    )]
    public sealed partial class GraphicCallRebuild: ScriptAction {
        public GraphicCallRebuild() {
            graphic = new InputPort<Graphic>();
            update = new InputPort<CanvasUpdate>();
        }

        /// <summary>
        /// The CanvasUpdate stage is passed straight to Rebuild, so the caller chooses which
        /// rebuild stage runs now.
        /// </summary>
        protected override void OnExecuted() {
            var value = graphic.GetValue();
            var a0 = update.GetValue();
            if (value != null) {
                value.Rebuild(a0);
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Caller,
        category: "UI/Graphic",
        label: "Graphic.SetAllDirty"
    )]
    public sealed partial class GraphicCallSetAllDirty: ScriptAction {
        public GraphicCallSetAllDirty() {
            graphic = new InputPort<Graphic>();
        }

        /// <summary>
        /// Marks layout, vertices and material dirty at once. The actual rebuild happens in the
        /// canvas update, not in this call.
        /// </summary>
        protected override void OnExecuted() {
            var value = graphic.GetValue();
            if (value != null) {
                value.SetAllDirty();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Caller,
        category: "UI/Graphic",
        label: "Graphic.SetLayoutDirty"
    )]
    public sealed partial class GraphicCallSetLayoutDirty: ScriptAction {
        public GraphicCallSetLayoutDirty() {
            graphic = new InputPort<Graphic>();
        }

        protected override void OnExecuted() {
            var value = graphic.GetValue();
            if (value != null) {
                // Queues only a layout rebuild and leaves vertices and material as they are.
                value.SetLayoutDirty();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Caller,
        category: "UI/Graphic",
        label: "Graphic.SetMaterialDirty"
    )]
    public sealed partial class GraphicCallSetMaterialDirty: ScriptAction {
        public GraphicCallSetMaterialDirty() {
            graphic = new InputPort<Graphic>();
        }

        protected override void OnExecuted() {
            var value = graphic.GetValue();
            if (value != null) {
                // Queues a material update, for example after the material's properties were
                // changed in place.
                value.SetMaterialDirty();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Caller,
        category: "UI/Graphic",
        label: "Graphic.SetNativeSize"
    )]
    public sealed partial class GraphicCallSetNativeSize: ScriptAction {
        public GraphicCallSetNativeSize() {
            graphic = new InputPort<Graphic>();
        }

        protected override void OnExecuted() {
            var value = graphic.GetValue();
            if (value != null) {
                // Dispatches to the concrete Graphic's SetNativeSize, so the resulting size
                // depends on the subclass.
                value.SetNativeSize();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Caller,
        category: "UI/Graphic",
        label: "Graphic.SetVerticesDirty"
    )]
    public sealed partial class GraphicCallSetVerticesDirty: ScriptAction {
        public GraphicCallSetVerticesDirty() {
            graphic = new InputPort<Graphic>();
        }

        protected override void OnExecuted() {
            var value = graphic.GetValue();
            if (value != null) {
                // Queues a mesh rebuild; do this after changing data that affects the vertices.
                value.SetVerticesDirty();
            }

            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Setter,
        category: "UI/Graphic",
        label: "Set Graphic.color"
    )]
    public sealed partial class GraphicSetColor: ScriptAction {
        public GraphicSetColor() {
            graphic = new InputPort<Graphic>();
            color = new InputPort<Color>();
        }

        /// <summary>
        /// Sets the color itself. A fade started by the CrossFade nodes acts on the CanvasRenderer
        /// and can still be running on top of this.
        /// </summary>
        protected override void OnExecuted() {
            var value = graphic.GetValue();
            if (value != null) {
                value.color = color.GetValue();
            }
            
            SetAsDone();
        }
    }

    [ScriptNode(
        nodeType: NodeType.Setter,
        category: "UI/Graphic",
        label: "Set Graphic.material"
    )]
    public sealed partial class GraphicSetMaterial: ScriptAction {
        public GraphicSetMaterial() {
            graphic = new InputPort<Graphic>();
            material = new InputPort<Material>();
        }

        protected override void OnExecuted() {
            var value = graphic.GetValue();
            if (value != null) {
                // A null material input is passed through, so the Graphic falls back to its
                // default material.
                value.material = material.GetValue();
            }

            // Completes the node even when the Graphic was missing and nothing was set.
            SetAsDone();
        }
    }
}
