using System;

namespace CytaZa
{
    public abstract class InputPort
    {
        protected Type inputType;
        protected TypeCode inputTypeCode;
        private bool allowBinding = true;
        private bool allowDefaultValue = true;
        internal ScriptNode parentNode = null;
        internal int portIndex;
        internal string fieldName;
        internal string displayName;
        internal string description;
        internal Attribute[] attributes = null;
        private bool isSceneRef = false;
        private Guid sceneRefGuid = Guid.Empty;

        #region Public Methods
        /// <summary>
        /// Whether this port has a variable bound to it.
        /// </summary>
        public abstract bool HasVariableBound
        {
            get;
        }

        /// <summary>
        /// Whether this port has a port bound to it.
        /// </summary>
        public abstract bool HasPortBound
        {
            get;
        }

        /// <summary>
        /// Whether the port has a default value.
        /// </summary>
        public abstract bool HasDefaultValue
        {
            get;
        }

        /// <summary>
        /// Whether this port can be null.
        /// </summary>
        public abstract bool CanBeNull
        {
            get;
        }

        /// <summary>
        /// Get the value of the input direct from this port...
        /// </summary>
        /// <returns>The raw string value for this input port.</returns>
        public abstract string GetValueString();

        /// <summary>
        /// Get the variable that was bound to this port...
        /// </summary>
        /// <returns></returns>
        public abstract IScriptVariable GetBoundVariable();

        /// <summary>
        /// Get the port that was bound to this port...
        /// </summary>
        /// <returns></returns>
        public abstract OutputPort GetBoundPort();

        /// <summary>
        /// Get the default value that was bound to this port...
        /// </summary>
        /// <returns></returns>
        public abstract object GetDefaultValue();

        /// <summary>
        /// Get the original value that was bound to this port...
        /// </summary>
        /// <returns></returns>
        public abstract object GetOriginalValue();

        /// <summary>
        /// Bind a variable to this port...
        /// </summary>
        /// <param name="variable"></param>
        public abstract void SetBoundVariable(IScriptVariable variable);

        /// <summary>
        /// Bind a port to this port...
        /// </summary>
        /// <param name="port"></param>
        public abstract void SetBoundPort(OutputPort port);

        /// <summary>
        /// Set the default value of this port...
        /// </summary>
        /// <param name="port"></param>
        public abstract void SetDefaultValue(object defaultValue);

        /// <summary>
        /// Reset the port to the default value specified in the script...
        /// </summary>
        public abstract void ResetToOriginal();

        /// <summary>
        /// Set the default zero value and eliminate all binding...
        /// </summary>
        public abstract void SetDefaultZeroNull();

        /// <summary>
        /// Whether this port can bind to a variable...
        /// </summary>
        /// <param name="variable"></param>
        /// <returns></returns>
        public abstract bool CanBind(IScriptVariable variable);

        /// <summary>
        /// Whether this port can bind to a port...
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public abstract bool CanBind(OutputPort port);

        /// <summary>
        /// Whether the port is set...
        /// </summary>
        /// <returns></returns>
        public abstract bool IsSet();

        /// <summary>
        /// Whether the port is set or the value is non-zero...
        /// </summary>
        /// <returns></returns>
        public abstract bool IsSetOrNonZero();

        /// <summary>
        /// Create a proxy for this port...
        /// </summary>
        /// <param name="stage"></param>
        /// <returns></returns>
        public abstract InputPort CreateProxy(ScriptStage stage, ScriptNode parentNode);

        /// <summary>
        /// Create a tunnel for this port...
        /// </summary>
        /// <param name="stage"></param>
        /// <returns></returns>
        public abstract InputPort CreateTunnel(ScriptStage stage, ScriptNode parentNode);

        /// <summary>
        /// Create a default value tunnel based on an external value...
        /// </summary>
        /// <param name="stage"></param>
        /// <returns></returns>
        public abstract InputPort CreateTunnel(ScriptStage stage, ScriptNode parentNode, object defaultValue);
        #endregion 

        /// <summary>
        /// Construct an InputPort...
        /// </summary>
        /// <param name="inputType"></param>
        public InputPort(Type inputType)
        {
            this.inputType = inputType;
            // The TypeCode is computed once at construction, so callers can switch on it without
            // calling GetTypeCode each time.
            this.inputTypeCode = Type.GetTypeCode(inputType);
        }

        #region Public Properties
        /// <summary>
        /// Get the acceptable input type of this port...
        /// </summary>
        public virtual Type InputType
        {
            get { return inputType; }
        }

        /// <summary>
        /// Get the acceptable input type code of this port...
        /// </summary>
        public virtual TypeCode InputTypeCode
        {
            get { return inputTypeCode; }
        }

