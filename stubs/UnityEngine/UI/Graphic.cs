// Stand-in for the engine's UI Graphic, CanvasRenderer and raycast filters: the values a graphic holds
// and its material rebuild (nothing is drawn; colour fades apply at once).
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}

namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public partial class CanvasRenderer : Component
    {
        Color colorValue = Color.white;
        public int absoluteDepth { get; set; } = -1;
        public bool cull { get; set; }
        public Material material { get; private set; }
        public Texture texture { get; private set; }
        public void SetColor(Color color) { colorValue = color; }
        public Color GetColor() { return colorValue; }
        public void SetAlpha(float alpha) { colorValue.a = alpha; }
        public void SetMaterial(Material material, Texture texture) { this.material = material; this.texture = texture; }
    }

    public partial class Canvas
    {
        static Material defaultCanvasMaterial;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public static Material GetDefaultCanvasMaterial()
        {
            return defaultCanvasMaterial ?? (defaultCanvasMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" });
        }
    }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    [RequireComponent(typeof(CanvasRenderer))]
    public partial class Graphic
    {
        static Texture2D whiteTexture;
        Material materialValue;
        bool materialDirty = true;

        public static Material defaultGraphicMaterial { get { return Canvas.GetDefaultCanvasMaterial(); } }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material
        {
            get { return materialValue != null ? materialValue : defaultMaterial; }
            set { if (materialValue == value) return; materialValue = value; SetMaterialDirty(); }
        }
        public virtual Material materialForRendering { get { return material; } }
        public virtual Texture mainTexture { get { return whiteTexture ?? (whiteTexture = new Texture2D(4, 4) { name = "UnityWhite" }); } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }
        public int depth { get { return canvasRenderer != null ? canvasRenderer.absoluteDepth : -1; } }

        /// <summary>Vertices and layout are not built here; the material is handed to the renderer on rebuild.</summary>
        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { materialDirty = true; }
        public virtual void Rebuild(CanvasUpdate update)
        {
            CanvasRenderer r = canvasRenderer;
            if (r == null || r.cull || update != CanvasUpdate.PreRender || !materialDirty) return;
            r.SetMaterial(materialForRendering, mainTexture);
            materialDirty = false;
        }
        public virtual void SetNativeSize() { }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (canvasRenderer != null) canvasRenderer.SetAlpha(alpha);
        }
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CanvasRenderer r = canvasRenderer;
            if (r == null) return;
            r.SetColor(useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, r.GetColor().a));
        }

        /// <summary>
        /// Unity snaps the rect to pixels on a pixel-perfect canvas; here the rect is returned as
        /// is, and points likewise.
        /// </summary>
        public Rect GetPixelAdjustedRect() { return rectTransform.rect; }
        public Vector2 PixelAdjustPoint(Vector2 point) { return point; }

        /// <summary>Passes unless the graphic is inactive or a raycast filter on it or a parent rejects the point.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            // Unity also stops climbing at a canvas that overrides sorting; this loop goes up to
            // the root.
            for (Transform t = transform; t != null; t = t.parent)
                foreach (Component c in t.GetComponents<Component>())
                    if (c is ICanvasRaycastFilter filter && (!(c is Behaviour b) || b.enabled) && !filter.IsRaycastLocationValid(sp, eventCamera))
                        return false;
            return true;
        }
    }
}
