/*
 * A rectangular comment whose position is the box center and whose size is stored as an extra size
 * property in the header.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CytaZa {
    public sealed class ScriptCommentBox : ScriptComment {
        public static readonly Vector2 DefaultSize = new Vector2(200f, 100f);

        private Vector2 size = Vector2.zero;

        public Vector2 Size { get { return size; } set { this.size = value; RecalculateBounds(); SetModified(); } }

        public ScriptCommentBox(ScriptStage stage, string text, Vector2 position, Vector2 size)
            : base(CommentType.Box, stage, text, position) {
            this.size = size;
            // The base constructor does not compute bounds, and CalculateBounds depends on size,
            // so this call has to come after size is assigned.
            RecalculateBounds();
        }

        protected override Rect CalculateBounds(Vector2 position) {
            Vector2 halfSize = size * 0.5f;
            // Centers the rectangle on position: position (100,50) with the default 200x100 size
            // gives a rect spanning (0,0) to (200,100).
            Vector2 topLeft = position - halfSize;
            return new Rect(topLeft.x, topLeft.y, size.x, size.y);
        }

        protected override void SerializeProperties(TextWriter writer) {
            writer.Write(" size=");
            string sizeStr = ScriptUtility.SerializeValue(size);
            writer.Write(sizeStr);
        }

        internal static ScriptCommentBox Parse(ScriptStage stage, string commentText, Vector2 position, Dictionary<string, string> properties) {
            string value;
            // A box header without a parsable size property yields null, so the comment is
            // dropped.
            if (properties.TryGetValue("size", out value)) {
                object sizeObj = ScriptUtility.ParseValue(null, stage.Library, "size", value, typeof(Vector2), false, false, null);
                if (sizeObj != null && sizeObj is Vector2) {
                    Vector2 size = (Vector2)sizeObj;
                    return new ScriptCommentBox(stage, commentText, position, size);
                }
            }
            return null;
        }
    }
}
