// Stand-in for the engine's UI Image: the sprite and fill values it holds and its layout sizes worked out
// from the sprite (nothing is drawn; sprite textures hold no pixels).
namespace UnityEngine
{
    public partial class Sprite
    {
        public float pixelsPerUnit { get; set; } = 100f;
        /// <summary>Left, bottom, right, top border in pixels.</summary>
        public Vector4 border { get; set; }
    }
}

namespace UnityEngine.UI
{
    public partial class Image : MaskableGraphic, ICanvasRaycastFilter
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        Sprite overrideSpriteValue;
        float fillAmountValue = 1f;

        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get { return overrideSpriteValue != null ? overrideSpriteValue : sprite; } set { overrideSpriteValue = value; } }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get { return fillAmountValue; } set { fillAmountValue = Mathf.Clamp01(value); } }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float eventAlphaThreshold { get; set; } = 1f;
        public bool hasBorder { get { Sprite s = overrideSprite; return s != null && s.border.sqrMagnitude > 0f; } }

        public float pixelsPerUnit
        {
            get
            {
                float spritePixelsPerUnit = overrideSprite != null ? overrideSprite.pixelsPerUnit : 100f;
                Canvas c = canvas;
                return spritePixelsPerUnit / (c != null ? c.referencePixelsPerUnit : 100f);
            }
        }
        public override Texture mainTexture
        {
            get { Sprite s = overrideSprite; return s != null && s.texture != null ? s.texture : base.mainTexture; }
        }

        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return PreferredSize().x; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return PreferredSize().y; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        /// <summary>Sliced and tiled images want their borders; the others the whole sprite.</summary>
        Vector2 PreferredSize()
        {
            Sprite s = overrideSprite;
            if (s == null) return Vector2.zero;
            Vector2 size = type == Type.Sliced || type == Type.Tiled ? new Vector2(s.border.x + s.border.z, s.border.y + s.border.w) : s.rect.size;
            return size / pixelsPerUnit;
        }

        public override void SetNativeSize()
        {
            Sprite s = overrideSprite;
            if (s == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = s.rect.size / pixelsPerUnit;
            SetAllDirty();
        }

        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            if (eventAlphaThreshold >= 1f || overrideSprite == null) return true;
            // The texture holds no pixels to read, which the engine treats as an unreadable texture.
            Debug.LogError("Using clickAlphaThreshold lower than 1 on Image whose sprite texture cannot be read.");
            // Unlike Unity, which samples the sprite texture's alpha at the hit point and accepts
            // the hit only if that alpha reaches the threshold, this stub never tests alpha: once
            // the threshold is below 1 and a sprite is set, it logs the error and counts every
            // point as a hit.
            return true;
        }
    }
}
