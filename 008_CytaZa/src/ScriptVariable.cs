/*
 * A named, typed script variable that holds a value of type T and places itself in the editor
 * hierarchy by an optional slash-separated path. It can also be qualified by its owning
 * ScriptLibrary. Subclasses can override Value, IsGlobal and IsReadOnly; GlobalScriptVariable uses
 * this to serve engine data. ToString builds a display label once and caches it; setters that
 * change the name or visibility clear the cache. SetValue checks the runtime type before storing a
 * value.
 */
using System;
using UnityEngine;


namespace CytaZa
{
    public class ScriptVariable<T> : IScriptVariable, IHierarchyItem
    {
        private ScriptLibrary library = null;

        /// <summary>
        /// Starts true; the IsPublic setter cannot change it for global or local variables, so
        /// those always stay public.
        /// </summary>
        private bool isPublic = true;
        private bool isLocal = false;

        private string variableName = null;
        private string variablePath = null; // Old "group" concept
        private string variableTooltip = null;
        private string variableNiceName = null; // Nice versions of name (not used, but can be in the future)

        private T val = default(T);

        /// <summary>
        /// Cached ToString result; null means it must be rebuilt on the next call.
        /// </summary>
        private string textRepresentation = null;
        
        public string Name
        {
            get { return variableName; }
            // Renaming also clears the nice name and the cached label, because both were based on
            // the old name.
            set { variableName = value; variableNiceName = null; textRepresentation = null; }
        }

        public string NiceName
        {
            get { return variableNiceName; }
            set { variableNiceName = value; }
        }

        public string Path
        {
            get { return variablePath; }
            set { variablePath = value; }
        }

        /// <summary>
        /// With path "Enemies/AI" and name "speed", this gives "Enemies/AI/speed"; a null or empty
        /// path gives just "speed".
        /// </summary>
        public string FullPath
        {
            get
            {
                if (String.IsNullOrEmpty(variablePath))
                    return variableName;
                else
                    return variablePath + '/' + variableName;
            }
        }

        public string TooltipText
        {
            get { return variableTooltip; }
            set { variableTooltip = value; }
        }

        public virtual bool IsGlobal
        {
            get { return false; }
        }

        public bool IsLocal
        {
            get { return isLocal; }
        }

        public virtual bool IsReadOnly
        {
            get { return false; }
        }

        public bool IsPublic
        {
            get { return isPublic; }
            // Writes are silently ignored for global and local variables.
            set { if (!IsGlobal && !isLocal) { isPublic = value; textRepresentation = null; } }
        }

        public bool IsPrivate
        {
            get { return !isPublic; }
        }

        public ScriptLibrary Library
        {
            get { return library; }
            set { library = value; }
        }

        /// <summary>
        /// With no library, this is the bare name; otherwise it is library name, dot, variable
        /// name, for example "Lib.speed".
        /// </summary>
        public string LibraryPath
        {
            get
            {
                if (library == null)
                    return variableName;
                else
                    return library.Name + '.' + variableName;
            }
        }

        public Type InputType
        {
            get { return typeof(T); }
        }

        public virtual T Value
        {
            get { return val; }
            set { val = value; }
        }

        public string HierarchyText
        {
            get { return ToString(); }
        }

        public string HierarchyPath
        {
            get { return variablePath; }
        }

        public string HierarchyTooltip
        {
            get { return variableTooltip; }
        }


        /// <summary>
        /// The name must not be null, but the path may be null, which means the hierarchy root.
        /// </summary>
        public ScriptVariable(string variableName, string variablePath, bool isLocal)
        {
            if (variableName == null)
                throw new ArgumentNullException("variableName", "The variable name cannot be null.");

            this.variableName = variableName;
            this.variablePath = variablePath;
            this.isLocal = isLocal;
        }

        /// <summary>
        /// Globals never move. An empty path becomes null, so the root is always represented by
        /// null. Library must be set before calling, since SetModified is called on it.
        /// </summary>
        public void MoveInHierarchy(string newPath)
        {
            if (!IsGlobal)
            {
                if (newPath != null && newPath.Length == 0)
                    newPath = null;

                variablePath = newPath;
                library.SetModified();
            }
        }

        public object GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Any value that is not a T, including null, stores default(T). For example, SetValue(5)
        /// on a float variable stores 0, because a boxed int is not a float.
        /// </summary>
        public void SetValue(object value)
        {
            if (value is T)
            {
                Value = (T)value;
            }
            else
            {
                Value = default(T);
            }
        }

        /// <summary>
        /// Checks run in this order: enum, string, Unity object, array, other non-null value, and
        /// null last. A string of 8 or more characters is cut to its first 5 plus "...", so "Hello
        /// World" becomes "Hello...". A null array prints a length of 0, for example "Int32[0]".
        /// </summary>
        public string GetValueString()
        {
            Type type = typeof(T);

            if (type.IsEnum)
            {
                return val.ToString();
            }
            else if (val is string)
            {
                string str = val as string;
                if (str.Length < 8)
                    return str;
                else
                    return String.Format("{0}...", str.Substring(0, 5));
            }
            else if (val is UnityEngine.Object)
            {
                return (val as UnityEngine.Object).name;
            }
            else if (type.IsArray)
            {
                Type elType = type.GetElementType();
                Array arr = val as Array;
                int arrLen = (arr != null) ? arr.Length : 0;
                return elType.Name + '[' + arrLen + ']';
            }
            else if (val != null)
            {
                return val.ToString();
            }
            else
            {
                return "null";
            }
        }

        /// <summary>
        /// Always creates a plain ScriptVariable&lt;T&gt;, whatever the runtime type of the source.
        /// The nice name is not copied and the label cache starts empty. A reference-type value is
        /// shared with the source, not cloned.
        /// </summary>
        public IScriptVariable CreateCopy()
        {
            return new ScriptVariable<T>(variableName, variablePath, isLocal) { library = library, val = val, isPublic = isPublic, variableTooltip = variableTooltip };
        }

        /// <summary>
        /// The label is "name (short type)", with " *private*" appended for private variables.
        /// </summary>
        public override string ToString()
        {
            if (textRepresentation == null)
            {
                string typeStr = ScriptUtility.GetVarTypeShortName(InputType);

                if (isPublic)
                {
                    textRepresentation = String.Format("{0} ({1})", variableName, typeStr);
                }
                else
                {
                    textRepresentation = String.Format("{0} ({1}) *private*", variableName, typeStr);
                }
            }

            return textRepresentation;
        }
    }
}
