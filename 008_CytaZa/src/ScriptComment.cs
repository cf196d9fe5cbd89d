/*
 * Base class for editor annotations on a script stage, holding text, position, colors and a bounds
 * rectangle that subclasses compute. Comments are read from and written to a tag block in the
 * script text: a header line carrying the type and key=value properties, then the text lines, then
 * a closing tag. Parsing builds objects only in the editor for writable stages; elsewhere the
 * block is skipped. Property setters flag the comment and its stage as modified, and Serialize can
 * clear that flag so the next edit is reported again. Box is the only type Parse turns into an
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace CytaZa {
    public abstract class ScriptComment {
        public const string DefaultText = "New comment";

        /// <summary>
        /// Written lowercase into the header's type attribute and read back case-insensitively.
        /// </summary>
        private readonly CommentType commentType;
        private readonly ScriptStage stage;

        private string text = string.Empty;
        private Vector2 position = Vector2.zero;
        private Color bgColor = Color.green;
        private Color textColor = Color.white;

        /// <summary>
        /// Stays empty until a setter or subclass calls RecalculateBounds; the base constructor
        /// does not compute it.
        /// </summary>
        private Rect bounds = new Rect();

        /// <summary>
        /// Lets SetModified notify the stage only once per round of edits.
        /// </summary>
        private bool isModified;
        private bool isLocked = true;

        public ScriptStage Stage { get { return stage; } }
        public string Text { get { return text; } set { text = value != null ? value : string.Empty; SetModified(); } }
        public Vector2 Position { get { return position; } set { this.position = value; RecalculateBounds(); SetModified(); } }
        public Color BackgroundColor { get { return bgColor; } set { bgColor = value; SetModified(); } }
        public Color TextColor { get { return textColor; } set { textColor = value; SetModified(); } }
        public Rect Bounds { get { return bounds; } }

        internal bool IsLocked { get { return isLocked; } set { isLocked = value; } }

        public ScriptComment(CommentType commentType, ScriptStage stage, string text, Vector2 position) {
            this.commentType = commentType;
            this.stage = stage;
            if (text != null) {
                this.text = text;
            }
            else {
                this.text = string.Empty;
            }
            this.position = position;
        }

        protected void RecalculateBounds() {
            bounds = CalculateBounds(this.position);
        }

        /// <summary>
        /// Only the first change after a load or a clearing Serialize reaches stage.SetModified;
        /// later changes find the flag already set.
        /// </summary>
        protected void SetModified() {
            if (!isModified) {
                isModified = true;
                stage.SetModified();
            }
        }

        protected abstract Rect CalculateBounds(Vector2 position);

        internal static ScriptComment Parse(ScriptStage stage, string text) {
            // Comments are parsed only in the editor for writable stages
            if (Application.isEditor && !stage.IsReadOnly) {
                // The split drops blank lines, so empty lines inside the comment text are not
                // kept.
                string[] lines = text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                return Parse(stage, lines);
            }
            else {
                return null;
            }
        }

        internal static ScriptComment Parse(ScriptStage stage, TextReader reader) {
            return Parse(stage, null, reader);
        }

        /// <summary>
        /// Lines are consumed up to and including the closing tag even when not parsing, so the
        /// reader ends up past the comment block either way; the closing tag itself is not added to
        /// the lines.
        /// </summary>
        internal static ScriptComment Parse(ScriptStage stage, string firstLine, TextReader reader) {
            bool parse = Application.isEditor && !stage.IsReadOnly;
            List<string> lines = parse ? new List<string>() : null;

            if (parse && firstLine != null) {
                lines.Add(firstLine);
            }

            // Skip until "</comment>"
            while (true) {
                string line = reader.ReadLine();
                // End of input also ends the block, so an unclosed comment takes all remaining
                // lines.
                if (line == null || (line.Length > 0 && line == "</comment>")) {
                    break;
                }
                if (parse) {
                    lines.Add(line);
                }
            }

            if (parse) {
                // Parse comment text
                return Parse(stage, lines);
            }
            else {
                // Comments are parsed only in the editor for writable stages
                return null;
            }
        }

        /// <summary>
        /// The first line must be the header, and any other line before it rejects the whole
        /// comment; every line after the header becomes text joined with line breaks.
        /// </summary>
        private static ScriptComment Parse(ScriptStage stage, IEnumerable<string> textLines) {
            StringBuilder sb = new StringBuilder();
            string commentType = null;
            var properties = new Dictionary<string, string>();

            // The first line must have the right comment syntax;
            // Skip this line and read its properties.
            // Then read every line until reaching '</comment>'.
            foreach (string line in textLines) {
                // Completed
                if (line == "</comment>") {
                    break;
                }

                // Reading comment text
                if (commentType != null) {
                    if (sb.Length > 0) {
                        sb.AppendLine();
                    }
                    sb.Append(line);
                }

                // Reading properties
                else if (line.StartsWith("<comment type=")) {
                    // 14 is the length of "<comment type=", so the type runs from there to the
                    // first space: for "<comment type=box pos=P size=S>" the type is "box" and
                    // properties start at "pos". A header with no space after the type yields
                    // null.
                    int firstPropertyIndex = line.IndexOf(' ', 14);
                    if (firstPropertyIndex != -1) {
                        commentType = line.Substring(14, firstPropertyIndex - 14);
                        ReadProperties(line, firstPropertyIndex + 1, properties);
                    }
                    else {
                        // Malformed correct line; ignore this comment
                        return null;
                    }
                }

                // Unexpected text before the comment header; ignore this comment
                else {
                    return null;
                }
            }

            // Only dealing with non-null comment type
            ScriptComment comment = null;
            if (commentType != null) {
                // Retrieve position
                string posValue;
                if (properties.TryGetValue("pos", out posValue)) {
                    // A missing or unparsable pos leaves comment null, so the whole comment is
                    // dropped.
                    object posObj = ScriptUtility.ParseValue(null, stage.Library, "pos", posValue, typeof(Vector2), false, false, null);
                    if (posObj != null && posObj is Vector2) {
                        Vector2 position = (Vector2)posObj;

                        object commentTypeObj = Enum.Parse(typeof(CommentType), commentType, true);
                        if (commentTypeObj != null && commentTypeObj is CommentType) {
                            CommentType type = (CommentType)commentTypeObj;

                            // Retrieve display text
                            string commentText = sb.ToString();
                            // Reverses the escaping done in Serialize, so angle brackets in the
                            // text survive the tag syntax.
                            commentText = commentText.Replace("&lt;", "<").Replace("&gt;", ">");

                            switch (type) {
                                case CommentType.Box:
                                    comment = ScriptCommentBox.Parse(stage, commentText, position, properties);
                                    break;
                            }
                        }
                    }
                }

                // Update common properties
                if (comment != null) {
                    // Setting the flag first makes the color setters below skip stage.SetModified,
                    // so loading a comment does not mark the stage as changed; the flag is cleared
                    // again afterwards.
                    comment.isModified = true;

                    // Retrieve background color
                    string value;
                    // Color properties are optional, and a missing or unparsable value keeps the
                    // default color.
                    if (properties.TryGetValue("col", out value)) {
                        object colorObj = ScriptUtility.ParseValue(null, stage.Library, "col", value, typeof(Color), false, false, null);
                        if (colorObj != null && colorObj is Color) {
                            comment.BackgroundColor = (Color)colorObj;
                        }
                    }
                    // Retrieve text color
                    if (properties.TryGetValue("tex", out value)) {
                        object colorObj = ScriptUtility.ParseValue(null, stage.Library, "tex", value, typeof(Color), false, false, null);
                        if (colorObj != null && colorObj is Color) {
                            comment.TextColor = (Color)colorObj;
                        }
                    }

                    comment.isModified = false;
                }
            }

            return comment;
        }

        /// <summary>
        /// Each key runs from index to its '='. Its value ends at the last space before the next
        /// '=', or at '&gt;' for the final pair, so values may contain spaces. For "pos=P
        /// size=S&gt;" this yields pos→P, then size→S, and a later duplicate key overwrites an
        /// earlier one.
        /// </summary>
        private static void ReadProperties(string line, int index, Dictionary<string, string> properties) {
            while (index < line.Length) {
                int equalIndex = line.IndexOf('=', index);
                if (equalIndex == -1) {
                    break;
                }

                int spaceIndex = line.IndexOf('=', equalIndex + 1);
                if (spaceIndex != -1) {
                    spaceIndex = line.LastIndexOf(' ', spaceIndex);
                }
                else {
                    // Try to find the (>) character instead
                    spaceIndex = line.IndexOf('>', equalIndex + 1);
                }

                // Failed to read an expected property
                if (spaceIndex == -1) {
                    break;
                }

                string key = line.Substring(index, equalIndex - index);
                string value = line.Substring(equalIndex + 1, spaceIndex - equalIndex - 1);
                properties[key] = value;
                index = spaceIndex + 1;
            }
        }

        /// <summary>
        /// Writes the header with type, pos, col and tex followed by the subclass properties, then
        /// the escaped text and the closing tag, in the same layout Parse reads back.
        /// </summary>
        internal void Serialize(TextWriter writer, bool unsetModified) {
            writer.Write("<comment ");
            writer.Write("type=");
            writer.Write(commentType.ToString().ToLower());
            writer.Write(" pos=");
            string posStr = ScriptUtility.SerializeValue(this.position);
            writer.Write(posStr);
            writer.Write(" col=");
            string bgStr = ScriptUtility.SerializeValue(this.bgColor);
            writer.Write(bgStr);
            writer.Write(" tex=");
            string txStr = ScriptUtility.SerializeValue(this.textColor);
            writer.Write(txStr);
            SerializeProperties(writer);
            writer.WriteLine(">");

            // Escape XML syntax
            string commentText = text.Replace("<", "&lt;").Replace(">", "&gt;");
            writer.WriteLine(commentText);

            writer.WriteLine("</comment>");

            if (unsetModified) {
                this.isModified = false;
            }
        }

        protected abstract void SerializeProperties(TextWriter writer);

        public override string ToString() {
            return this.text;
        }
    }
}
