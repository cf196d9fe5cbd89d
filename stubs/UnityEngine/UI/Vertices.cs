// Stand-in for the engine's UI vertex data: UIVertex and the Graphic's vertex fill (its rect as one quad in
// its colour, as the engine's Graphic makes it; nothing is drawn from it).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
    }
}

namespace UnityEngine.UI
{
    public partial class Graphic
    {
        protected virtual void OnFillVBO(List<UIVertex> vbo)
        {
            Rect r = GetPixelAdjustedRect();
            foreach (Vector2 corner in new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) })
                vbo.Add(new UIVertex { position = new Vector3(r.x + corner.x * r.width, r.y + corner.y * r.height), color = color, uv0 = corner });
        }
    }
}
