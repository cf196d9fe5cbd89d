// Stand-in for the engine's text layout types and the UI Text's layout members: plain holders (no glyphs
// are rasterised, so a text has no preferred size, as with no font).
namespace UnityEngine
{
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public partial struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public sealed partial class TextGenerator { }
}

namespace UnityEngine.UI
{
    public partial class Text
    {
        TextGenerator generator, layoutGenerator;
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public TextGenerator cachedTextGenerator { get { return generator ?? (generator = new TextGenerator()); } }
        public TextGenerator cachedTextGeneratorForLayout { get { return layoutGenerator ?? (layoutGenerator = new TextGenerator()); } }
        /// <summary>
        /// This is always the canvas scale here. Unity uses the font size ratio for non-dynamic
        /// fonts.
        /// </summary>
        public float pixelsPerUnit { get { Canvas c = canvas; return c == null ? 1f : c.scaleFactor; } }
        public virtual float minWidth { get { return 0f; } }
        /// <summary>
        /// Fixed at zero here, like preferredHeight. Unity measures the text with the layout
        /// generator.
        /// </summary>
        public virtual float preferredWidth { get { return 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return 0f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public void FontTextureChanged() { if (IsActive()) SetAllDirty(); }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings
            {
                generationExtents = extents, font = font, fontSize = fontSize, fontStyle = fontStyle, color = color,
                lineSpacing = lineSpacing, richText = supportRichText, textAnchor = alignment, pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f),
                scaleFactor = pixelsPerUnit, resizeTextForBestFit = resizeTextForBestFit, resizeTextMinSize = resizeTextMinSize,
                resizeTextMaxSize = resizeTextMaxSize, horizontalOverflow = horizontalOverflow, verticalOverflow = verticalOverflow,
            };
        }

        public static Vector2 GetTextAnchorPivot(TextAnchor anchor)
        {
            int i = (int)anchor;
            return new Vector2((i % 3) * 0.5f, 1f - (i / 3) * 0.5f);
        }
    }
}
