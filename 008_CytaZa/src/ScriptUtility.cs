/*
 * Converts property values of the script text format to text and back, and also reads and writes
 * connection strings ("nodeId:field") and variable lines, with a few display and input checks. On
 * writing, SerializeValue picks a literal form by the runtime type of the value, and
 * SerializeBoxedValue adds a "(Type)" prefix where the port type alone would not tell how to read
 * it back. On reading, ParseValue trims the text, strips an optional type prefix by calling itself
 * again, resolves the reference kinds, and passes anything else to ParseLiteral for the target
 * type. Arrays take the same path once per item after SplitItems cuts them apart. The shortNames
 * table is used in both directions, by GetTypeName when writing and by FindType when reading, so a
 * keyword listed there maps both ways. A link(...) that cannot be resolved yet comes back as a
 * DelayedOutputBind, which the caller must resolve after the stage is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace CytaZa
{
    /// <summary>
    /// The value grammar of the script text format. A property value is one of:
    /// a literal of the port type ("text" for strings and chars, 1.5, true, an enum name,
    /// "x,y" for vectors, quaternions, colours and rays, "t,v,in,out;..." for curves, "Full.TypeName"
    /// for types, [a,b,...] for arrays), a reference (var(name), var(Library.name), var([n].name),
    /// link(nodeId:field), actor(name), func(name), channel(name), asset(guid), scene(guid), obj(index))
    /// or a value with its type in front, (Full.TypeName)value, for ports typed object or Enum.
    /// Composite literals are quoted so that ScriptNode's comma rule reads them back whole.
    /// </summary>
    internal static class ScriptUtility
    {
        /// <summary>
        /// An input bound to an output port that is resolved once every node of the stage exists.
        /// </summary>
        internal sealed class DelayedOutputBind
        {
            /// <summary>
            /// The "nodeId:field" text found inside link(...), kept until the output port can be
            /// looked up.
            /// </summary>
            public readonly string outputConnectStr;
            /// <summary>
            /// The input that will receive the output port; the constructor leaves it null.
            /// </summary>
            public InputPort inputPort;

            public DelayedOutputBind(string outputConnectStr)
            {
                this.outputConnectStr = outputConnectStr;
            }
        }

        /// <summary>
        /// A scene object reference: its GUID and the object registered under it (if any yet).
        /// </summary>
        internal struct SceneRef
        {
            public Guid guid;
            public UnityEngine.Object obj;

            public SceneRef(Guid guid, UnityEngine.Object obj)
            {
                this.guid = guid;
                this.obj = obj;
            }
        }

        /// <summary>
        /// All numbers are formatted and parsed with the invariant culture so the text does not
        /// depend on the machine's locale; for example 1.5 is never written as 1,5.
        /// </summary>
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// Maps built-in types to their C# keywords. GetTypeName writes these and FindType reads
        /// them back by searching the values, so typeof(int) becomes "int" and "int" becomes
        /// typeof(int).
        /// </summary>
        private static readonly Dictionary<Type, string> shortNames = new Dictionary<Type, string>
        {
            { typeof(bool), "bool" }, { typeof(byte), "byte" }, { typeof(sbyte), "sbyte" }, { typeof(char), "char" },
            { typeof(short), "short" }, { typeof(ushort), "ushort" }, { typeof(int), "int" }, { typeof(uint), "uint" },
            { typeof(long), "long" }, { typeof(ulong), "ulong" }, { typeof(float), "float" }, { typeof(double), "double" },
            { typeof(decimal), "decimal" }, { typeof(string), "string" }, { typeof(object), "object" },
        };

        #region Connection strings

        internal static string GetConnectionString(ScriptNode node, string fieldName)
        {
            // A null node gives a null string rather than throwing.
            return node != null ? GetConnectionString(node.ID, fieldName) : null;
        }

        internal static string GetConnectionString(ulong nodeId, string fieldName)
        {
            // For example, node 42 and field "value" give "42:value".
            return nodeId.ToString(Invariant) + ":" + fieldName;
        }

        /// <summary>
        /// Reads "nodeId:field". The older form is a bare number, the ID of the output port itself;
        /// it gives that number and an empty field name.
        /// </summary>
        internal static bool ParseConnectionString(string connectString, out ulong nodeId, out string fieldName)
        {
            // The outs are set first so every failing return leaves nodeId 0.
            nodeId = 0;
            fieldName = null;
            if (string.IsNullOrEmpty(connectString))
            {
                return false;
            }

            // The first colon is the separator and the field takes the rest, so "42:a:b" gives
            // node 42 and field "a:b".
            int separator = connectString.IndexOf(':');
            if (separator < 0)
            {
                // An empty field name marks the older form, which IsConnectionPortOLD recognises.
                fieldName = string.Empty;
                // NumberStyles.None rejects signs, whitespace and separators, so "-1" and " 42"
                // fail.
                return ulong.TryParse(connectString, NumberStyles.None, Invariant, out nodeId);
            }

            fieldName = connectString.Substring(separator + 1);
            // A colon with nothing after it, as in "42:", fails; the && short-circuits, so nodeId
            // stays 0.
            return fieldName.Length > 0 && ulong.TryParse(connectString.Substring(0, separator), NumberStyles.None, Invariant, out nodeId);
        }

        internal static bool IsConnectionPortOLD(string fieldName)
        {
            // True for the empty field name of the older bare-number form, and also for null.
            return string.IsNullOrEmpty(fieldName);
        }

        #endregion

        #region Serializing

        internal static string SerializeSceneReference(Guid refGuid)
        {
            // Guid.ToString() uses the hyphenated 32-hex-digit form, which new Guid(string) in
            // ParseValue reads back.
            return "scene(" + refGuid.ToString() + ")";
        }

        /// <summary>
        /// Writes the value with its type in front, so a port typed object or Enum reads back the
        /// same type. References carry their kind already and are written as they are.
        /// </summary>
        internal static string SerializeBoxedValue(object value, ScriptLibrary libraryScope)
        {
            // The value comes out of SerializeValue unchanged, with a type prefix added only when
            // it is not a reference.
            if (value == null)
            {
                return null;
            }
            string text = SerializeValue(value, libraryScope);
            // A null text means the value has no literal form, so no prefix is added to nothing.
            if (text == null || IsReference(value))
            {
                return text;
            }
            // A Type instance's GetType() is a runtime subclass, so typeof(Type) is named instead
            // and ParseLiteral's Type branch reads it back. For example, 1.5f gives "(float)1.5",
            // and typeof(int) gives "(System.Type)\"int\"".
            return "(" + GetTypeName(value is Type ? typeof(Type) : value.GetType()) + ")" + text;
        }

        internal static string SerializeValue(object value, ScriptLibrary libraryScope = null)
        {
            // The order of checks matters: string, char, bool, enum and DateTime are all
            // IConvertible, so they must be matched before the IConvertible branch to get their
            // own forms.
            if (value == null)
            {
                return null;
            }

            if (value is string)
            {
                // Only newlines are escaped, as \n, and ParseLiteral turns them back into
                // newlines.
                return "\"" + ((string)value).Replace("\n", "\\n") + "\"";
            }
            if (value is char)
            {
                return "\"" + value + "\"";
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is float)
            {
                // The "R" round-trip format makes float.Parse give back the same bits; for example
                // 0.1f is written as "0.1".
                return ((float)value).ToString("R", Invariant);
            }
            if (value is double)
            {
                return ((double)value).ToString("R", Invariant);
            }
            if (value is Enum)
            {
                // Written as the member name; ParseLiteral reads it with Enum.Parse, ignoring
                // case.
                return value.ToString();
            }
            if (value is DateTime)
            {
                // The "o" round-trip form keeps the DateTimeKind, which
                // DateTimeStyles.RoundtripKind restores on reading.
                return "\"" + ((DateTime)value).ToString("o", Invariant) + "\"";
            }
            if (value is TimeSpan)
            {
                // The "c" constant format ([-][d.]hh:mm:ss[.fffffff]) is read back by
                // TimeSpan.ParseExact with the same format.
                return "\"" + ((TimeSpan)value).ToString("c", Invariant) + "\"";
            }
            if (value is IConvertible)
            {
                // The remaining IConvertible values, such as the integer types and decimal, are
                // written with the invariant culture.
                return ((IConvertible)value).ToString(Invariant);
            }
            if (value is Vector2)
            {
                Vector2 v = (Vector2)value;
                // Composite values become one quoted comma list, so the commas inside do not split
                // the property or an array item.
                return Numbers(v.x, v.y);
            }
            if (value is Vector3)
            {
                Vector3 v = (Vector3)value;
                return Numbers(v.x, v.y, v.z);
            }
            if (value is Vector4)
            {
                Vector4 v = (Vector4)value;
                return Numbers(v.x, v.y, v.z, v.w);
            }
            if (value is Quaternion)
            {
                Quaternion q = (Quaternion)value;
                return Numbers(q.x, q.y, q.z, q.w);
            }
            if (value is Color)
            {
                Color c = (Color)value;
                return Numbers(c.r, c.g, c.b, c.a);
            }
            if (value is Ray)
            {
                Ray r = (Ray)value;
                // Six numbers, the origin first and then the direction, which is the order
                // ParseLiteral expects.
                return Numbers(r.origin.x, r.origin.y, r.origin.z, r.direction.x, r.direction.y, r.direction.z);
            }
            if (value is Ray2D)
            {
                Ray2D r = (Ray2D)value;
                return Numbers(r.origin.x, r.origin.y, r.direction.x, r.direction.y);
            }
            if (value is LayerMask)
            {
                // Stored as its integer bitmask.
                return ((LayerMask)value).value.ToString(Invariant);
            }
            if (value is AnimationCurve)
            {
                // Keys are separated by ';' inside a single pair of quotes. Numbers' own quotes
                // are trimmed off, and sb.Length > 1 means a key has already been written after
                // the opening quote. For example, two keys give "0,0,0,0;1,1,0,0" in quotes.
                StringBuilder sb = new StringBuilder("\"");
                foreach (Keyframe key in ((AnimationCurve)value).keys)
                {
                    if (sb.Length > 1)
                    {
                        sb.Append(';');
                    }
                    // Each key is written as time, value, inTangent and outTangent, which are the
                    // four numbers ParseLiteral reads back per key.
                    sb.Append(Numbers(key.time, key.value, key.inTangent, key.outTangent).Trim('"'));
                }
                return sb.Append('"').ToString();
            }
            if (value is Type)
            {
                return "\"" + GetTypeName((Type)value) + "\"";
            }
            if (value is IScriptVariable)
            {
                IScriptVariable variable = (IScriptVariable)value;
                // Global and local variables are written by their bare name, which FindVariable
                // tries before the library. Library variables are written as a path that does not
                // add a dependency.
                bool ownName = variable.IsGlobal || variable.IsLocal;
                return "var(" + (ownName ? variable.Name : GetLibraryPath(libraryScope, variable.Library, variable.Name, false)) + ")";
            }
            if (value is ScriptFunction)
            {
                return "func(" + GetLibraryPath(libraryScope, (ScriptFunction)value, false) + ")";
            }
            if (value is OutputPort)
            {
                // Written as the port's own connect string, so a link reads back through
                // Stage.FindOutputPort or a DelayedOutputBind.
                return "link(" + ((OutputPort)value).ConnectString + ")";
            }
            if (value is ScriptActor)
            {
                return "actor(" + ((ScriptActor)value).Name + ")";
            }
            if (value is ScriptChannel)
            {
                return "channel(" + ((ScriptChannel)value).Name + ")";
            }
            if (value is UnityEngine.Object)
            {
                Guid guid;
                // Only objects that ScriptReferences can give a persistent GUID are written, as
                // asset(...). Any other object gives null and so has no text. Scene objects are
                // written through SerializeSceneReference instead.
                if (ScriptReferences.TryFindPersistentGuid((UnityEngine.Object)value, out guid))
                {
                    return "asset(" + guid.ToString() + ")";
                }
                return null;
            }
            if (value is Array)
            {
                // If any item has no text, the whole array gives null, so a partial array is never
                // written. Composite items keep their quotes, which lets SplitItems keep them
                // whole.
                StringBuilder sb = new StringBuilder("[");
                foreach (object item in (Array)value)
                {
                    string itemText = SerializeValue(item, libraryScope);
                    if (itemText == null)
                    {
                        return null;
                    }
                    if (sb.Length > 1)
                    {
                        sb.Append(',');
                    }
                    sb.Append(itemText);
                }
                return sb.Append(']').ToString();
            }
            return null;
        }

        private static bool IsReference(object value)
        {
            // These kinds carry their own kind word, such as var(...) or asset(...), so
            // SerializeBoxedValue writes them without a type prefix.
            return value is IScriptVariable || value is ScriptFunction || value is OutputPort || value is ScriptActor ||
                   value is ScriptChannel || value is UnityEngine.Object;
        }

        private static string Numbers(params float[] values)
        {
            // For example, (1, 2.5) gives "1,2.5" in quotes.
            StringBuilder sb = new StringBuilder("\"");
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                sb.Append(values[i].ToString("R", Invariant));
            }
            return sb.Append('"').ToString();
        }

        /// <summary>
        /// The name under which a function of another library is found from the given library
        /// (ScriptLibrary.FindFunction): [n].name through its dependency index, else Library.name.
        /// </summary>
        internal static string GetLibraryPath(ScriptLibrary libraryScope, ScriptFunction function, bool addDependency)
        {
            return GetLibraryPath(libraryScope, function.Library, function.Name, addDependency);
        }

        /// <summary>
        /// How a variable or function of a library is named from the given library (as
        /// ScriptLibrary.FindVariable and FindFunction read it): by its own name when in that library,
        /// else through the library's dependency index ([n].name) or the library name.
        /// </summary>
        private static string GetLibraryPath(ScriptLibrary libraryScope, ScriptLibrary library, string name, bool addDependency)
        {
            // A variable or function in the same library, or with no library or scope given, is
            // named by its bare name.
            if (library == null || libraryScope == null || library == libraryScope)
            {
                return name;
            }
            // The dependency index is preferred. With addDependency set, a library that is not yet
            // a dependency is added first so that the index form can be used. For example,
            // dependency 2 gives "[2].hp", while a library that is not a dependency and is not
            // added gives "Other.hp".
            int index = libraryScope.GetLibraryDependencyIndex(library);
            if (index < 0 && addDependency)
            {
                libraryScope.AddLibraryDependency(library);
                index = libraryScope.GetLibraryDependencyIndex(library);
            }
            return (index >= 0 ? "[" + index + "]" : library.Name) + "." + name;
        }

        /// <summary>
        /// The C# keyword of a type, else its full name (as FindType reads it back) or its short
        /// name (for display); arrays as the element's name with [].
        /// </summary>
        private static string GetTypeName(Type type, bool fullName = true)
        {
            // Arrays recurse on the element type, so int[][] gives "int[][]". Other types give the
            // full name, such as "UnityEngine.Vector3", or for display the short name, such as
            // "Vector3".
            string name;
            if (shortNames.TryGetValue(type, out name))
            {
                return name;
            }
            if (type.IsArray)
            {
                return GetTypeName(type.GetElementType(), fullName) + "[]";
            }
            return fullName ? type.FullName : type.Name;
        }

        private static Type FindType(string typeName, bool allowEditorTypes)
        {
            // The keywords are matched first. Then each trailing "[]" is stripped by recursion, so
            // "float[][]" becomes float made into an array twice. Any other name goes to
            // ScriptNodeRegister.
            foreach (KeyValuePair<Type, string> pair in shortNames)
            {
                if (pair.Value == typeName)
                {
                    return pair.Key;
                }
            }
            if (typeName.EndsWith("[]"))
            {
                Type elementType = FindType(typeName.Substring(0, typeName.Length - 2), allowEditorTypes);
                return elementType != null ? elementType.MakeArrayType() : null;
            }
            return ScriptNodeRegister.FindType(typeName, allowEditorTypes);
        }

        #endregion

        #region Parsing

        internal static object ParseValue(ScriptNode node, ScriptLibrary library, string propName, string valueStr,
            Type valueType, bool allowEditorTypes, bool delayBinds, IParseUtility parseUtility)
        {
            // A null or blank value gives null, which callers treat as "not set".
            if (valueStr == null)
            {
                return null;
            }
            string text = valueStr.Trim();
            if (text.Length == 0)
            {
                return null;
            }

            // Any exception raised while parsing, such as a bad number, a bad GUID or an unknown
            // enum name, is logged and gives null, so one bad value does not stop the rest of the
            // file from being read.
            try
            {
                // A value with its type in front: (Full.TypeName)value
                if (text[0] == '(')
                {
                    // The first ')' ends the type name, and the remainder is parsed as that type
                    // in place of valueType. For example, "(float)1.5" on an object port gives
                    // 1.5f. If the type is unknown, the value is dropped with a warning.
                    int close = text.IndexOf(')');
                    Type boxedType = close > 0 ? FindType(text.Substring(1, close - 1), allowEditorTypes) : null;
                    if (boxedType == null)
                    {
                        Debug.LogWarning("Unable to find the type of value [" + text + "] for [" + propName + "].");
                        return null;
                    }
                    return ParseValue(node, library, propName, text.Substring(close + 1), boxedType, allowEditorTypes, delayBinds, parseUtility);
                }

                string argument;
                if (IsReference(text, "var", out argument))
                {
                    return FindVariable(node, library, argument, propName);
                }
                if (IsReference(text, "link", out argument))
                {
                    // The port is looked up now only when binds are not delayed and the node
                    // belongs to a stage. Otherwise, or when the port does not exist yet, a
                    // DelayedOutputBind carrying the connect string is returned, so callers must
                    // handle that type.
                    if (!delayBinds && node != null && node.Stage != null)
                    {
                        OutputPort port = node.Stage.FindOutputPort(argument);
                        if (port != null)
                        {
                            return port;
                        }
                    }
                    return new DelayedOutputBind(argument);
                }
                if (IsReference(text, "actor", out argument))
                {
                    // The node's stage is searched first, then the library's script; if neither
                    // has the actor the result is null.
                    ScriptActor actor = node != null && node.Stage != null ? node.Stage.FindActor(argument) : null;
                    if (actor == null && library != null && library.Script != null)
                    {
                        actor = library.Script.FindActor(argument);
                    }
                    return actor;
                }
                if (IsReference(text, "func", out argument))
                {
                    // Without a library, a function reference gives null.
                    return library != null ? library.FindFunction(argument) : null;
                }
                if (IsReference(text, "channel", out argument))
                {
                    return ScriptChannel.FindOrCreate(argument);
                }
                if (IsReference(text, "scene", out argument))
                {
                    // A malformed GUID makes new Guid throw, which the catch below logs. The GUID
                    // is kept in the SceneRef whatever FindSceneObject returns.
                    Guid refGuid = new Guid(argument);
                    return new SceneRef(refGuid, ScriptReferences.FindSceneObject(refGuid));
                }
                if (IsReference(text, "asset", out argument))
                {
                    return ScriptReferences.FindPersistentObject(new Guid(argument), valueType);
                }
                if (IsReference(text, "obj", out argument))
                {
                    // The index must be an integer, and without a parse utility the result is
                    // null.
                    return parseUtility != null ? parseUtility.FindObjectByIndex(int.Parse(argument, Invariant)) : null;
                }

                return ParseLiteral(node, library, propName, text, valueType, allowEditorTypes, delayBinds, parseUtility);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Unable to parse value [" + text + "] of [" + propName + "] as " + valueType + ": " + e.Message);
                return null;
            }
        }

        private static bool IsReference(string text, string kind, out string argument)
        {
            // The text must be the kind word, an opening '(' right after it, and a ')' as its last
            // character. For example, "var(hp)" gives "hp", while "variable(hp)" does not match
            // "var" because its fourth character is not '('.
            if (text.Length > kind.Length + 1 && text.StartsWith(kind) && text[kind.Length] == '(' && text[text.Length - 1] == ')')
            {
                argument = text.Substring(kind.Length + 1, text.Length - kind.Length - 2);
                return true;
            }
            argument = null;
            return false;
        }

        /// <summary>
        /// A variable is looked up in the node's stage (local), then among the globals, then in the
        /// library (which also reads Library.name and [n].name).
        /// </summary>
        private static IScriptVariable FindVariable(ScriptNode node, ScriptLibrary library, string name, string propName)
        {
            // The order gives a stage variable priority over a global with the same name, and a
            // global priority over a library variable. A miss is logged but still returns null.
            IScriptVariable variable = null;
            if (node != null && node.Stage != null)
            {
                variable = node.Stage.FindVariable(name);
            }
            if (variable == null)
            {
                variable = GlobalVariables.Find(name);
            }
            if (variable == null && library != null)
            {
                variable = library.FindVariable(name);
            }
            if (variable == null)
            {
                Debug.LogWarning("Unable to find variable [" + name + "] for [" + propName + "].");
            }
            return variable;
        }

        private static string Unquote(string text)
        {
            // Exactly one surrounding pair of quotes is removed; a lone '"' is shorter than 2 and
            // stays as it is.
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
            {
                text = text.Substring(1, text.Length - 2);
            }
            return text;
        }

        private static float[] ParseNumbers(string text, int count)
        {
            // Both quoted and bare lists are accepted. A wrong count throws a FormatException,
            // which ParseValue logs; for example a Vector3 given "1,2" fails.
            string[] parts = Unquote(text).Split(',');
            if (parts.Length != count)
            {
                throw new FormatException("expected " + count + " numbers");
            }
            float[] values = new float[count];
            for (int i = 0; i < count; i++)
            {
                // NumberStyles.Float allows a sign, an exponent and surrounding spaces, so "1,
                // 2e3" parses as 1 and 2000.
                values[i] = float.Parse(parts[i], NumberStyles.Float, Invariant);
            }
            return values;
        }

        private static object ParseLiteral(ScriptNode node, ScriptLibrary library, string propName, string text, Type type,
            bool allowEditorTypes, bool delayBinds, IParseUtility parseUtility)
        {
            // Object ports without a type prefix reach this point and are read as strings, with \n
            // turned back into a newline.
            if (type == typeof(string) || type == typeof(object))
            {
                return Unquote(text).Replace("\\n", "\n");
            }
            if (type == typeof(char))
            {
                // An empty string in quotes leaves nothing to index; the exception is caught and
                // logged by ParseValue.
                return Unquote(text)[0];
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, Unquote(text), true);
            }
            if (type == typeof(bool))
            {
                // Not unquoted; bool.Parse ignores case, so "True" and "true" both read.
                return bool.Parse(text);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(Unquote(text), Invariant, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.ParseExact(Unquote(text), "c", Invariant);
            }
            // Float, double and the integer types land here, and char and bool do too but are
            // handled above. For example, "1.5" for float gives 1.5f.
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(text, type, Invariant);
            }
            if (type == typeof(Vector2))
            {
                float[] v = ParseNumbers(text, 2);
                return new Vector2(v[0], v[1]);
            }
            if (type == typeof(Vector3))
            {
                float[] v = ParseNumbers(text, 3);
                return new Vector3(v[0], v[1], v[2]);
            }
            if (type == typeof(Vector4))
            {
                float[] v = ParseNumbers(text, 4);
                return new Vector4(v[0], v[1], v[2], v[3]);
            }
            if (type == typeof(Quaternion))
            {
                float[] v = ParseNumbers(text, 4);
                return new Quaternion(v[0], v[1], v[2], v[3]);
            }
            if (type == typeof(Color))
            {
                float[] v = ParseNumbers(text, 4);
                return new Color(v[0], v[1], v[2], v[3]);
            }
            if (type == typeof(Ray))
            {
                float[] v = ParseNumbers(text, 6);
                return new Ray(new Vector3(v[0], v[1], v[2]), new Vector3(v[3], v[4], v[5]));
            }
            if (type == typeof(Ray2D))
            {
                float[] v = ParseNumbers(text, 4);
                return new Ray2D(new Vector2(v[0], v[1]), new Vector2(v[2], v[3]));
            }
            if (type == typeof(LayerMask))
            {
                return (LayerMask)int.Parse(text, Invariant);
            }
            if (type == typeof(AnimationCurve))
            {
                List<Keyframe> keys = new List<Keyframe>();
                // Empty entries are skipped, so an empty quoted curve gives a curve with no keys.
                foreach (string key in Unquote(text).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    float[] v = ParseNumbers(key, 4);
                    keys.Add(new Keyframe(v[0], v[1], v[2], v[3]));
                }
                return new AnimationCurve(keys.ToArray());
            }
            if (type == typeof(Type))
            {
                Type found = FindType(Unquote(text), allowEditorTypes);
                if (found == null)
                {
                    Debug.LogWarning("Unable to find type [" + text + "] for [" + propName + "].");
                }
                return found;
            }
            // An array literal needs brackets; otherwise the text falls through to the warning
            // below. Each item goes through the full ParseValue, so items may be references or
            // carry a type prefix.
            if (type.IsArray && text[0] == '[' && text[text.Length - 1] == ']')
            {
                Type elementType = type.GetElementType();
                List<string> items = SplitItems(text.Substring(1, text.Length - 2));
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(ParseValue(node, library, propName, items[i], elementType, allowEditorTypes, delayBinds, parseUtility), i);
                }
                return array;
            }

            Debug.LogWarning("Unable to parse value [" + text + "] of [" + propName + "] as " + type.FullName + ".");
            return null;
        }

        /// <summary>
        /// Splits array items at the commas outside quotes and brackets.
        /// </summary>
        private static List<string> SplitItems(string text)
        {
            List<string> items = new List<string>();
            // Quotes switch off bracket counting, and only commas at depth 0 outside quotes split
            // items. For example, "\"1,2\",var(a)" gives the two items "\"1,2\"" and "var(a)".
            // Items are not trimmed here; ParseValue trims them.
            int depth = 0;
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && (c == '(' || c == '['))
                {
                    depth++;
                }
                else if (!quoted && (c == ')' || c == ']'))
                {
                    depth--;
                }
                else if (!quoted && depth == 0 && c == ',')
                {
                    items.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            // The last item is added only when the text is not blank, so "[]" gives zero items.
            if (text.Trim().Length > 0)
            {
                items.Add(text.Substring(start));
            }
            return items;
        }

        #endregion

        #region Variables in files

        /// <summary>
        /// Reads a variable line: &lt;variable name="Path/name" type="float" public="1" value=1.5&gt;
        /// (or &lt;localvar ...&gt;); startIndex is the first character of the name. The value is
        /// optional; without it the variable holds its type's default.
        /// </summary>
        internal static void ParseVariableFromFile(ScriptLibrary library, string line, int startIndex, VariableScriptFolder variableRoot,
            Dictionary<string, IScriptVariable> variables, bool addVarValue, bool isEditor)
        {
            // The name runs to the next quote after startIndex; a line with no closing quote is
            // rejected.
            int nameEnd = line.IndexOf('"', startIndex);
            if (nameEnd < 0)
            {
                Debug.LogError("[CytaZa] Unable to read variable: " + line);
                return;
            }
            string name = line.Substring(startIndex, nameEnd - startIndex);
            string path = null;
            // The folder path is the part before the last '/'. For example, "Player/Stats/hp"
            // gives path "Player/Stats" and name "hp", and "/hp" gives a null path.
            int pathEnd = name.LastIndexOf('/');
            if (pathEnd != -1)
            {
                path = pathEnd > 0 ? name.Substring(0, pathEnd) : null;
                name = name.Substring(pathEnd + 1);
            }

            // The attributes are cut off before " value=", so text inside the value cannot be
            // taken for a type= or public= attribute.
            int valueIndex = line.IndexOf(" value=", nameEnd);
            string attributes = valueIndex < 0 ? line.Substring(nameEnd) : line.Substring(nameEnd, valueIndex - nameEnd);
            string typeName = ReadAttribute(attributes, "type");
            Type type = typeName != null ? FindType(typeName, isEditor) : null;
            if (type == null)
            {
                Debug.LogError("[CytaZa] Unable to find the type [" + typeName + "] of variable [" + name + "].");
                return;
            }
            // The key is the bare name without its path, so the first variable of a name is kept
            // and later ones are skipped, even when they are in other folders.
            if (variables.ContainsKey(name))
            {
                Debug.LogWarning("[CytaZa] Several variables found with the same name: " + name);
                return;
            }

            // A ScriptVariable of the found type is built by reflection, passing the name, the
            // path and addVarValue.
            IScriptVariable variable = Activator.CreateInstance(typeof(ScriptVariable<>).MakeGenericType(type), name, path, addVarValue) as IScriptVariable;
            variable.Library = library;
            // Only an explicit public="0" makes a variable non-public; a missing attribute counts
            // as public.
            variable.IsPublic = ReadAttribute(attributes, "public") != "0";

            // The value runs up to the last '>' on the line, and adding 7 skips the text "
            // value=".
            int valueEnd = line.LastIndexOf('>');
            if (valueIndex >= 0 && valueEnd > valueIndex)
            {
                valueIndex += 7;
                // With no node, no delayed binds and no parse utility, a link(...) gives a
                // DelayedOutputBind and obj(...) gives null. A null result leaves the type's
                // default.
                object value = ParseValue(null, library, name, line.Substring(valueIndex, valueEnd - valueIndex), type, isEditor, false, null);
                if (value != null)
                {
                    variable.SetValue(value);
                }
            }

            variables.Add(name, variable);
            // The variable is registered both by name and in the folder tree under its path.
            variableRoot.AddItem(path, variable);
        }

        private static string ReadAttribute(string text, string attribute)
        {
            // The leading space keeps "type" from matching inside a longer attribute name such as
            // "subtype". A missing attribute or one with no closing quote gives null.
            string start = " " + attribute + "=\"";
            int index = text.IndexOf(start);
            if (index < 0)
            {
                return null;
            }
            index += start.Length;
            int end = text.IndexOf('"', index);
            return end < 0 ? null : text.Substring(index, end - index);
        }

        internal static void SerializeVariableIntoFile(ScriptWriter writer, string tag, IScriptVariable variable)
        {
            // This writes the form that ParseVariableFromFile reads. When the value has no text,
            // value= is left out and the variable reads back as its type's default.
            string value = SerializeValue(variable.GetValue(), variable.Library);
            writer.WriteLine(string.Format("<{0} name=\"{1}\" type=\"{2}\" public=\"{3}\"{4}>", tag, variable.FullPath,
                GetTypeName(variable.InputType), variable.IsPublic ? "1" : "0", value != null ? " value=" + value : ""));
        }

        #endregion

        #region Display and checks

        internal static string GetValueString(Type type, object value)
        {
            // A destroyed Unity object compares equal to null through Unity's overloaded ==, so it
            // is shown as "null".
            if (value == null || (value is UnityEngine.Object && (UnityEngine.Object)value == null))
            {
                return "null";
            }
            if (value is UnityEngine.Object)
            {
                return ((UnityEngine.Object)value).name;
            }
            if (value is IScriptVariable)
            {
                return ((IScriptVariable)value).Name;
            }
            if (value is IFormattable)
            {
                // Invariant formatting keeps a decimal point in the display, as in 1.5.
                return ((IFormattable)value).ToString(null, Invariant);
            }
            return value.ToString();
        }

        internal static string GetVarTypeShortName(Type type)
        {
            // The display name, such as "int" or "Vector3", without the namespace.
            return GetTypeName(type, false);
        }

        internal static bool IsInputStringSet(InputPort<string> inputPort)
        {
            // With a default value, "set" means a non-empty string; without one the input's own
            // IsSet decides.
            return inputPort.HasDefaultValue ? !string.IsNullOrEmpty(inputPort.DefaultValue) : inputPort.IsSet();
        }

        internal static bool IsInputBetween(InputPort inputPort, float min, float max)
        {
            // An input with no default value passes, since this check only judges a fixed value.
            if (!inputPort.HasDefaultValue)
            {
                return true;
            }
            double value = Convert.ToDouble(inputPort.GetDefaultValue(), Invariant);
            // The bounds are inclusive; for example, with min 0 and max 1, the value 1.0 passes.
            return value >= min && value <= max;
        }

        internal static bool IsInputAbove(InputPort inputPort, float min)
        {
            if (!inputPort.HasDefaultValue)
            {
                return true;
            }
            // The bound is inclusive, so a value equal to min passes.
            return Convert.ToDouble(inputPort.GetDefaultValue(), Invariant) >= min;
        }

        #endregion

        #region Assets

        /// <summary>
        /// Finds an asset by its GUID through the editor's asset database. A player has no asset
        /// database: assets are reached only through the objects a ReferenceDB registers.
        /// </summary>
        internal static UnityEngine.Object GetObjectByGUID(Guid guid)
        {
            return null;
        }

        internal static UnityEngine.Object GetObjectByGUID(Guid guid, Type type)
        {
            return null;
        }

        #endregion
    }
}
