/*
 * Writes script data onto a wrapped TextWriter as lines made of a tab, a quoted key, a colon and a
 * value, optionally followed by a comma. Each WriteProperty overload turns its value into text
 * through ScriptUtility and hands it to WritePropertyRaw, and the object-typed overload picks a
 * typed overload at runtime or falls back to generic serialization. Two pieces of state shape the
 * output: the library scope set by SetScope, which is passed to the scope-aware serializers, and a
 * pending scene-reference flag. While that flag is set, WritePropertyWithStrongType and the
 * UnityEngine.Object overload write the stored Guid instead of their value. Writing does not clear
 * the flag, so callers must call UnsetNextSceneReference themselves.
 */
using System;
using System.IO;
using UnityEngine;

namespace CytaZa
{
    /// <summary>
    /// Wraps a TextWriter and writes individual script data as key/value properties
    /// </summary>
    internal sealed class ScriptWriter : TextWriter
    {
        /// <summary>
        /// Destination for all output; Encoding and the overridden Write and WriteLine members
        /// forward to it.
        /// </summary>
        private TextWriter textWriter;

        /// <summary>
        /// Library of the node last given to SetScope, or null. It is passed to the serializers for
        /// variables, functions, boxed values and generic objects.
        /// </summary>
        private ScriptLibrary libraryScope;
        /// <summary>
        /// When true, WritePropertyWithStrongType and the UnityEngine.Object overload ignore their
        /// value and write nextSceneRefGuid instead.
        /// </summary>
        private bool nextSceneRef;
        /// <summary>
        /// Guid written for a pending scene reference. It only matters while nextSceneRef is true,
        /// and it keeps its value after UnsetNextSceneReference.
        /// </summary>
        private Guid nextSceneRefGuid = Guid.Empty;

        /// <summary>
        /// Reports the wrapped writer's encoding, so this class presents itself as that writer.
        /// </summary>
        public override System.Text.Encoding Encoding
        {
            get
            {
                return textWriter.Encoding;
            }
        }

        /// <summary>
        /// Lets callers check whether the next scene-reference-aware write will emit the stored
        /// Guid.
        /// </summary>
        public bool NextIsSceneReference
        {
            get
            {
                return nextSceneRef;
            }
        }

        /// <summary>
        /// The writer is stored as given, and every output call goes to it.
        /// </summary>
        public ScriptWriter(TextWriter textWriter)
        {
            this.textWriter = textWriter;
        }

        /// <summary>
        /// A null node clears the scope, so later writes serialize variables and functions without
        /// a library.
        /// </summary>
        public void SetScope(ScriptNode node)
        {
            if (node != null)
            {
                libraryScope = node.Library;
            }
            else
            {
                libraryScope = null;
            }
        }

        /// <summary>
        /// Arms scene-reference mode. It stays on across writes until UnsetNextSceneReference, so
        /// several properties written in a row would all get this same Guid.
        /// </summary>
        public void SetNextSceneReference(System.Guid refGuid)
        {
            nextSceneRef = true;
            this.nextSceneRefGuid = refGuid;
        }

        /// <summary>
        /// Only the flag is cleared; the old Guid is kept but ignored until the next
        /// SetNextSceneReference.
        /// </summary>
        public void UnsetNextSceneReference()
        {
            nextSceneRef = false;
        }

        #region Property
        /// <summary>
        /// Tries to serialize the 'real' object.
        /// It will unbox primitive types so we don't take in 'objects'
        /// </summary>
        public void WritePropertyWithStrongType(string key, object value, bool appendComma)
        {
            string val;
            // A pending scene reference takes priority, and the passed value is not examined at
            // all.
            if (nextSceneRef)
            {
                val = ScriptUtility.SerializeSceneReference(nextSceneRefGuid);
                WritePropertyRaw(key, val, appendComma);
                return;
            }

            // Boxed primitives are unboxed by ScriptUtility using the current scope. If it returns
            // null, the property is left out with no warning.
            val = ScriptUtility.SerializeBoxedValue(value, libraryScope);
            if (val != null)
            {
                WritePropertyRaw(key, val, appendComma);
            }
        }

        /// <summary>
        /// Tries to serialize an 'object' for the value.
        /// It should be one of the primitive types
        /// </summary>
        public void WriteProperty(string key, object value, bool appendComma)
        {
            // A null value throws instead of being skipped. Note that this path, unlike
            // WritePropertyWithStrongType, does not consult the scene-reference flag.
            if (value != null)
            {
                // Overloads are chosen at compile time, so an IScriptVariable or ScriptFunction
                // passed as object is routed here to its typed overload at runtime.
                if (value is IScriptVariable)
                {
                    WriteProperty(key, (value as IScriptVariable), appendComma);
                }
                else if (value is ScriptFunction)
                {
                    WriteProperty(key, (value as ScriptFunction), appendComma);
                }
                else if (value is UnityEngine.Object && ((value as UnityEngine.Object) == null))
                {
                    // A destroyed or missing Unity object compares equal to null through Unity's
                    // overloaded ==, even though the reference itself is not null, so nothing is
                    // written for it.
                    return;
                }
                else
                {
                    // Any other type goes through the generic serializer with the current library
                    // scope.
                    string val = ScriptUtility.SerializeValue(value, libraryScope);
                    if (val != null)
                    {
                        WritePropertyRaw(key, val, appendComma);
                    }
                    else
                    {
                        // If the type cannot be serialized, only a warning is logged and the key
                        // is left out of the output.
                        Debug.LogWarning("Unable to seralize type: " + value.GetType().FullName);
                    }
                }
            }
            else
            {
                throw new Exception("Cannot serialize null!");
            }
        }

