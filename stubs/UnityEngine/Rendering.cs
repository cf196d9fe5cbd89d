// Stand-in for the engine's rendering types: plain holders of the values the code sets on them
// (nothing is drawn).
using System;

namespace UnityEngine
{
    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public partial class Shader : Object
    {
        /// <summary>
        /// Any name gives a shader here; Unity returns null for unknown ones.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }
    public partial class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; name = source.name; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }
    public partial class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
    }
    public partial class Renderer : Component
    {
        bool enabledValue = true;
        public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
        /// <summary>
        /// Unity asks whether any camera sees it; here enabled and active suffice.
        /// </summary>
        public bool isVisible { get { return enabledValue && gameObject.activeInHierarchy; } }
        Material[] slots = { new Material((Shader)null) };
        public Material material { get { return slots.Length > 0 ? slots[0] : null; } set { if (slots.Length == 0) slots = new Material[1]; slots[0] = value; } }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return (Material[])slots.Clone(); } set { slots = (Material[])value.Clone(); } }
        public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }
    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public partial class Font : Object { }
    public partial class TextMesh : Component
    {
        public string text { get; set; } = "";
    }
}