        /// <summary>
        /// Get the actual runtime type of whatever this input port references at any given time...
        /// </summary>
        /// <returns></returns>
        public Type GetValueType()
        {
            // First get anything bound to us...
            OutputPort port = GetBoundPort();
            // The type comes from a bound port first, then a bound variable, then the default
            // value. GetRawValue checks the variable before the port.
            if (port != null)
            {
                // Ports first...
                return port.OutputType;
            }
            IScriptVariable variable = GetBoundVariable();
            if(variable != null)
            {
                // Variables...
                return variable.InputType;
            }
            object defaultValue = GetDefaultValue();
            if(defaultValue != null)
            {
                // This is the runtime type of the default, which may be more specific than
                // InputType.
                return defaultValue.GetType();
            }
            // Otherwise, return NULL...
            return null;
        }

        /// <summary>
        /// Get the real value for evaluation...
        /// </summary>
        /// <returns></returns>
        public object GetRawValue()
        {
            IScriptVariable variable = GetBoundVariable();
            OutputPort port = GetBoundPort();
            // A bound variable takes precedence over a bound port when reading the value. With
            // neither, the default value is used.
            if (variable != null)
            {
                return variable.GetValue();
            }
            else if (port != null)
            {
                return port.GetValue();
            }
            return GetDefaultValue();
        }

        /// <summary>
        /// Copy the binding or default value of this port onto another port in a stage...
        /// </summary>
        /// <param name="stage"></param>
        /// <param name="node"></param>
        /// <param name="port"></param>
        public void CopyTo(ScriptStage stage, ScriptNode node, InputPort port)
        {
            // Copies the binding onto a port in another stage. Bound things are looked up again by
            // name or connect string in that stage, so the copy never points back into this port's
            // stage.
            if (HasPortBound)
            {
                // Find the matching output port in the target stage...
                OutputPort boundPort = GetBoundPort();
                string connectString = boundPort.ConnectString;
                OutputPort targetPort = stage.FindOutputPort(connectString);
                if (targetPort != null)
                {
                    port.SetBoundPort(targetPort);
                }
                else
                {
                    // Not found yet, so bind it later...
                    node.AddLateBinding(port, connectString);
                }
            }
            else if (HasVariableBound)
            {
                IScriptVariable boundVariable = GetBoundVariable();
                // Locals belong to a stage, so the same-named local in the target stage is used.
                // If there is none, the port is left unbound.
                if (boundVariable.IsLocal)
                {
                    // Locals come from the target stage...
                    IScriptVariable localVariable = stage.FindVariable(boundVariable.Name);
                    if (localVariable != null)
                    {
                        port.SetBoundVariable(localVariable);
                    }
                }
                else if (boundVariable.IsGlobal)
                {
                    // Globals are shared...
                    port.SetBoundVariable(boundVariable);
                }
                else
                {
                    // Otherwise look in the variable's library, or the stage's...
                    ScriptLibrary library = boundVariable.Library;
                    if (library == null)
                    {
                        // A variable without a library resolves through the target stage's
                        // library. A library with no matching name leaves the port unbound.
                        library = stage.Library;
                    }
                    IScriptVariable libraryVariable = library.FindVariable(boundVariable.Name);
                    if (libraryVariable != null)
                    {
                        port.SetBoundVariable(libraryVariable);
                    }
                }
            }
            else
            {
                object defaultValue = GetDefaultValue();
                // A variable stored as a default value is resolved with the same local, library
                // and global rules as a bound variable.
                if (defaultValue is IScriptVariable)
                {
                    // Variables held as default values get resolved the same way...
                    IScriptVariable variable = defaultValue as IScriptVariable;
                    if (variable.IsLocal)
                    {
                        // If the target stage has no such local, the copied default becomes null.
                        defaultValue = stage.FindVariable(variable.Name);
                    }
                    else if (!variable.IsGlobal)
                    {
                        ScriptLibrary library = variable.Library;
                        if (library == null)
                        {
                            library = stage.Library;
                        }
                        defaultValue = library.FindVariable(variable.Name);
                    }
                }
                // Defaults that are not variables are passed to the target port unchanged.
                port.SetDefaultValue(defaultValue);
            }
        }

        /// <summary>
        /// Get the parent node of this port...
        /// </summary>
        public ScriptNode ParentNode 
        {
            get { return parentNode; }
        }

        /// <summary>
        /// The index of this port on this node...
        /// </summary>
        public int PortIndex
        {
            get { return portIndex; }
        }

        /// <summary>
        /// The field name for this port...
        /// </summary>
        public string FieldName
        {
            get { return fieldName; }
        }

        /// <summary>
        /// The display name for the port...
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
        }