        /// <summary>
        /// The primitive, time and Unity value overloads that follow share one pattern:
        /// ScriptUtility.SerializeValue with no scope, and its text is written as the value.
        /// </summary>
        public void WriteProperty(string key, bool value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, byte value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, sbyte value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, short value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, ushort value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, int value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, uint value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, long value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, ulong value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, float value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, double value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, decimal value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, System.DateTime value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, System.TimeSpan value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, UnityEngine.Vector2 value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, UnityEngine.Vector3 value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, UnityEngine.Vector4 value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, UnityEngine.Quaternion value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, UnityEngine.Color value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, UnityEngine.Ray value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, UnityEngine.Ray2D value, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(value);
            WritePropertyRaw(key, val, appendComma);
        }

        /// <summary>
        /// Newlines become a backslash followed by n, and the result is wrapped in double quotes.
        /// For example, a, newline, b is written as "a\nb" with a literal backslash. A null string
        /// throws at Replace.
        /// </summary>
        public void WriteProperty(string key, string value, bool appendComma)
        {
            value = value.Replace("\n", "\\n");
            WritePropertyRaw(key, String.Format("\"{0}\"", value), appendComma);
        }

        /// <summary>
        /// Ports, actors and channels are serialized without the library scope.
        /// </summary>
        public void WriteProperty(string key, OutputPort outputPort, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(outputPort);
            WritePropertyRaw(key, val, appendComma);
        }

        /// <summary>
        /// Variables and functions are serialized with the current library scope, so the same
        /// object can produce different text under a different SetScope.
        /// </summary>
        public void WriteProperty(string key, IScriptVariable variable, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(variable, libraryScope);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, ScriptActor actor, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(actor);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, ScriptFunction function, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(function, libraryScope);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, ScriptChannel channel, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(channel);
            WritePropertyRaw(key, val, appendComma);
        }

        /// <summary>
        /// A pending scene reference wins over the object, even when the object is null.
        /// </summary>
        public void WriteProperty(string key, UnityEngine.Object obj, bool appendComma)
        {
            if (nextSceneRef)
            {
                string val = ScriptUtility.SerializeSceneReference(nextSceneRefGuid);
                WritePropertyRaw(key, val, appendComma);
                return;
            }

            // A null or destroyed object writes nothing, and so does an object the serializer
            // returns null for; in both cases the key is left out.
            if (obj != null)
            {
                string val = ScriptUtility.SerializeValue(obj);
                if (val != null)
                {
                    WritePropertyRaw(key, val, appendComma);
                }
            }
        }

        public void WriteProperty(string key, AnimationCurve animCurve, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(animCurve);
            WritePropertyRaw(key, val, appendComma);
        }

        public void WriteProperty(string key, System.Type type, bool appendComma)
        {
            string val = ScriptUtility.SerializeValue(type);
            WritePropertyRaw(key, val, appendComma);
        }

        /// <summary>
        /// Example: key speed, value 3 and appendComma true give a tab, then "speed":3, then a line
        /// break. The comma goes after the value, so the caller must pass false for the last
        /// property.
        /// </summary>
        private void WritePropertyRaw(string key, string val, bool appendComma)
        {
            if (appendComma)
            {
                WriteLine("\t\"{0}\":{1},", key, val);
            }
            else
            {
                WriteLine("\t\"{0}\":{1}", key, val);
            }
        }
        #endregion

        #region Inherited
        /// <summary>
        /// Only these four members are overridden. Other TextWriter Write overloads inherited from
        /// the base class fall back to this method one character at a time.
        /// </summary>
        public override void Write(char value)
        {
            textWriter.Write(value);
        }

        /// <summary>
        /// These overrides forward directly, so line endings follow the wrapped writer's NewLine
        /// setting and not this wrapper's.
        /// </summary>
        public override void WriteLine()
        {
            textWriter.WriteLine();
        }

        public override void WriteLine(string value)
        {
            textWriter.WriteLine(value);
        }

        /// <summary>
        /// Every line from WritePropertyRaw takes this path straight to the wrapped writer.
        /// </summary>
        public override void WriteLine(string format, object arg0, object arg1)
        {
            textWriter.WriteLine(format, arg0, arg1);
        }
        #endregion
    }
}
