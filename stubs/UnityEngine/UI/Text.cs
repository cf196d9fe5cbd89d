// Stand-in for the engine's UI graphics (UnityEngine.UI): plain holders of the values set on them.
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public partial class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }
    public partial class MaskableGraphic : Graphic { }
    public partial class Text : MaskableGraphic
    {
        /// <summary>
        /// This only stores the text. Unity's setter also marks vertices and layout dirty.
        /// </summary>
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public float lineSpacing { get; set; } = 1f;
    }
}