        /// <summary>
        /// The hand-made connection string to this input port...
        /// </summary>
        public string ConnectString
        {
            get { return ScriptUtility.GetConnectionString(parentNode, fieldName); }
        }

        /// <summary>
        /// The description of this port...
        /// </summary>
        public string Description
        {
            get { return description; }
        }

        /// <summary>
        /// Get the attributes on this port...
        /// </summary>
        public Attribute[] Attributes
        {
            get { return attributes; }
        }

        /// <summary>
        /// Whether this port is a scene reference...
        /// </summary>
        /// <returns></returns>
        public bool IsSceneRef
        {
            get { return isSceneRef; }
            protected set 
            {
                // The parent node is only notified when the flag actually changes, and only if the
                // port has a parent node.
                if (isSceneRef != value)
                {
                    isSceneRef = value;
                    if (parentNode != null)
                    {
                        if (isSceneRef)
                        {
                            parentNode.SetHasSceneConnections();
                        }
                        else
                        {
                            // Clearing the flag asks the node to recompute, because other ports
                            // may still hold scene references.
                            parentNode.RefreshHasSceneConnections();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The GUID of this reference...
        /// </summary>
        public Guid SceneRefGuid
        {
            get { return sceneRefGuid; }
        }

        /// <summary>
        /// Whether this port allows bindings..
        /// </summary>
        public bool AllowBindings
        {
            get { return allowBinding; }
            set 
            {
                if (allowBinding != value)
                {
                    allowBinding = value;
                    // De-allow...
                    if (!allowBinding)
                    {
                        // Detect if we are already bound...
                        if (GetBoundPort() != null || GetBoundVariable() != null)
                        {
                            // Clear defaults to avoid unbound defaults that don't work...
                            SetDefaultZeroNull();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Whether defaults are allowed on input port...
        /// </summary>
        public bool AllowDefaultValue
        {
            get { return allowDefaultValue; }
            set { allowDefaultValue = value; }
        }

        /// <summary>
        /// Whether this port represents an array...
        /// </summary>
        public virtual bool IsArray
        {
            get { return false; }
        }

        #endregion 

        #region Protected Methods
        internal void RemoveSceneReference()
        {
            // Does nothing unless the port is currently a scene reference. Afterward the GUID is
            // always Empty.
            if (isSceneRef)
            {
                // Mark not scene ref...
                IsSceneRef = false;
                // Release the previous GUID...
                if (!parentNode.Library.IsReadOnly)
                {
                    ScriptManager.ReleaseSceneReferenceGUID(sceneRefGuid);
                }
                sceneRefGuid = Guid.Empty;
            }
        }

        internal void SetSceneReference()
        {
            // Calling this again on a port that is already a scene reference keeps its existing
            // GUID.
            if (!isSceneRef)
            {
                IsSceneRef = true;
                // In a read-only library, no GUID is allocated, so SceneRefGuid stays Empty.
                if (!parentNode.Library.IsReadOnly)
                {
                    sceneRefGuid = ScriptManager.GetNewSceneRefGUID();
                }
            }
        }

        internal void SetSceneReference(Guid refGuid)
        {
            if (!isSceneRef)
            {
                IsSceneRef = true;
                if (refGuid != Guid.Empty)
                {
                    // A read-only library keeps the given GUID without registering it. Otherwise,
                    // the GUID is kept only if registration succeeds, and a fresh one replaces it
                    // when registration fails.
                    if (parentNode.Library.IsReadOnly || ScriptManager.RegisterSceneReferenceGUID(refGuid))
                    {
                        sceneRefGuid = refGuid;
                    }
                    else
                    {
                        sceneRefGuid = ScriptManager.GetNewSceneRefGUID();
                    }
                }
                else
                {
                    // An empty GUID is replaced by a new one, except in a read-only library, where
                    // it stays Empty.
                    if (!parentNode.Library.IsReadOnly)
                    {
                        sceneRefGuid = ScriptManager.GetNewSceneRefGUID();
                    }
                }
            }
        }// SetSceneReference(Guid refGuid)
        #endregion 

        #region Public Methods
        /// <summary>
        /// Find an attribute on this port, if it exists, otherwise return null...
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetAttribute<T>() where T : Attribute
        {
            if(attributes != null)
            {
                for(int i = 0; i < attributes.Length; ++i)
                {
                    // The first attribute assignable to T is returned. It may be a subclass of T.
                    if(attributes[i] is T)
                    {
                        return attributes[i] as T;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Whether an attribute exists on this port...
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public bool HasAttribute<T>() where T : Attribute
        {
            if (attributes != null)
            {
                for (int i = 0; i < attributes.Length; ++i)
                {
                    if (attributes[i] is T)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion 
    }
}
