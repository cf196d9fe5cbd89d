using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Text;
using UnityEngine;

namespace CytaZa
{
    /// <summary>
    /// Base of scriptable nodes.
    /// </summary>
    public abstract class ScriptNode : IDisposable
    {
        #region Types

        /// <summary>
        /// Flags to indicate common behavior of the node.
        /// </summary>
        [Flags]
        public enum NodeFlags
        {
            /// <summary>
            /// No node flags (default).
            /// </summary>
            None = 0,

            /// <summary>
            /// Node has variable port count and the extra ports are
            /// defined in "GatherExtraInputPorts", "GatherExtraOutputPorts" and "GatherExtraTriggerPorts".
            /// </summary>
            IsDynamic = 0x1,

            /// <summary>
            /// Hides the standard 'finished' trigger port from the node in the editor.
            /// </summary>
            HideOnFinishedTrigger = 0x2,

            /// <summary>
            /// Unity specific: Allow only one instance of this type added to a library.
            /// </summary>
            AllowOnlyOne = 0x04
        }

        /// <summary>
        /// Helper class for defining extra ports in nodes with the "IsDynamic" node flag.
        /// </summary>
        protected class ExtraInputPort
        {
            /// <summary>
            /// The input port of this extra port.
            /// </summary>
            public readonly InputPort port;

            /// <summary>
            /// The extra port's name.
            /// </summary>
            public readonly string portName;

            /// <summary>
            /// The extra port's description.
            /// </summary>
            public readonly string portDescription;

            /// <summary>
            /// The extra field names. When saving and loading, a node uses the fields to save and load its values.
            /// </summary>
            public readonly string fieldName;

            /// <summary>
            /// Field attributes to assign to this port; ignored outside of the editor.
            /// </summary>
            public readonly Attribute[] fieldAttributes;

            /// <summary>
            /// Creates a new input port definition.
            /// </summary>
            /// <param name="port">The port object.</param>
            /// <param name="portName">Name of the extra port.</param>
            /// <param name="portDescription">The extra port's description.</param>
            public ExtraInputPort(InputPort port, string portName, string portDescription)
            {
                this.port = port;
                this.portName = portName;
                this.portDescription = portDescription;
                fieldName = null;
                fieldAttributes = null;
            }

            /// <summary>
            /// Creates a new input port definition.
            /// </summary>
            /// <param name="port">The port object.</param>
            /// <param name="portName">Name of the extra port.</param>
            /// <param name="portDescription">The extra port's description.</param>
            /// <param name="fieldName">The extra field names. When saving and loading, a node uses the fields to
            /// save and load its values.</param>
            public ExtraInputPort(InputPort port, string portName, string portDescription, string fieldName)
            {
                this.port = port;
                this.portName = portName;
                this.portDescription = portDescription;
                this.fieldName = fieldName;
                fieldAttributes = null;
            }

            /// <summary>
            /// Creates a new input port definition.
            /// </summary>
            /// <param name="port">The port object.</param>
            /// <param name="portName">Name of the extra port.</param>
            /// <param name="portDescription">The extra port's description.</param>
            /// <param name="fieldName">The extra field names. When saving and loading, a node uses the fields to
            /// save and load its values.</param>
            /// <param name="fieldAttributes">Field attributes to assign to this port; ignored outside of the editor.
            /// </param>
            public ExtraInputPort(InputPort port, string portName, string portDescription, string fieldName,
                Attribute[] fieldAttributes)
            {
                this.port = port;
                this.portName = portName;
                this.portDescription = portDescription;
                this.fieldName = fieldName;
                this.fieldAttributes = fieldAttributes;
            }
        }

        /// <summary>
        /// Helper class for defining extra ports in nodes with the "IsDynamic" node flag.
        /// </summary>
        protected class ExtraOutputPort
        {
            /// <summary>
            /// The output port of this extra port.
            /// </summary>
            public readonly OutputPort port;

            /// <summary>
            /// The extra port's name.
            /// </summary>
            public readonly string portName;

            /// <summary>
            /// The extra port's description.
            /// </summary>
            public readonly string portDescription;

            /// <summary>
            /// The extra field names. When saving and loading, a node uses the fields to save and load its values.
            /// </summary>
            public readonly string fieldName;

            /// <summary>
            /// Creates a new output port definition.
            /// </summary>
            /// <param name="port">The port object.</param>
            /// <param name="portName">Name of the extra port.</param>
            /// <param name="portDescription">The extra port's description.</param>
            public ExtraOutputPort(OutputPort port, string portName, string portDescription)
            {
                this.port = port;
                this.portName = portName;
                this.portDescription = portDescription;
                fieldName = null;
            }

            /// <summary>
            /// Creates a new output port definition.
            /// </summary>
            /// <param name="port">The port object.</param>
            /// <param name="portName">Name of the extra port.</param>
            /// <param name="portDescription">The extra port's description.</param>
            /// <param name="fieldName">The extra field name of the port. When saving and loading, a node uses the
            /// field name to save and load its values.</param>
            public ExtraOutputPort(OutputPort port, string portName, string portDescription, string fieldName)
            {
                this.port = port;
                this.portName = portName;
                this.portDescription = portDescription;
                this.fieldName = fieldName;
            }
        }

        /// <summary>
        /// Helper class for defining extra ports in nodes with the "IsDynamic" node flag.
        /// </summary>
        protected class ExtraTriggerPort
        {
            /// <summary>
            /// The output port of this extra port.
            /// </summary>
            public readonly TriggerPort port;

            /// <summary>
            /// The extra port's name.
            /// </summary>
            public readonly string portName;

            /// <summary>
            /// The extra port's description.
            /// </summary>
            public readonly string portDescription;

            /// <summary>
            /// The extra field name of the port. When saving and loading, a node uses the field name to save
            /// and load its values.
            /// </summary>
            public readonly string fieldName;

            /// <summary>
            /// Creates a new trigger port definition.
            /// </summary>
            /// <param name="port">The port object.</param>
            /// <param name="portName">Name of the extra port.</param>
            /// <param name="portDescription">The extra port's description.</param>
            public ExtraTriggerPort(TriggerPort port, string portName, string portDescription)
            {
                this.port = port;
                this.portName = portName;
                this.portDescription = portDescription;
                fieldName = null;
            }

            /// <summary>
            /// Creates a new trigger port definition.
            /// </summary>
            /// <param name="port">The port object.</param>
            /// <param name="portName">Name of the extra port.</param>
            /// <param name="portDescription">The extra port's description.</param>
            /// <param name="fieldName">The extra field name of the port. When saving and loading, a node uses the field
            /// name to save and load its values.</param>
            public ExtraTriggerPort(TriggerPort port, string portName, string portDescription, string fieldName)
            {
                this.port = port;
                this.portName = portName;
                this.portDescription = portDescription;
                this.fieldName = fieldName;
            }
        }

        #endregion

        // Node variables

        #region Private variables

        private const float BaseHeight = 22.0f;
        private const float BaseWidth = 200.0f;
        private const float HeightPerPort = 18.0f;

        private ulong id;
        private bool isModified;
        private bool ignoreModifications;
        private NodeFlags nodeFlags;
        private bool isDisposing;

        private ScriptStage parentStage;
        private string cachedName;
        private string sourcePath;
        private bool isScriptInitialized;
        private bool isStageInitialized;

        private InputPort[] inputPorts;
        private InputPort[] visibleInputPorts;
        private string[] inputPortFieldName;
        private int inputPortExtraCount;

        private OutputPort[] outputPorts;
        private OutputPort[] visibleOutputPorts;
        private string[] outputPortFieldName;
        private int outputPortExtraCount;

        private TriggerPort[] triggerPorts;
        private TriggerPort[] visibleTriggerPorts;
        private string[] triggerPortFieldName;
        private int triggerPortExtraCount;

        private System.Reflection.FieldInfo[] scriptNodeProperties;

        private Vector2 position = Vector2.zero;
        private Vector2 size = Vector2.zero;
        private Rect bounds;
        private bool hasSize;

        private string comment;

        private bool hasSceneConnections;
        private bool hasBreakpoint;

        private List<ScriptUtility.DelayedOutputBind> delayedOutputBinds;

        #endregion

        #region Public variables

        /// <summary>
        /// Gets the background color of the node.
        /// </summary>
        public abstract Color BackgroundColor { get; }

        /// <summary>
        /// Gets the unique ID of the node.
        /// </summary>
        public ulong ID
        {
            get { return id; }
        }

        /// <summary>
        /// Gets whether the node has been disposed yet (dispose is in process).
        /// </summary>
        public bool IsDisposing
        {
            get { return isDisposing; }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Get the stage instance this node belong to.
        /// </summary>
        public ScriptStage Stage
        {
            get { return parentStage; }
            internal set
            {
                parentStage = value;
                // The source path includes the stage's path, so the cached value is cleared
                // whenever the stage changes.
                sourcePath = null;
            }
        }

        /// <summary>
        /// Checks whether the script is an editor script executed in the editor (outside of play mode).
        /// </summary>
        public bool IsEditorScript
        {
            get { return parentStage.IsEditorScript; }
        }

        /// <summary>
        /// Get the library this node belong to.
        /// </summary>
        public ScriptLibrary Library
        {
            get { return parentStage.Library; }
        }

        /// <summary>
        /// Gets the linked script executor. null if linked to unity object is invalid.
        /// </summary>
        public Script LinkedScript
        {
            get { return parentStage.LinkedScript; }
        }

        /// <summary>
        /// Gets the linked script executor. null if linked to unity object is invalid.
        /// </summary>
        public IScriptExecutor LinkedExecutor
        {
            get { return parentStage.LinkedScript; }
        }

        /// <summary>
        /// Name of the node. It should not be considered unique.
        /// </summary>
        public string NodeName
        {
            get
            {
                if (cachedName == null)
                {
                    cachedName = GetNodeName();
                }
                return cachedName;
            }
        }

        /// <summary>
        /// An editor comment on the node.
        /// </summary>
        public string Comment
        {
            get { return comment; }
            set
            {
                comment = value;
                SetModified();
            }
        }

        /// <summary>
        /// Flags defining common behavior of the node.
        /// </summary>
        public NodeFlags Flags
        {
            get { return nodeFlags; }
            protected set { nodeFlags = value; }
        }

        /// <summary>
        /// If has been initialized on story.
        /// </summary>
        public bool IsStoryInitialized
        {
            get { return isScriptInitialized; }
        }

        /// <summary>
        /// If has been initialized on stage.
        /// </summary>
        public bool IsStageInitialized
        {
            get { return isStageInitialized; }
        }

        /// <summary>
        /// The on screen center position of the node in nodes. Can also be set with SetPosition.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
        }

        /// <summary>
        /// The source path of the node. Which references which library the node resides in. It should be used for
        /// debugging purposes.
        /// </summary>
        public string SourcePath
        {
            get
            {
                if (sourcePath == null)
                {
                    sourcePath = string.Format("{0} > {1} (ID: {2})", parentStage.SourcePath, NodeName, id);
                }
                return sourcePath;
            }
        }

        /// <summary>
        /// The width of the node.
        /// </summary>
        public virtual float NodeWidth
        {
            get { return BaseWidth; }
        }

        /// <summary>
        /// The size (width and height only) of the node.
        /// </summary>
        public Vector2 Size
        {
            get
            {
                if (!hasSize)
                {
                    CalculateSize();
                }
                return size;
            }
        }

        /// <summary>
        /// The bounds of the node in editor space.
        /// </summary>
        public Rect Bounds
        {
            get { return bounds; }
        }

        /// <summary>
        /// The top left point of the node's bounds.
        /// </summary>
        public Vector2 TopLeft
        {
            get { return bounds.position; }
        }

        /// <summary>
        /// The top right point of the node's bounds.
        /// </summary>
        public Vector2 TopRight
        {
            get { return new Vector2(bounds.xMax, bounds.yMin); }
        }

        /// <summary>
        /// Collection of all input ports of the script node. Port index is the same as index in this collection.
        /// </summary>
        public InputPort[] InputPorts
        {
            get
            {
                if (inputPorts == null)
                {
                    GatherPorts();
                }
                return inputPorts;
            }
        }

        /// <summary>
        /// Collection of all input ports that are supposed to be visible in editor.
        /// </summary>
        public virtual InputPort[] VisibleInputPorts
        {
            get
            {
                if (visibleInputPorts == null)
                {
                    GatherPorts();
                }
                return visibleInputPorts;
            }
        }

        /// <summary>
        /// Collection of output ports.
        /// </summary>
        public OutputPort[] OutputPorts
        {
            get
            {
                if (outputPorts == null)
                {
                    GatherPorts();
                }
                return outputPorts;
            }
        }

        /// <summary>
        /// Collection of all output ports that are supposed to be visible in editor.
        /// </summary>
        public virtual OutputPort[] VisibleOutputPorts
        {
            get
            {
                if (visibleOutputPorts == null)
                {
                    GatherPorts();
                }
                return visibleOutputPorts;
            }
        }

        /// <summary>
        /// Collection of trigger input ports.
        /// </summary>
        public TriggerPort[] TriggerPorts
        {
            get
            {
                if (triggerPorts == null)
                {
                    GatherPorts();
                }
                return triggerPorts;
            }
        }

        /// <summary>
        /// Collection of all trigger ports that are supposed to be visible in editor.
        /// </summary>
        public virtual TriggerPort[] VisibleTriggerPorts
        {
            get
            {
                if (visibleTriggerPorts == null)
                {
                    GatherPorts();
                }
                return visibleTriggerPorts;
            }
        }

        /// <summary>
        /// Whether the node is culled and should not be drawn.
        /// </summary>
        public bool IsCulled { get; set; }

        /// <summary>
        /// Getter for the node's color.
        /// </summary>
        public virtual Color Color
        {
            get { return Color.white; }
        }

        /// <summary>
        /// Checks whether this node has scene references from one or more of its inputs.
        /// </summary>
        public bool HasSceneConnections
        {
            get { return hasSceneConnections; }
        }

        /// <summary>
        /// Gets whether there is a breakpoint on the node.
        /// </summary>
        public bool HasBreakpoint
        {
            get { return hasBreakpoint; }
            set { hasBreakpoint = value; }
        }

        /// <summary>
        /// Gets whether this node is currently the active breakpoint in the editor.
        /// </summary>
        public bool ActiveBreakpoint
        {
            get { return HasBreakpoint && ScriptDebugger.ActiveBreakpointNode == this; }
        }

        /// <summary>
        /// Checks whether the node is dynamic (has variable ports).
        /// </summary>
        public bool IsDynamic
        {
            get { return (nodeFlags & NodeFlags.IsDynamic) == NodeFlags.IsDynamic; }
        }

        #endregion

        #region Internal properties

        internal bool HasUnresolvedBinds
        {
            // Unresolved binds exist only while the list is non-null; LateBindings sets it to null
            // once every bind has resolved.
            get { return delayedOutputBinds != null; }
        }

        /// <summary>
        /// The Unity object used as context when logging messages about this node.
        /// </summary>
        internal UnityEngine.Object LoggingObject
        {
            get { return parentStage.LoggingObject; }
        }

        #endregion

        #region Setup and Clean up functions

        /// <summary>
        /// Creates a new script node.
        /// </summary>
        public ScriptNode()
        {
            // Flags come from the node register by concrete type, so every instance of a type
            // starts with the same flags.
            nodeFlags = ScriptNodeRegister.GetNodeFlags(this.GetType());
        }

        /// <summary>
        /// Cleans up the script node.
        /// </summary>
        public void Dispose()
        {
            // isDisposing is set before OnDisposing and before port cleanup so that SetModified
            // calls made during teardown are ignored.
            isDisposing = true;
            OnDisposing();

            if (inputPorts != null)
            {
                for (int i = 0; i < inputPorts.Length; i++)
                {
                    // Scene references are removed only when running in the editor.
                    if (Application.isEditor)
                    {
                        inputPorts[i].RemoveSceneReference();
                    }

                    if (inputPorts[i].HasDefaultValue)
                    {
                        TypeCode type = inputPorts[i].InputTypeCode;
                        if (type == TypeCode.Object)
                        {
                            Type inputType = inputPorts[i].InputType;
                            // Only reference-type defaults are reset to null, so the node no
                            // longer holds the referenced objects; enum and value-type defaults
                            // are kept.
                            if (!inputType.IsEnum && !inputType.IsValueType)
                            {
                                inputPorts[i].SetDefaultZeroNull();
                            }
                        }

                        // The parent link is cleared only for inputs that have a default value;
                        // other inputs keep their parent reference.
                        inputPorts[i].parentNode = null;
                    }
                }

                // Output and trigger arrays are assumed to exist whenever inputPorts does, because
                // GatherPorts fills all three together.
                for (int i = 0; i < outputPorts.Length; i++)
                {
                    outputPorts[i].ResetValue();
                    outputPorts[i].parentNode = null;
                    // Output ports are unregistered from the stage so that the stage no longer
                    // resolves connections to this node through them.
                    parentStage.UnregisterPort(outputPorts[i]);
                }

                for (int i = 0; i < triggerPorts.Length; i++)
                {
                    triggerPorts[i].ClearActions();
                    triggerPorts[i].parentNode = null;
                }
            }

            parentStage = null;
            inputPorts = null;
            inputPortFieldName = null;
            outputPorts = null;
            outputPortFieldName = null;
            triggerPorts = null;
            triggerPortFieldName = null;
            scriptNodeProperties = null;

            if (delayedOutputBinds != null)
            {
                delayedOutputBinds.Clear();
                delayedOutputBinds = null;
            }
        }

        /// <summary>
        /// Called when the node is being disposed.
        /// </summary>
        protected virtual void OnDisposing() { }
        #endregion

        #region Internal functions

        internal void Initialize(bool stage)
        {
            if (stage)
            {
                isStageInitialized = true;
            }
            else
            {
                isScriptInitialized = true;
            }
            OnInit(stage);
        }

        internal void Deinitialize(bool stage)
        {
            if (stage)
            {
                isStageInitialized = false;
            }
            else
            {
                isScriptInitialized = false;
            }
            OnDeinit(stage);
        }
        #endregion

        #region User functions

        /// <summary>
        /// Set the on screen center point of the node in editor space.
        /// </summary>
        public void SetPosition(Vector2 position)
        {
            this.position = position;
            CalculateBounds();
            SetModified();
        }

        /// <summary>
        /// Calls both the "EvaluateErrors" and the "EvaluateWarnings" functions.
        /// </summary>
        /// <param name="errorLevel">Is set to "Error" for an error and to "Warning" for a warning.</param>
        /// <param name="errorParam">When an error or warning occured, this is the name of the input/port
        /// causing the error.</param>
        /// <param name="errorText">When an error or warning occured, this is the details of the error for debugging.
        /// </param>
        /// <returns>Whether an error or warning occurred.</returns>
        internal bool EvaluateErrorsAndWarnings(out ScriptErrorLevel errorLevel, out string errorParam,
            out string errorText)
        {
            if (inputPorts == null)
            {
                GatherPorts();
            }

            if (EvaluateErrors(out errorParam, out errorText))
            {
                errorLevel = ScriptErrorLevel.Error;
                return true;
            }

            if (EvaluateWarnings(out errorParam, out errorText))
            {
                errorLevel = ScriptErrorLevel.Warning;
                return true;
            }

            // When no error or warning occurs, errorLevel is assigned only because it is an out
            // parameter.
            errorLevel = ScriptErrorLevel.Error; // Unused value
            errorParam = null;
            errorText = null;
            return false;
        }

        /// <summary>
        /// Override to provide custom error evaluation of the node.
        /// NOTE: Always call this function on all overrides, or the default checks will not occur!
        /// </summary>
        /// <param name="errorParam">When an error occured, this is the name of the input/port causing the error.</param>
        /// <param name="errorText">When an error occured, this is the details of the error for debugging.</param>
        /// <returns>Whether an error occurred.</returns>
        protected virtual bool EvaluateErrors(out string errorParam, out string errorText)
        {
            if (EvaluateInputErrors(inputPorts, out errorParam, out errorText))
            {
                return true;
            }

            errorParam = null;
            errorText = null;
            return false;
        }

        /// <summary>
        /// Override to provide custom warning evaluation of the node.
        /// NOTE: Always call this function on all overrides, or the default checks will not occur!
        /// </summary>
        /// <param name="errorParam">When a warning occured, this is the name of the input causing the warning.</param>
        /// <param name="errorText">When a warning occured, this is the details of the warning for debugging.</param>
        /// <returns>Whether a warning occurred.</returns>
        protected virtual bool EvaluateWarnings(out string errorParam, out string errorText)
        {
            if (EvaluateInputWarnings(inputPorts, out errorParam, out errorText))
            {
                return true;
            }

            errorParam = null;
            errorText = null;
            return false;
        }

        /// <summary>
        /// The default error evaluation of our node's input data. Follows the standard rules that Attributes are
        /// respected (Range, AllowNull, etc.) and will evaluate all input values implementing "IErrorEvaluated".
        /// </summary>
        /// <param name="inputPorts">Input ports to evaluate.</param>
        /// <param name="errorParam">When an error occured, this is the name of the input/port causing the error.</param>
        /// <param name="errorText">When an error occured, this is the details of the error for debugging.</param>
        /// <returns>True if an error occured.</returns>
        protected static bool EvaluateInputErrors(IEnumerable<InputPort> inputPorts, out string errorParam,
            out string errorText)
        {
            foreach (InputPort inputPort in inputPorts)
            {
                //
                // Evaluate that we have a value for every nulled input by default.
                //
                if (inputPort.CanBeNull)
                {
                    if (!inputPort.HasAttribute<AllowNullAttribute>())
                    {
                        // A string input counts as unset when it is empty as well as when it is
                        // null.
                        if (inputPort is InputPort<string>) // important special case for strings (considered null when 0 length as well).
                        {
                            if (!ScriptUtility.IsInputStringSet(inputPort as InputPort<string>))
                            {
                                errorParam = inputPort.DisplayName;
                                errorText = string.Format("The input '{0}' has not been set.", inputPort.DisplayName);
                                return true;
                            }
                        }
                        else if (!inputPort.IsSet())
                        {
                            errorParam = inputPort.DisplayName;
                            errorText = string.Format("The input '{0}' has not been set.", inputPort.DisplayName);
                            return true;
                        }
                    }

                    //
                    // Check any value evaluators
                    //
                    if (inputPort.HasDefaultValue)
                    {
                        object value = inputPort.GetDefaultValue();
                        if (value != null)
                        {
                            var evaluator = value as IErrorEvaluated;
                            if (evaluator != null && evaluator.EvaluateErrors(out errorText))
                            {
                                errorParam = inputPort.DisplayName;
                                return true;
                            }
                        }
                    }
                }
                //
                // Not nullable, but might have invalid values due to missing attributes (Range, AllowOnlyPositive)
                //
                else if (inputPort.HasDefaultValue)
                {
                    object value = inputPort.GetDefaultValue();
                    if (value != null)
                    {
                        if (inputPort.InputType.IsEnum)
                        {
                            // An enum value outside the defined members is rejected, unless the
                            // enum's definition includes that value.
                            if (!Enum.IsDefined(inputPort.InputType, value))
                            {
                                errorParam = inputPort.DisplayName;
                                errorText = string.Format("The input '{0}' is using an undefined value in Enum ({1}).",
                                    inputPort.DisplayName, value);
                                return true;
                            }
                        }
                        else
                        {
                            var comparable = value as IComparable;
                            if (comparable != null)
                            {
                                var range = inputPort.GetAttribute<RangeAttribute>();
                                var positive = inputPort.GetAttribute<AllowOnlyPositiveAttribute>();

                                // A Range attribute takes precedence; AllowOnlyPositive is checked
                                // only when there is no Range.
                                if (range != null)
                                {
                                    if (!ScriptUtility.IsInputBetween(inputPort, range.min, range.max))
                                    {
                                        errorParam = inputPort.DisplayName;
                                        errorText = string.Format("The input '{0}' must be set beween {1} and {2}.",
                                            inputPort.DisplayName, range.min, range.max);
                                        return true;
                                    }
                                }
                                else if (positive != null)
                                {
                                    // With allowZero the lower bound is 0, otherwise 1.
                                    if (!ScriptUtility.IsInputAbove(inputPort, positive.allowZero ? 0 : 1))
                                    {
                                        errorParam = inputPort.DisplayName;

                                        if (positive.allowZero)
                                        {
                                            errorText = string.Format("The input '{0}' must be set to a zero or " +
                                                                      "positive value.", inputPort.DisplayName);
                                        }
                                        else
                                        {
                                            errorText = string.Format("The input '{0}' must be set to a non-zero " +
                                                                      "positive value.", inputPort.DisplayName);
                                        }

                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            errorParam = null;
            errorText = null;
            return false;
        }

        /// <summary>
        /// The default warning evaluation of our node's input data. Follows the standard rules that Attributes are
        /// respected (Obsolete, etc.) and will evaluate all input values implementing "IErrorEvaluated".
        /// </summary>
        /// <param name="inputPorts">Input ports to evaluate.</param>
        /// <param name="errorParam">When an error occured, this is the name of the input/port causing the warning.</param>
        /// <param name="errorText">When an error occured, this is the details of the warning for debugging.</param>
        /// <returns>True if a warning occured.</returns>
        protected static bool EvaluateInputWarnings(IEnumerable<InputPort> inputPorts, out string errorParam,
            out string errorText)
        {
            foreach (InputPort inputPort in inputPorts)
            {
                // An obsolete input warns only when set or non-zero, so a node that leaves it
                // untouched stays quiet.
                if (inputPort.HasAttribute<ObsoleteAttribute>() && inputPort.IsSetOrNonZero())
                {
                    var obsolete = inputPort.GetAttribute<ObsoleteAttribute>();

                    errorParam = inputPort.DisplayName;
                    if (string.IsNullOrEmpty(obsolete.Message))
                    {
                        errorText = string.Format("The input '{0}' is obsolete. It will be deleted in the future.",
                            inputPort.DisplayName);
                    }
                    else
                    {
                        errorText = obsolete.Message;
                    }

                    return true;
                }

                if (inputPort.HasDefaultValue && inputPort.CanBeNull)
                {
                    object value = inputPort.GetDefaultValue();
                    if (value != null)
                    {
                        var evaluator = value as IErrorEvaluated;
                        if (evaluator != null && evaluator.EvaluateWarnings(out errorText))
                        {
                            errorParam = inputPort.DisplayName;
                            return true;
                        }
                    }
                }
            }

            errorParam = null;
            errorText = null;
            return false;
        }
        #endregion

        #region Scene refs handling

        /// <summary>
        /// Restores missing scene object references on the input ports that hold scene references.
        /// </summary>
        public void RefreshSceneReferences()
        {
            // isModified is temporarily set to true so that SetDefaultValue calls made while
            // restoring references do not mark the stage as modified; the previous value is put
            // back at the end.
            bool oldIsModified = isModified;
            isModified = true;

            Type unityObjectType = typeof (UnityEngine.Object);
            for (int i = 0; i < inputPorts.Length; i++)
            {
                Type valueInputType = inputPorts[i].InputType;
                if (inputPorts[i].IsSceneRef &&
                    inputPorts[i].HasDefaultValue &&
                    inputPorts[i].InputTypeCode == TypeCode.Object)
                {
                    if (valueInputType.IsArray)
                    {
                        Type elementType = valueInputType.GetElementType();
                        // Only arrays whose element type is UnityEngine.Object or derives from it
                        // are handled; other arrays are skipped.
                        if (!elementType.IsSubclassOf(unityObjectType) &&
                            !elementType.TypeHandle.Equals(unityObjectType.TypeHandle) &&
                            !elementType.TypeHandle.Equals(unityObjectType.TypeHandle))
                        {
                            continue;
                        }

                        var arrayObj = inputPorts[i].GetDefaultValue() as Array;
                        if (arrayObj != null)
                        {
                            for (int arrayIndex = 0; arrayIndex < arrayObj.Length; arrayIndex++)
                            {
                                UnityEngine.Object unityObj = arrayObj.GetValue(arrayIndex) as UnityEngine.Object;
                                // A null element may be a reference that was meant to be null or
                                // one lost when no inspector context was available, so a lookup by
                                // GUID is tried for both.
                                if (unityObj == null)
                                {
                                    // Did the inspector context give us a null value because the scene reference is supposed to be null, or because we don't have an inspector context?
                                    Guid refGuid = inputPorts[i].SceneRefGuid;
                                    string fieldName = inputPorts[i].fieldName;
                                    // Passing the element index makes the lookup key
                                    // "field[index]", not the plain field name.
                                    unityObj = FindSceneObject(refGuid, arrayIndex, fieldName);
                                    if (unityObj == null)
                                    {
                                        WarnAboutSceneRefMissing(inputPorts[i], refGuid);
                                    }

                                    // The array is changed in place; when the lookup also fails,
                                    // null is written back.
                                    arrayObj.SetValue(unityObj, arrayIndex);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!valueInputType.IsSubclassOf(unityObjectType) &&
                            !valueInputType.TypeHandle.Equals(unityObjectType.TypeHandle) &&
                            !valueInputType.TypeHandle.Equals(unityObjectType.TypeHandle))
                        {
                            continue;
                        }

                        var unityObj = inputPorts[i].GetDefaultValue() as UnityEngine.Object;
                        if (unityObj == null)
                        {
                            // Did the inspector context give us a null value because the scene refrence is supposed to
                            // be null, or because we don't have an inspector context?
                            Guid refGuid = inputPorts[i].SceneRefGuid;
                            string fieldName = inputPorts[i].fieldName;
                            unityObj = FindSceneObject(refGuid, -1, fieldName);
                            if (unityObj == null)
                            {
                                WarnAboutSceneRefMissing(inputPorts[i], refGuid);
                            }

                            inputPorts[i].SetDefaultValue(unityObj);
                        }
                    }
                }
            }

            isModified = oldIsModified;
        }

        private UnityEngine.Object FindSceneObject(Guid refGuid, int index, string fieldName)
        {
            UnityEngine.Object unityObj = ScriptReferences.FindSceneObject(refGuid, index);
            if (unityObj == null)
            {
                // With index 2 and field "targets" the key is "targets[2]"; with index -1 it is
                // just "targets".
                string refID = index != -1 ? string.Format("{0}[{1}]", fieldName, index) : fieldName;
                unityObj = SceneReferences.GetSceneObject(this, refID);
            }
            return unityObj;
        }

        private void WarnAboutSceneRefMissing(InputPort inputPort, Guid refGuid)
        {
            // Missing references are only reported in play mode; in the editor a null reference
            // can be intentional.
            if (Application.isPlaying)
            {
                Debug.LogWarning("Unable to find scene object with GUID [" + refGuid + "] for port [" +
                    inputPort.displayName + "].\nSource: " + SourcePath, LoggingObject);
            }
        }
        #endregion

        /// <summary>
        /// When this script node belongs in a stage during play mode (not in Edit mode), it is linked to a Unity GameObject
        /// and changing the internal state of the node might directly change state in the game scene. In Edit Mode 
        /// changes are performed in a separate copy of the script graph and we want changes to be tracked, or during
        /// script start to avoid infinite recursion. Set the IgnoreModification to true to get around this.
        /// 
        /// If you set IgnoreModifications to true, it won't automatically set as false, you need to set it manually.
        /// </summary>
        public void SetIgnoreModifications(bool enabled)
        {
            // Nothing resets this flag automatically; a caller that turns it on must turn it off
            // again.
            ignoreModifications = enabled;
        }

        #region Port functions

        /// <summary>
        /// Find input port by port name (FieldName).
        /// </summary>
        public InputPort FindInputPort(string portName)
        {
            InputPort[] ports = InputPorts;
            for (int i = 0; i < ports.Length; i++)
            {
                if (String.Equals(ports[i].fieldName, portName))
                {
                    return ports[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Find output port by port name (FieldName).
        /// </summary>
        public OutputPort FindOutputPort(string portName)
        {
            OutputPort[] ports = OutputPorts;
            for (int i = 0; i < ports.Length; i++)
            {
                if (String.Equals(ports[i].fieldName, portName))
                {
                    return ports[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Find trigger port by port name (FieldName).
        /// </summary>
        public TriggerPort FindTriggerPort(string portName)
        {
            TriggerPort[] ports = TriggerPorts;
            for (int i = 0; i < ports.Length; i++)
            {
                if (String.Equals(ports[i].fieldName, portName))
                {
                    return ports[i];
                }
            }

            return null;
        }
        #endregion

        #region Protected functions

        /// <summary>
        /// Called when the node is initialized, which happens when the stage is first started or the node is 
        /// spawned in at runtime. There are different points of initialization and deinitialization, read about
        /// each with the 'stage' variable.
        /// </summary>
        /// <param name="stage">If true, this is the stage/graph initialized/deinitialized.
        /// If false, this is the script initialized/deinitialized.</param>
        protected virtual void OnInit(bool stage) { }

        /// <summary>
        /// Called when the node is deinitialized, which happens during OnStop. There are different points of 
        /// initialization and deinitialization, read about each with the 'stage' variable.
        /// </summary>
        /// <param name="stage">If true, this is the stage/graph initialized/deinitialized.
        /// If false, this is the script initialized/deinitialized.</param>
        protected virtual void OnDeinit(bool stage)
        {
            if (stage)
            {
                // Reset trigger actions
                if (triggerPorts != null)
                {
                    for (int i = 0; i < triggerPorts.Length; i++)
                    {
                        triggerPorts[i].Reset(true);
                    }
                }
            }
        }

        /// <summary>
        /// Override this to create a custom node name (not path, simply name) for this script node.
        /// </summary>
        protected virtual string GetNodeName()
        {
            object[] attributes = GetType().GetCustomAttributes(typeof (ScriptNodeAttribute), false);
            if (attributes.Length > 0)
            {
                ScriptNodeAttribute attribute = attributes[0] as ScriptNodeAttribute;
                string name = attribute.Path;

                int lastPart = name.LastIndexOf('/');
                if (lastPart >= 0)
                {
                    // Only the last segment of the attribute path is used; "Audio/Play Sound"
                    // gives "Play Sound".
                    return name.Substring(lastPart + 1);
                }

                return name;
            }

            // Generate auto name
            string fullname = GetType().Name;
            if (this is ScriptAction)
            {
                if (fullname.EndsWith("StoryAction"))
                {
                    fullname = fullname.Substring(0, fullname.Length - 11);
                }
            }
            else if (this is ScriptEvent)
            {
                if (fullname.EndsWith("StoryEvent"))
                {
                    fullname = fullname.Substring(0, fullname.Length - 10);
                }
            }

            StringBuilder spacedName = new StringBuilder(fullname.Length + 6);
            // An empty type name would fail here; after the suffix is dropped, a name equal to the
            // suffix is empty.
            spacedName.Append(char.ToUpper(fullname[0]));
            for (int i = 1; i < fullname.Length; i++)
            {
                char c = fullname[i];
                if (!char.IsUpper(c))
                {
                    spacedName.Append(c);
                }
                else
                {
                    spacedName.Append(' ');
                    spacedName.Append(c);
                }
            }
            return spacedName.ToString();
        }

        /// <summary>
        /// Override this method to add extra dynamic input ports.
        /// </summary>
        /// <returns>A collection of the new input ports.</returns>
        protected virtual ExtraInputPort[] GatherExtraInputPorts()
        {
            return null;
        }

        /// <summary>
        /// Override this method to add extra dynamic output ports.
        /// </summary>
        /// <returns>A collection of the new output ports.</returns>
        protected virtual ExtraOutputPort[] GatherExtraOutputPorts()
        {
            return null;
        }

        /// <summary>
        /// Override this method to add extra dynamic trigger ports.
        /// </summary>
        /// <returns>A collection of the new trigger ports.</returns>
        protected virtual ExtraTriggerPort[] GatherExtraTriggerPorts()
        {
            return null;
        }

        /// <summary>
        /// Makes sure that all ports are reset and regathered.
        /// NOTES:
        /// - Not to be used without extreme caution as it updates all references to all ports.
        /// - Do not call this if you are not implementing a dynamic or editor node.
        /// - DO NOT CALL THIS FROM OnEditorReset OR YOU WILL KILL YOUR EDITOR!!
        /// </summary>
        protected void ResetPorts()
        {
            Dictionary<string, InputPort> earlyInputPorts = null;
            Dictionary<string, OutputPort> earlyOutputPorts = null;
            Dictionary<string, TriggerPort> earlyTriggerPorts = null;
            Dictionary<string, List<InputPort>> linkedInputPorts = null;

            if (inputPorts != null)
            {
                // Old ports are keyed by field name, so duplicate field names among ports of one
                // kind make Add throw.
                earlyInputPorts = new Dictionary<string, InputPort>(inputPorts.Length);
                earlyOutputPorts = new Dictionary<string, OutputPort>(outputPorts.Length);
                earlyTriggerPorts = new Dictionary<string, TriggerPort>(triggerPorts.Length);
                linkedInputPorts = new Dictionary<string, List<InputPort>>(outputPorts.Length);

                for (int i = 0; i < inputPorts.Length; i++)
                {
                    inputPorts[i].parentNode = null;
                    earlyInputPorts.Add(inputPorts[i].fieldName, inputPorts[i]);
                }

                for (int i = 0; i < outputPorts.Length; i++)
                {
                    outputPorts[i].parentNode = null;
                    earlyOutputPorts.Add(outputPorts[i].fieldName, outputPorts[i]);
                    if (outputPorts[i].LinkCount > 0)
                    {
                        // Links are copied into a list before anything is rebound, because the
                        // output port's link collection may change while rebinding.
                        List<InputPort> linked = new List<InputPort>(outputPorts[i].Links);
                        linkedInputPorts.Add(outputPorts[i].fieldName, linked);
                        for (int j = 0; j < linked.Count; j++)
                        {
                            // Setting each linked input back to its own default value detaches it
                            // from this output before the port arrays are rebuilt; the links are
                            // restored to the new output ports afterwards.
                            object value = linked[j].GetDefaultValue();
                            linked[j].SetDefaultValue(value);
                        }
                    }
                }

                for (int i = 0; i < triggerPorts.Length; i++)
                {
                    triggerPorts[i].parentNode = null;
                    earlyTriggerPorts.Add(triggerPorts[i].fieldName, triggerPorts[i]);
                }
            }

            inputPorts = null;
            inputPortFieldName = null;
            outputPorts = null;
            outputPortFieldName = null;
            triggerPorts = null;
            triggerPortFieldName = null;
            scriptNodeProperties = null;

            // RECALCULATE PORTS
            hasSize = false;
            // hasSize is cleared first so that CalculateBounds recomputes the size from the newly
            // gathered port counts.
            GatherPorts();
            CalculateBounds();

            // RESTORE PORT DATA
            if (earlyInputPorts != null)
            {
                for (int i = 0; i < inputPorts.Length; i++)
                {
                    InputPort oldPort;
                    // State is copied only when a port with the same field name existed before and
                    // was replaced by a new object; a port reused as the same instance already
                    // holds its data.
                    if (earlyInputPorts.TryGetValue(inputPorts[i].fieldName, out oldPort) && oldPort != inputPorts[i])
                    {
                        oldPort.CopyTo(parentStage, this, inputPorts[i]);
                    }
                }

                for (int i = 0; i < outputPorts.Length; i++)
                {
                    OutputPort oldPort;
                    if (earlyOutputPorts.TryGetValue(outputPorts[i].fieldName, out oldPort) && oldPort != outputPorts[i])
                    {
                        oldPort.CopyTo(parentStage, outputPorts[i]);
                    }

                    List<InputPort> linkedPort;
                    // Inputs that were linked to an old output are rebound to the new output with
                    // the same field name; links to an output whose name disappeared are not
                    // restored.
                    if (linkedInputPorts.TryGetValue(outputPorts[i].fieldName, out linkedPort))
                    {
                        for (int j = 0; j < linkedPort.Count; j++)
                        {
                            linkedPort[j].SetBoundPort(outputPorts[i]);
                        }
                    }
                }

                for (int i = 0; i < triggerPorts.Length; i++)
                {
                    TriggerPort oldPort;
                    if (earlyTriggerPorts.TryGetValue(triggerPorts[i].fieldName, out oldPort) && oldPort != triggerPorts[i])
                    {
                        oldPort.CopyTo(parentStage, triggerPorts[i]);
                    }
                }
            }

            // Verify delayed output binds
            if (delayedOutputBinds != null)
            {
                // Pending binds may point at input ports that were just replaced; they are
                // redirected to the port of the same field name, or dropped when that name no
                // longer exists.
                for (int i = 0; i < delayedOutputBinds.Count; i++)
                {
                    var inputPort = delayedOutputBinds[i].inputPort;
                    var foundInputPort = FindInputPort(inputPort.fieldName);
                    if (inputPort != foundInputPort)
                    {
                        if (foundInputPort != null)
                        {
                            delayedOutputBinds[i].inputPort = foundInputPort;
                        }
                        else
                        {
                            // It seems reset ports was called in-between ParseProperties and LateBindings!
                            Debug.Log("Removing delayed output bind due to not finding input port after ResetPorts " +
                                      "on node.", LoggingObject);
                            delayedOutputBinds.RemoveAt(i);
                            // The index is decremented after RemoveAt so that the element shifted
                            // into this slot is not skipped.
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Should be used when any internal value has been modified and the graph should inform itself of this so.
        /// Will automatically call the function 'OnModified' on the script node.
        /// </summary>
        protected void SetModified()
        {
            // No modification is reported while disposing, since the parent stage may already be
            // detached.
            if (!isDisposing)
            {
                // The stage is told only on the first change until isModified is cleared again,
                // but OnModified still runs on every call, including when modifications are
                // ignored.
                if (!isModified && !ignoreModifications)
                {
                    isModified = true;
                    parentStage.SetModified();
                }
                OnModified();
            }
        }

        /// <summary>
        /// Calcualtes the bounds of the node (only done automatically when position is changed externally).
        /// </summary>
        protected void CalculateBounds()
        {
            if (!hasSize)
            {
                CalculateSize();
            }

            // Position is the center of the node, so the top left is half a size away from it.
            Vector2 topLeft = position - size * 0.5f;
            bounds = new Rect(topLeft.x, topLeft.y, size.x, size.y);
        }

        /// <summary>
        /// Called when the node is modified by any external source.
        /// </summary>
        protected virtual void OnModified() { }

        /// <summary>
        /// Writes a warning to the console, if we're running a node inside a coroutine, a callstack is also written.
        /// </summary>
        protected void LogWarning(string message)
        {
            // Actions add their callstack to the message; other nodes log the message alone.
            ScriptAction action = this as ScriptAction;
            if (action != null)
            {
                ScriptCallstack callstack = action.callstack;
                string callstackStr = callstack.ToString();
                Debug.LogWarning(message + "\n" + callstackStr, LoggingObject);
            }
            else
            {
                Debug.LogWarning(message, LoggingObject);
            }
        }

        /// <summary>
        /// Writes a error to the console. If we're debugging a coroutine, a callstack is also written.
        /// </summary>
        protected void LogError(string message)
        {
            ScriptAction action = this as ScriptAction;
            if (action != null)
            {
                ScriptCallstack callstack = action.callstack;
                string callstackStr = callstack.ToString();
                Debug.LogError(message + "\n" + callstackStr, LoggingObject);
            }
            else
            {
                Debug.LogError(message, LoggingObject);
            }
        }

        /// <summary>
        /// Converts Enum object to string representation.
        /// </summary>
        protected virtual string GetEnumString(Enum enumObj)
        {
            return enumObj.ToString();
        }
        #endregion

        #region Private functions

        /// <summary>
        /// Collects all the input/output/trigger ports. Port index is equal to their index in this collection.
        /// This function is only called when needed.
        /// </summary>
        private void GatherPorts()
        {
            // Every port kind keeps parallel lists of all ports, visible ports and field names; a
            // port's portIndex is its position in the full list, not the visible one.
            List<InputPort> inputs = new List<InputPort>();
            List<InputPort> visibleInputs = new List<InputPort>();
            List<string> inputFieldName = new List<string>();

            List<OutputPort> outputs = new List<OutputPort>();
            List<OutputPort> visibleOutputs = new List<OutputPort>();
            List<string> outputFieldName = new List<string>();

            List<TriggerPort> triggers = new List<TriggerPort>();
            List<TriggerPort> visibleTriggers = new List<TriggerPort>();
            List<string> triggerFieldName = new List<string>();

            List<System.Reflection.FieldInfo> scriptNodeProperties = new List<System.Reflection.FieldInfo>();

            inputPortExtraCount = 0;
            outputPortExtraCount = 0;
            triggerPortExtraCount = 0;

            var nodeType = GetType();
            // Fields carrying ScriptPortAttribute, and public port fields without it, become ports;
            // other fields become node properties only when they carry ScriptPropertyAttribute.
            var ports = ScriptPortCollector.CollectPorts(nodeType);
            foreach (var port in ports)
            {
                var attributes = port.GetCustomAttributes(typeof (ScriptPortAttribute), true);
                if (attributes.Length > 0 || ScriptPortCollector.IsUnmarkedPort(port))
                {
                    var attribute = attributes.Length > 0 ? attributes[0] as ScriptPortAttribute : new ScriptPortAttribute(port.Name, port.Name);
                    var fieldValue = port.GetValue(this);
                    if (fieldValue is InputPort)
                    {
                        InputPort input = fieldValue as InputPort;
                        inputs.Add(input);
                        if (attribute.IsVisible)
                        {
                            visibleInputs.Add(input);
                        }

                        inputFieldName.Add(port.Name);

                        Attribute[] extraAttributes = null;
                        // Other attributes on the port field are kept only in the editor; outside
                        // it input.attributes stays null.
                        if (Application.isEditor)
                        {
                            object[] attributesOfAllKinds = port.GetCustomAttributes(true);
                            // With only one attribute, which is the ScriptPortAttribute itself,
                            // there is nothing extra to keep and extraAttributes stays null.
                            if (attributesOfAllKinds != null && attributesOfAllKinds.Length > 1)
                            {
                                var attributeList = new List<Attribute>();
                                for (int i = 0; i < attributesOfAllKinds.Length; i++)
                                {
                                    if (attributesOfAllKinds[i] is Attribute &&
                                        !(attributesOfAllKinds[i] is ScriptPortAttribute))
                                    {
                                        attributeList.Add(attributesOfAllKinds[i] as Attribute);
                                    }
                                }
                                extraAttributes = attributeList.ToArray();
                            }
                        }

                        input.parentNode = this;
                        input.fieldName = port.Name;
                        input.displayName = attribute.Name;
                        input.description = attribute.Description;
                        input.portIndex = inputs.Count - 1;
                        input.attributes = extraAttributes;
                    }
                    else if (fieldValue is OutputPort)
                    {
                        OutputPort output = fieldValue as OutputPort;
                        outputs.Add(output);
                        if (attribute.IsVisible)
                        {
                            visibleOutputs.Add(output);
                        }

                        outputFieldName.Add(port.Name);

                        output.parentNode = this;
                        output.fieldName = port.Name;
                        output.displayName = attribute.Name;
                        output.description = attribute.Description;
                        output.portIndex = outputs.Count - 1;
                    }
                    else if (fieldValue is TriggerPort)
                    {
                        TriggerPort trigger = fieldValue as TriggerPort;
                        bool isVisible = attribute.IsVisible;
                        // The finished trigger is still gathered and can be bound; it is only left
                        // out of the visible list when the action hides it.
                        if (isVisible && this is ScriptAction && (this as ScriptAction).HideOnFinishedTrigger &&
                            String.Equals(attribute.Name, "onFinished"))
                        {
                            isVisible = false;
                        }

                        triggers.Add(trigger);
                        if (isVisible)
                        {
                            visibleTriggers.Add(trigger);
                        }

                        triggerFieldName.Add(port.Name);

                        trigger.parentNode = this;
                        trigger.fieldName = port.Name;
                        trigger.displayName = attribute.Name;
                        trigger.description = attribute.Description;
                        trigger.portIndex = triggers.Count - 1;
                    }
                }
                else
                {
                    var propertyAttributes = port.GetCustomAttributes(typeof (ScriptPropertyAttribute), true);
                    if (propertyAttributes.Length > 0)
                    {
                        scriptNodeProperties.Add(port);
                    }
                }
            }

            // Extra ports are added after the field ports, so their indices always follow the
            // fixed ones; ports with a null port object are skipped and get no index.
            if (IsDynamic)
            {
                ExtraInputPort[] extraInputPorts = GatherExtraInputPorts();
                ExtraOutputPort[] extraOutputPorts = GatherExtraOutputPorts();
                ExtraTriggerPort[] extraTriggerPorts = GatherExtraTriggerPorts();

                if (extraInputPorts != null && extraInputPorts.Length > 0)
                {
                    for (int i = 0; i < extraInputPorts.Length; i++)
                    {
                        ExtraInputPort extraInputPort = extraInputPorts[i];
                        if (extraInputPort.port != null)
                        {
                            inputs.Add(extraInputPort.port);
                            // Extra ports are always visible.
                            visibleInputs.Add(extraInputPort.port);
                            inputFieldName.Add(extraInputPort.fieldName);

                            extraInputPort.port.parentNode = this;
                            extraInputPort.port.fieldName = extraInputPort.fieldName;
                            extraInputPort.port.displayName = extraInputPort.portName;
                            extraInputPort.port.description = extraInputPort.portDescription;
                            extraInputPort.port.attributes = extraInputPort.fieldAttributes;
                            extraInputPort.port.portIndex = inputs.Count - 1;
                            inputPortExtraCount++;
                        }
                    }
                }

                if (extraOutputPorts != null && extraOutputPorts.Length > 0)
                {
                    for (int i = 0; i < extraOutputPorts.Length; i++)
                    {
                        ExtraOutputPort extraOutputPort = extraOutputPorts[i];
                        if (extraOutputPort.port != null)
                        {
                            outputs.Add(extraOutputPort.port);
                            visibleOutputs.Add(extraOutputPort.port);
                            outputFieldName.Add(extraOutputPort.fieldName);

                            extraOutputPort.port.parentNode = this;
                            extraOutputPort.port.fieldName = extraOutputPort.fieldName;
                            extraOutputPort.port.displayName = extraOutputPort.portName;
                            extraOutputPort.port.description = extraOutputPort.portDescription;
                            extraOutputPort.port.portIndex = outputs.Count - 1;
                            outputPortExtraCount++;
                        }
                    }
                }

                if (extraTriggerPorts != null && extraTriggerPorts.Length > 0)
                {
                    for (int i = 0; i < extraTriggerPorts.Length; i++)
                    {
                        ExtraTriggerPort extraTriggerPort = extraTriggerPorts[i];
                        if (extraTriggerPort.port != null)
                        {
                            triggers.Add(extraTriggerPort.port);
                            visibleTriggers.Add(extraTriggerPort.port);
                            triggerFieldName.Add(extraTriggerPort.fieldName);

                            extraTriggerPort.port.parentNode = this;
                            extraTriggerPort.port.fieldName = extraTriggerPort.fieldName;
                            extraTriggerPort.port.displayName = extraTriggerPort.portName;
                            extraTriggerPort.port.description = extraTriggerPort.portDescription;
                            extraTriggerPort.port.portIndex = triggers.Count - 1;
                            triggerPortExtraCount++;
                        }
                    }
                }
            }

            this.inputPorts = inputs.ToArray();
            this.visibleInputPorts = visibleInputs.ToArray();
            this.inputPortFieldName = inputFieldName.ToArray();

            this.outputPorts = outputs.ToArray();
            this.visibleOutputPorts = visibleOutputs.ToArray();
            this.outputPortFieldName = outputFieldName.ToArray();

            this.triggerPorts = triggers.ToArray();
            this.visibleTriggerPorts = visibleTriggers.ToArray();
            this.triggerPortFieldName = triggerFieldName.ToArray();

            this.scriptNodeProperties = scriptNodeProperties.ToArray();
        }

        /// <summary>
        /// Calculates the size of the node.
        /// </summary>
        private void CalculateSize()
        {
            if (inputPorts == null)
            {
                GatherPorts();
            }

            int inputPortCount = visibleInputPorts.Length;
            int outputPortCount = visibleTriggerPorts.Length + visibleOutputPorts.Length;
            // The height uses the taller of the left column (inputs) and the right column
            // (triggers plus outputs), with at least one row. For 2 inputs, 1 trigger and 3
            // outputs: 22 + 18 * 4 = 94.
            int portHeights = Mathf.Max(inputPortCount, outputPortCount, 1);

            string name = NodeName;
            // Name width is estimated at 7 units per character plus 16 of padding; a 30-character
            // name gives 226, wider than the base width of 200.
            float nameWidth = name.Length * 7f + 16f;
            float width = Mathf.Max(nameWidth, NodeWidth);
            
            hasSize = true;
            size = new Vector2(width, BaseHeight + HeightPerPort * portHeights);
        }
        #endregion

        #region Internal-Private functions

        /// <summary>
        /// Calls modified on the node. Internal so that it is only accessible from within this assembly.
        /// </summary>
        internal void SetModifiedInternal()
        {
            SetModified();
        }

        /// <summary>
        /// Called if one of the node's inputs has scene references.
        /// </summary>
        internal void SetHasSceneConnections()
        {
            if (!hasSceneConnections)
            {
                hasSceneConnections = true;
                parentStage.SetHasSceneConnections();
            }
        }

        /// <summary>
        /// Called when a scene reference has been removed from one of the inputs.
        /// </summary>
        internal void RefreshHasSceneConnections()
        {
            bool oldHasSceneConnections = hasSceneConnections;

            hasSceneConnections = false;
            for (int i = 0; i < InputPorts.Length; i++)
            {
                if (InputPorts[i].IsSceneRef)
                {
                    hasSceneConnections = true;
                    break;
                }
            }

            if (oldHasSceneConnections != hasSceneConnections)
            {
                parentStage.RefreshHasSceneConnections();
            }
        }

        /// <summary>
        /// Assigns an ID to the node, should only be called by the Script Graph.
        /// </summary>
        internal void SetID(ulong id)
        {
            this.id = id;
        }

        /// <summary>
        /// Called when loading a scene in the Unity editor.
        /// </summary>
        internal void CheckIDs()
        {
            // Fix output port id's
            if (id == 0)
            {
                // A node with ID 0 gets the next value of the stage counter; the counter is
                // incremented first, so IDs start at 1 and 0 stays reserved for an unassigned
                // node.
                id = ++parentStage.nodeIDcounter;
            }

            if (outputPorts == null)
            {
                GatherPorts();
            }

            // All output ports are registered with the stage so that connection strings can be
            // resolved to them.
            for (int i = 0; i < outputPorts.Length; i++)
            {
                parentStage.RegisterPort(outputPorts[i]);
            }
        }

        /// <summary>
        /// Sets the latest cached name of the node.
        /// </summary>
        internal void SetCachedName(string newName)
        {
            // The source path includes the name, so it is cleared along with it.
            cachedName = newName;
            sourcePath = null;
        }

        /// <summary>
        /// Called when loading a script node with input bindings to output on other nodes.
        /// </summary>
        /// <param name="inputPort">The input port to bind.</param>
        /// <param name="outputConnectStr">The connection string of the output port.</param>
        internal void AddLateBinding(InputPort inputPort, string outputConnectStr)
        {
            if (inputPort == null)
            {
                throw new ArgumentNullException("inputPort", "The input port cannot be null.");
            }
            if (inputPort.parentNode == null)
            {
                throw new ArgumentException("The input port does not have a parent node.", "inputPort");
            }

            if (delayedOutputBinds == null)
            {
                delayedOutputBinds = new List<ScriptUtility.DelayedOutputBind>();
            }

            // Perform delayed bind by parsing connection string
            var bind = new ScriptUtility.DelayedOutputBind(outputConnectStr);
            bind.inputPort = inputPort;
            delayedOutputBinds.Add(bind);
        }

        /// <summary>
        /// Clears all late bindings of input ports.
        /// </summary>
        internal void ClearLateBindings()
        {
            if (delayedOutputBinds != null)
            {
                delayedOutputBinds.Clear();
                delayedOutputBinds = null;
            }
        }

        /// <summary>
        /// Called when loading a script node with input bindings to output on other nodes.
        /// </summary>
        /// <param name="idMap">The ID mapping to use for old binds (when duplicating nodes).</param>
        /// <param name="ignoreTriggers">True if trigger connections should be skipped.</param>
        internal void LateBindings(Dictionary<ulong, ulong> idMap = null, bool ignoreTriggers = false)
        {
            if (delayedOutputBinds != null)
            {
                // Indices are pushed in ascending order, so popping yields them highest first.
                Stack<int> resolvedBinds = new Stack<int>(delayedOutputBinds.Count);

                for (int i = 0; i < delayedOutputBinds.Count; i++)
                {
                    var bind = delayedOutputBinds[i];
                    string outputConnectStr = bind.outputConnectStr;

                    // Convert from variable ID to output port ID
                    if (idMap != null)
                    {
                        ulong nodeId;
                        string fieldName;
                        if (!ScriptUtility.ParseConnectionString(outputConnectStr, out nodeId, out fieldName))
                        {
                            // A connection string that cannot be parsed is left in the list as
                            // unresolved rather than dropped.
                            continue;
                        }

                        // Old-style port identifiers are not node IDs and are passed through
                        // without remapping through idMap.
                        if (!ScriptUtility.IsConnectionPortOLD(fieldName))
                        {
                            ulong oldNodeID = nodeId;
                            if (!idMap.TryGetValue(oldNodeID, out nodeId))
                            {
                                // A bind whose source node is absent from idMap, for example when
                                // it was not part of the copied set, stays unresolved.
                                continue;
                            }
                            outputConnectStr = ScriptUtility.GetConnectionString(nodeId, fieldName);
                        }
                    }

                    // Try find output port
                    OutputPort outputPort = parentStage.FindOutputPort(outputConnectStr);
                    if (outputPort != null)
                    {
                        // Modification tracking on the owning node is suppressed while the port is
                        // rebound so that resolving a loaded binding does not mark the graph as
                        // changed; it is only restored when this call turned it on.
                        bool ignoreModifications = bind.inputPort.parentNode.ignoreModifications;
                        if (!ignoreModifications)
                        {
                            bind.inputPort.parentNode.SetIgnoreModifications(true);
                        }

                        bind.inputPort.SetBoundPort(outputPort);

                        if (!ignoreModifications)
                        {
                            bind.inputPort.parentNode.SetIgnoreModifications(false);
                        }

                        resolvedBinds.Push(i);
                    }
                }

                // When every bind resolved, one Clear is enough; otherwise resolved indices are
                // popped from the stack in descending order, so each RemoveAt leaves the lower
                // indices still to be removed valid.
                if (resolvedBinds.Count == delayedOutputBinds.Count)
                {
                    delayedOutputBinds.Clear();
                }
                else
                {
                    while (resolvedBinds.Count > 0)
                    {
                        int index = resolvedBinds.Pop();
                        delayedOutputBinds.RemoveAt(index);
                    }
                }

                if (delayedOutputBinds.Count == 0)
                {
                    delayedOutputBinds = null;
                }
            }

            // Trigger ports are late-bound even when there are no pending input binds.
            if (!ignoreTriggers)
            {
                if (triggerPorts == null)
                {
                    GatherPorts();
                }

                for (int i = 0; i < triggerPorts.Length; i++)
                {
                    triggerPorts[i].LateBindings(idMap);
                }
            }
        }

        /// <summary>
        /// Called when the script stage removes a node (usually during undo/redo).
        /// </summary>
        internal virtual void OnNodeRemoved(ScriptNode removedNode)
        {
            for (int i = 0; i < inputPorts.Length; i++)
            {
                if (inputPorts[i].HasPortBound)
                {
                    OutputPort outputPort = inputPorts[i].GetBoundPort();
                    // Only inputs bound to an output of the removed node are reset; bindings to
                    // other nodes stay.
                    if (outputPort != null && outputPort.parentNode == removedNode)
                    {
                        inputPorts[i].SetDefaultZeroNull();
                    }
                }
            }

            if (removedNode is ScriptAction)
            {
                for (int i = 0; i < triggerPorts.Length; i++)
                {
                    triggerPorts[i].RemoveAction(removedNode as ScriptAction);
                }
            }
        }

        /// <summary>
        /// Called when the script actor is removed from the story.
        /// </summary>
        internal virtual void OnActorRemoved(ScriptActor actor)
        {
            for (int i = 0; i < inputPorts.Length; i++)
            {
                if (inputPorts[i].HasDefaultValue && inputPorts[i] is InputPort<ScriptActor>)
                {
                    InputPort<ScriptActor> typedInput = inputPorts[i] as InputPort<ScriptActor>;
                    ScriptActor value = typedInput.DefaultValue;
                    if (value == actor)
                    {
                        inputPorts[i].SetDefaultZeroNull();
                    }
                }
            }
        }

        /// <summary>
        /// Called when the script variable has been removed from the library.
        /// </summary>
        internal virtual void OnVariableRemoved(IScriptVariable variable)
        {
            for (int i = 0; i < inputPorts.Length; i++)
            {
                if (inputPorts[i].HasVariableBound)
                {
                    IScriptVariable currentVar = inputPorts[i].GetBoundVariable();
                    if (currentVar != null && currentVar == variable)
                    {
                        // Setting the port to its own current default value releases the variable
                        // binding while keeping the value the port has.
                        object value = inputPorts[i].GetDefaultValue();
                        inputPorts[i].SetDefaultValue(value);
                    }
                }
                else if (inputPorts[i].HasDefaultValue && typeof (IScriptVariable).IsAssignableFrom(
                    inputPorts[i].InputType))
                {
                    object value = inputPorts[i].GetDefaultValue();
                    if (value == variable)
                    {
                        inputPorts[i].SetDefaultZeroNull();
                    }
                }
            }

            for (int i = 0; i < outputPorts.Length; i++)
            {
                if (outputPorts[i].HasVariableBound)
                {
                    IScriptVariable currentVar = outputPorts[i].GetBoundVariable();
                    if (currentVar != null && currentVar == variable)
                    {
                        outputPorts[i].SetBoundVariable(null);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the script function has been removed from the library.
        /// </summary>
        internal virtual void OnFunctionRemoved(ScriptFunction function)
        {
            var functionType = typeof(ScriptFunction).TypeHandle;
            for (int i = 0; i < inputPorts.Length; i++)
            {
                if (inputPorts[i].HasDefaultValue && functionType.Equals(inputPorts[i].InputType.TypeHandle))
                {
                    object value = inputPorts[i].GetDefaultValue();
                    if (value == function)
                    {
                        inputPorts[i].SetDefaultZeroNull();
                    }
                }
            }
        }

        /// <summary>
        /// Called when reimporting a library (used to restore variable data).
        /// </summary>
        internal virtual void OnLibraryReimport(ScriptLibrary library)
        {
            bool oldModified = isModified;
            isModified = true;

            for (int i = 0; i < inputPorts.Length; i++)
            {
                if (inputPorts[i].HasVariableBound)
                {
                    IScriptVariable currentVar = inputPorts[i].GetBoundVariable();
                    if (currentVar != null && !currentVar.IsGlobal)
                    {
                        // Local variables are left as they are during reimport.
                        if (currentVar.IsLocal)
                        {
                            // Prefabs do not like local variables anyway, skip.
                        }
                        else if (currentVar.Library == library)
                        {
                            // Variables of the reimported library are found again by name; a bound
                            // input whose variable is gone is reset.
                            IScriptVariable refreshedVar = library.FindVariable(currentVar.Name);
                            if (refreshedVar != null)
                            {
                                inputPorts[i].SetBoundVariable(refreshedVar);
                            }
                            else
                            {
                                // Lost track of the variable, simply unbind it.
                                inputPorts[i].SetDefaultZeroNull();
                            }
                        }
                    }
                }
                else if (inputPorts[i].HasDefaultValue &&
                    typeof(IScriptVariable).IsAssignableFrom(inputPorts[i].InputType))
                {
                    var currentVar = inputPorts[i].GetDefaultValue() as IScriptVariable;
                    if (currentVar != null && !currentVar.IsGlobal)
                    {
                        if (currentVar.IsLocal)
                        {
                            // Prefabs do not like local variables anyway, skip.
                        }
                        else if (currentVar.Library == library)
                        {
                            IScriptVariable refreshedVar = library.FindVariable(currentVar.Name);
                            // A variable stored as a default value is replaced by the lookup
                            // result, which is null when no variable with that name exists.
                            inputPorts[i].SetDefaultValue(refreshedVar);
                        }
                    }
                }
            }

            for (int i = 0; i < outputPorts.Length; i++)
            {
                if (outputPorts[i].HasVariableBound)
                {
                    IScriptVariable currentVar = outputPorts[i].GetBoundVariable();
                    if (currentVar != null && !currentVar.IsGlobal)
                    {
                        if (currentVar.IsLocal)
                        {
                            // Prefabs do not like local variables anyway, skip.
                        }
                        else if (currentVar.Library == library)
                        {
                            IScriptVariable refreshedVar = library.FindVariable(currentVar.Name);
                            outputPorts[i].SetBoundVariable(refreshedVar);
                        }
                    }
                }
            }

            isModified = oldModified;
        }

        /// <summary>
        /// Calls the GetEnumString function from.
        /// </summary>
        internal string InternalGetEnumString(Enum enumObj)
        {
            return GetEnumString(enumObj);
        }

        /// <summary>
        /// When this script node is supposed to access a variable during runtime, besides accessing the same
        /// library we can also access variables from many other libraries. However, if any of the variable belongs
        /// in libraries this script node doesn't already have as dependency, we need to add it when this node
        /// is serialized. 
        /// </summary>
        /// <param name="dependencyList">List of dependencies to which the dependency should be added.</param>
        internal virtual void CollectDependencies(List<ScriptLibrary> dependencyList)
        {
            for (int i = 0; i < inputPorts.Length; i++)
            {
                if (inputPorts[i].HasVariableBound)
                {
                    IScriptVariable currentVar = inputPorts[i].GetBoundVariable();
                    // Global and local variables never add a library dependency; only variables
                    // from another library do.
                    if (!currentVar.IsGlobal && !currentVar.IsLocal && currentVar.Library != null)
                    {
                        if (IsDifferentLibrary(currentVar))
                        {
                            ScriptLibrary library = currentVar.Library;
                            if (library != null)
                            {
                                if (!dependencyList.Contains(library))
                                {
                                    dependencyList.Add(library);
                                }
                            }
                            else
                            {
                                Debug.LogError("[CytaZa] Variable missing library: " + currentVar.Name,
                                    LoggingObject);
                            }
                        }
                    }
                }
                else if (inputPorts[i].HasDefaultValue)
                {
                    object value = inputPorts[i].GetDefaultValue();
                    if (value is IScriptVariable)
                    {
                        IScriptVariable currentVar = value as IScriptVariable;
                        if (!currentVar.IsGlobal && !currentVar.IsLocal && currentVar.Library != null)
                        {
                            if (IsDifferentLibrary(currentVar))
                            {
                                ScriptLibrary library = currentVar.Library;
                                if (library != null)
                                {
                                    if (!dependencyList.Contains(library))
                                    {
                                        dependencyList.Add(library);
                                    }
                                }
                                else
                                {
                                    Debug.LogError("[CytaZa] Variable missing library: " + currentVar.Name,
                                        LoggingObject);
                                }
                            }
                        }
                    }
                    else if (value is ScriptFunction)
                    {
                        ScriptFunction currentFunc = value as ScriptFunction;
                        if (currentFunc.Library != null)
                        {
                            if (IsDifferentLibrary(currentFunc))
                            {
                                ScriptLibrary library = currentFunc.Library;
                                if (library != null)
                                {
                                    if (!dependencyList.Contains(library))
                                    {
                                        dependencyList.Add(library);
                                    }
                                }
                                else
                                {
                                    Debug.LogError("[CytaZa] Function missing library: " + currentFunc.Name,
                                        LoggingObject);
                                }
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < outputPorts.Length; i++)
            {
                if (outputPorts[i].HasVariableBound)
                {
                    IScriptVariable currentVar = outputPorts[i].GetBoundVariable();
                    if (!currentVar.IsGlobal && !currentVar.IsLocal && currentVar.Library != null &&
                        IsDifferentLibrary(currentVar))
                    {
                        ScriptLibrary library = currentVar.Library;
                        if (library != null)
                        {
                            if (!dependencyList.Contains(library))
                            {
                                dependencyList.Add(library);
                            }
                        }
                        else
                        {
                            Debug.LogError("[CytaZa] Variable missing library: " + currentVar.Name, LoggingObject);
                        }
                    }
                }
            }
        }

        #endregion

        #region Serialization and Parsing

        /// <summary>
        /// Parses the text into an actual node data definition.
        /// </summary>
        internal static ScriptNode Parse(ScriptStage stage, string text, bool delayBinds = false)
        {
            // Splitting on both CR and LF with empty entries removed handles both line ending
            // styles, since a CRLF pair would otherwise leave empty lines between entries.
            string[] textLines = text.Split(new[]
            {
                '\n', '\r'
            }, StringSplitOptions.RemoveEmptyEntries);
            return Parse(stage, textLines, delayBinds);
        }

        /// <summary>
        /// Parses the text into an actual node data definition.
        /// </summary>
        internal static ScriptNode Parse(ScriptStage stage, TextReader reader, bool delayBinds = false)
        {
            var textLines = new List<string>();
            while (true)
            {
                string textLine = reader.ReadLine();
                // Reading stops at a line starting with a closing brace or at the stage end tag,
                // which is not consumed as a property; opening brace lines and blank lines are
                // skipped.
                if (textLine == null || (textLine.Length > 0 && (textLine[0] == '}' || textLine == "</stage>")))
                {
                    break;
                }
                if (textLine.Length > 0 && textLine[0] != '{')
                {
                    textLines.Add(textLine);
                }
            }

            return Parse(stage, textLines, delayBinds);
        }

        private static ScriptNode Parse(ScriptStage stage, IEnumerable<string> textLines, bool delayBinds)
        {
            Dictionary<string, string> properties = ReadProperties(stage, textLines);
            string typeStr;
            if (properties.TryGetValue("type", out typeStr))
            {
                // The stored type value keeps its surrounding quote characters; the first and last
                // character are stripped before lookup, so a value shorter than two characters
                // would throw here.
                typeStr = typeStr.Substring(1, typeStr.Length - 2);

                var nodeType = ScriptNodeRegister.FindNodeType(typeStr, stage.IsEditorScript);
                if (nodeType != null)
                {
                    if (nodeType.IsSubclassOf(typeof (ScriptNode)))
                    {
                        var attributes = nodeType.GetCustomAttributes(typeof (ScriptNodeAttribute), false);
                        if (attributes != null && attributes.Length > 0)
                        {
                            var isInsideFunction = stage.IsInsideFunction;
                            var nodeAttrib = attributes[0] as ScriptNodeAttribute;
                            // Nodes whose attribute forbids the current context, function or
                            // stage, are skipped with a log entry and null is returned rather than
                            // an error.
                            if (!nodeAttrib.AllowInFunctions)
                            {
                                if (isInsideFunction)
                                {
                                    Debug.Log("Ignoring ScriptNode because it's disallowed inside function: " +
                                              nodeType.FullName, stage.LoggingObject);
                                    return null;
                                }
                            }
                            if (!nodeAttrib.AllowInStages)
                            {
                                if (!isInsideFunction)
                                {
                                    Debug.Log("Ignoring ScriptNode because it's disallowed inside stage: " +
                                              nodeType.FullName, stage.LoggingObject);
                                    return null;
                                }
                            }
                        }

                        var node = Activator.CreateInstance(nodeType) as ScriptNode;
                        // isModified is forced to true while properties are parsed so that
                        // SetModified calls made during loading do not reach the stage; it is
                        // cleared afterwards so a freshly parsed node starts unmodified.
                        node.isModified = true;
                        // The stage must be assigned before ParseProperties, because parsing reads
                        // the stage's library and logging object through this node.
                        node.parentStage = stage;
                        node.ParseProperties(stage, properties, delayBinds);
                        node.isModified = false;

                        return node;
                    }

                    Debug.LogError("ScriptNode type was invalid: " + nodeType.FullName, stage.LoggingObject);
                    return null;
                }

                Debug.LogError("Failed to find script node type from type name: " + typeStr, stage.LoggingObject);
            }
            else
            {
                Debug.LogError("Failed to parse type from script node!", stage.LoggingObject);
            }

            return null;
        }

        private static Dictionary<string, string> ReadProperties(ScriptStage stage, IEnumerable<string> textLines)
        {
            var properties = new Dictionary<string, string>();
            foreach (string textLine in textLines)
            {
                // Each line is expected to look like "key": value, with an optional trailing
                // comma; lines without a quoted key followed by a colon are skipped.
                int keyStartIndex = textLine.IndexOf('"');
                if (keyStartIndex != -1)
                {
                    int keyEndIndex = textLine.IndexOf('"', keyStartIndex + 1);
                    if (keyEndIndex != -1)
                    {
                        int valueStartIndex = textLine.IndexOf(':', keyEndIndex + 1);
                        if (valueStartIndex != -1)
                        {
                            // The last comma ends the value, unless a quote follows it, which
                            // means the comma lies inside a quoted value; then the value runs to
                            // the end of the line. For "name": "a, b" the last comma is followed
                            // by a quote, so the whole "a, b" is kept.
                            int valueEndIndex = textLine.LastIndexOf(',');
                            if (valueEndIndex != -1)
                            {
                                if (textLine.IndexOf('"', valueEndIndex + 1) >= 0) // OR, [{ (etc.)
                                {
                                    valueEndIndex = textLine.Length;
                                }
                            }
                            else
                            {
                                valueEndIndex = textLine.Length;
                            }

                            string key = textLine.Substring(keyStartIndex + 1, keyEndIndex - keyStartIndex - 1);
                            string value = textLine.Substring(
                                valueStartIndex + 1, valueEndIndex - valueStartIndex - 1).Trim();

                            // Empty values are dropped, so a key with nothing after the colon
                            // reads as absent.
                            if (value.Length > 0)
                            {
                                if (!properties.ContainsKey(key))
                                {
                                    properties.Add(key, value);
                                }
                                else
                                {
                                    // The first occurrence of a duplicate key wins and later ones
                                    // are only logged.
                                    Debug.LogError("Two properties in the script node with the same key: " + key,
                                        stage.LoggingObject);
                                }
                            }
                        }
                    }
                }
            }

            return properties;
        }

        /// <summary>
        /// Parses the text into an actual node data definition.
        /// </summary>
        protected virtual void ParseProperties(ScriptStage stage, Dictionary<string, string> properties,
            bool delayBinds)
        {
            if (inputPorts == null)
            {
                GatherPorts();
            }

            bool allowEditorTypes = stage.IsEditorScript;

            // Reset has Scene connections in case we call this parsing function after initial parse.
            hasSceneConnections = false;

            // Load ID first
            string idvalue;
            if (properties.TryGetValue("id", out idvalue))
            {
                // An ID that is missing or not a valid ulong becomes 0; CheckIDs later assigns a
                // fresh ID from the stage counter to nodes with ID 0.
                if (!ulong.TryParse(idvalue, out id))
                {
                    id = 0;
                }
            }
            else
            {
                id = 0;
            }

            // Load the output ports legacy way (deprecated in 0.12->0.13)
            string outPorts;
            // Legacy data stores output port IDs in a single outPorts property; it is read before
            // the input ports so that the output port IDs are set first.
            if (properties.TryGetValue("outPorts", out outPorts))
            {
                ParseOutputPorts(outPorts);
            }

            // Position first
            string posvalue;
            if (properties.TryGetValue("position", out posvalue))
            {
                var valuePos = ParseValue(stage, null, posvalue, typeof (Vector2), allowEditorTypes, delayBinds);
                if (valuePos is Vector2)
                {
                    position = (Vector2) valuePos;
                }
                else
                {
                    position = Vector2.zero;
                    Debug.LogWarning("Position on script node was invalid: " + posvalue, LoggingObject);
                }
            }
            else
            {
                position = Vector2.zero;
                Debug.LogWarning("Unable to find position on script node.", LoggingObject);
            }

            // Comment next
            string commentvalue;
            if (properties.TryGetValue("comment", out commentvalue))
            {
                comment = ParseValue(stage, null, commentvalue, typeof (string), allowEditorTypes, delayBinds) as
                    string;
            }
            else
            {
                comment = null;
            }

            // Script Node properties next
            for (int i = 0; i < scriptNodeProperties.Length; i++)
            {
                var nodeProp = scriptNodeProperties[i];
                string propName = nodeProp.Name;
                string propValue;
                if (properties.TryGetValue(propName, out propValue))
                {
                    var value = ParseValue(stage, propName, propValue, nodeProp.FieldType, allowEditorTypes,
                        delayBinds);
                    if (value != null)
                    {
                        nodeProp.SetValue(this, value);
                    }
                }
            }
            
            // Input ports first because they are the most important
            var inPorts = this.InputPorts;
            var inPortFieldName = this.inputPortFieldName;
            // Ports and field names are gathered together and share indices; bounding by both
            // lengths guards against a mismatch after a port reset.
            for (int i = 0; i < inPorts.Length && i < inPortFieldName.Length; i++)
            {
                var inputPort = inPorts[i];
                var portName = inPortFieldName[i];

                ParseInputPort(stage, inputPort, portName, properties, delayBinds);
            }

            if (IsDynamic)
            {
                // OnModified lets a dynamic node regather its ports from the values just parsed,
                // for example a count input that decides how many extra ports exist.
                OnModified();

                var inPorts2 = this.InputPorts;
                var inPortFieldName2 = this.inputPortFieldName;
                for (int i = 0; i < inPorts2.Length && i < inPortFieldName2.Length; i++)
                {
                    // A dynamic node may rebuild its ports from OnModified once its fixed inputs
                    // are parsed; only ports that are new or replaced are parsed again, so values
                    // already applied to unchanged ports are not set twice.
                    if (i >= inPorts.Length || inPorts[i] != inPorts2[i])
                    {
                        var inputPort = inPorts2[i];
                        var portName = inPortFieldName2[i];
                        ParseInputPort(stage, inputPort, portName, properties, delayBinds);
                    }
                }
            }

            // Output bound variables
            for (int i = 0; i < outputPorts.Length && i < outputPortFieldName.Length; i++)
            {
                var outputPort = outputPorts[i];
                var portName = outputPortFieldName[i];
                string value;
                if (properties.TryGetValue(portName, out value))
                {
                    var bindVar = ParseValue(stage, portName, value, outputPort.OutputType, allowEditorTypes,
                        delayBinds);
                    // A variable is bound to the output only when the port's own type is not a
                    // variable type; for a variable-typed port the variable is the value itself,
                    // not a binding.
                    if (bindVar != null && bindVar is IScriptVariable &&
                        !typeof(IScriptVariable).IsAssignableFrom(outputPort.OutputType))
                    {
                        outputPort.SetBoundVariable(bindVar as IScriptVariable);
                    }
                }
            }

            // Add action bindings
            for (int i = 0; i < triggerPorts.Length && i < triggerPortFieldName.Length; i++)
            {
                var triggerPort = triggerPorts[i];
                var portName = triggerPortFieldName[i];
                string value;
                if (properties.TryGetValue(portName, out value))
                {
                    // Trigger values are stored with enclosing quote characters, which are
                    // stripped before the trigger port parses them.
                    value = value.Substring(1, value.Length - 2);
                    triggerPort.Parse(stage, value, delayBinds);
                }
            }

            // Bounds depend on the parsed position and on the port count, so they are recalculated
            // last.
            CalculateBounds();
        }

        [Obsolete("Remove in CytaZa 0.15")]
        private void ParseOutputPorts(string portIDmap)
        {
            // Bind ports on ID
            portIDmap = portIDmap.Substring(1, portIDmap.Length - 2);
            var mappedPorts = portIDmap.Split(new[]
            {
                ','
            }, StringSplitOptions.RemoveEmptyEntries);
            var fieldNameToID = new Dictionary<string, string>();
            for (int i = 0; i < mappedPorts.Length; i++)
            {
                var split = mappedPorts[i].Split(new[] { '=' }, 2);
                if (split.Length==2 && !fieldNameToID.ContainsKey(split[0]))
                {
                    fieldNameToID.Add(split[0], split[1]);
                }
            }

            for (int i = 0; i < outputPorts.Length && i < outputPortFieldName.Length; i++)
            {
                var outputPort = outputPorts[i];
                var portName = outputPortFieldName[i];
                string portID;
                if (fieldNameToID.TryGetValue(portName, out portID))
                {
                    ulong newId;
                    if (ulong.TryParse(portID, out newId))
                    {
                        outputPort.SetInternalID(newId);
                    }
                    else
                    {
                        outputPort.SetInternalID(0);
                    }
                }
                else
                {
                    outputPort.SetInternalID(0);
                }
            }
        }

        private void ParseInputPort(ScriptStage stage, InputPort inputPort, string portName,
            Dictionary<string, string> properties, bool delayBinds)
        {
            if (inputPort.parentNode == null)
            {
                inputPort.parentNode = this;
            }

            string value;
            if (properties.TryGetValue(portName, out value))
            {
                var parsedValue = ParseValue(stage, portName, value, inputPort.InputType,
                    stage.IsEditorScript, delayBinds);
                if (parsedValue != null)
                {
                    // The same rule as for outputs applies: a parsed variable is treated as a
                    // binding only when the port does not itself carry variables.
                    if (parsedValue is IScriptVariable &&
                        !typeof (IScriptVariable).IsAssignableFrom(inputPort.InputType))
                    {
                        inputPort.SetBoundVariable(parsedValue as IScriptVariable);
                    }
                    else if (parsedValue is OutputPort)
                    {
                        inputPort.SetBoundPort(parsedValue as OutputPort);
                    }
                    else if (parsedValue is ScriptUtility.DelayedOutputBind)
                    {
                        // Sadly, we cannot resolve the output port yet (There's no flag for loading in progress...)
                        // Perform late bind
                        var bind = parsedValue as ScriptUtility.DelayedOutputBind;
                        bind.inputPort = inputPort;

                        if (delayedOutputBinds == null)
                        {
                            delayedOutputBinds = new List<ScriptUtility.DelayedOutputBind>();
                        }

                        delayedOutputBinds.Add(bind);
                    }
                    else if (parsedValue is ScriptUtility.SceneRef)
                    {
                        var sceneRef = (ScriptUtility.SceneRef)parsedValue;
                        // The GUID is recorded before the value so that the reference can be
                        // restored by RefreshSceneReferences if the object resolves to null.
                        inputPort.SetSceneReference(sceneRef.guid);
                        inputPort.SetDefaultValue(sceneRef.obj);
                        hasSceneConnections = true;
                    }
                    else
                    {
                        // Any plain value clears a previous scene reference, so a port never keeps
                        // a stale GUID next to a non-scene value.
                        inputPort.RemoveSceneReference();
                        inputPort.SetDefaultValue(parsedValue);
                    }
                }
            }
        }

        private object ParseValue(ScriptStage stage, string propName, string valueStr, Type inputType,
            bool allowEditorTypes, bool delayBinds)
        {
            var newObj = ScriptUtility.ParseValue(this, stage.Library,
                propName, valueStr, inputType, allowEditorTypes, delayBinds, null);
            return newObj;
        }

        /// <summary>
        /// Called when the script stage is being serialized.
        /// </summary>
        internal void Serialize(ScriptWriter writer, bool unsetModified)
        {
            if (inputPorts == null)
            {
                GatherPorts();
            }

            string fullName = GetType().FullName;

            writer.SetScope(this);
            writer.WriteLine("{");
            writer.WriteProperty("id", id, true);
            writer.WriteProperty("type", fullName, true);

            // Write extra serialized properties
            var extraSerializedProps = GetExtraSerializedProperties();
            foreach (var serializedProperty in extraSerializedProps)
            {
                writer.WriteProperty(serializedProperty.Key, serializedProperty.Value, true);
            }

            // Write script node properties next
            for (int i = 0; i < scriptNodeProperties.Length; i++)
            {
                var nodeProp = scriptNodeProperties[i];
                object value = nodeProp.GetValue(this);
                if (value != null)
                {
                    writer.WriteProperty(nodeProp.Name, value, true);
                }
            }

            // Input ports first because they are the most important
            for (int i = 0; i < inputPorts.Length && i < inputPortFieldName.Length; i++)
            {
                var inputPort = inputPorts[i];
                var portName = inputPortFieldName[i];

                // "Bound variables" override default as they take priority
                var boundVar = inputPort.GetBoundVariable();
                var boundPort = inputPort.GetBoundPort();
                if (boundVar != null)
                {
                    writer.WriteProperty(portName, boundVar, true);
                }
                else if (boundPort != null)
                {
                    writer.WriteProperty(portName, boundPort, true);
                }
                else if (inputPort.AllowDefaultValue)
                {
                    var originalValue = inputPort.GetDefaultValue();
                    // Ports typed as object or Enum, and dynamic ports, are written with their
                    // strong type so that parsing can rebuild the concrete type.
                    if (inputPort.InputType.TypeHandle.Equals(typeof(object).TypeHandle) ||
                        inputPort.InputType.TypeHandle.Equals(typeof(System.Enum).TypeHandle) ||
                        inputPort is DynamicInputPort)
                    {
                        // The scene GUID is set just around the write so that only this property
                        // carries the scene reference.
                        if (inputPort.IsSceneRef)
                        {
                            writer.SetNextSceneReference(inputPort.SceneRefGuid);
                            UnityEngine.Object unityObj = originalValue as UnityEngine.Object;
                            writer.WritePropertyWithStrongType(portName, unityObj, true);
                            writer.UnsetNextSceneReference();
                        }
                        else
                        {
                            writer.WritePropertyWithStrongType(portName, originalValue, true);
                        }
                    }
                    else
                    {
                        if (inputPort.IsSceneRef)
                        {
                            writer.SetNextSceneReference(inputPort.SceneRefGuid);
                            UnityEngine.Object unityObj = originalValue as UnityEngine.Object;
                            writer.WriteProperty(portName, unityObj, true);
                            writer.UnsetNextSceneReference();
                        }
                        else if (originalValue == null)
                        {
                            // Do not serialize the empty values
                            continue;
                        }
                        else
                        {
                            writer.WriteProperty(portName, originalValue, true);
                        }
                    }
                }
            }

            // Output bound variables
            for (int i = 0; i < outputPorts.Length && i < outputPortFieldName.Length; i++)
            {
                var outputPort = outputPorts[i];
                var portName = outputPortFieldName[i];
                var boundVar = outputPort.GetBoundVariable();
                if (boundVar != null)
                {
                    writer.WriteProperty(portName, boundVar, true);
                }
            }

            // Add action bindings
            for (int i = 0; i < triggerPorts.Length && i < triggerPortFieldName.Length; i++)
            {
                var triggerPort = triggerPorts[i];
                var portName = triggerPortFieldName[i];
                if (portName != null)
                {
                    writer.WriteProperty(portName, triggerPort.ToString(), true);
                }
            }

            if (!string.IsNullOrEmpty(comment))
            {
                writer.WriteProperty("comment", comment, true);
            }

            // Position is written last and with false in place of the true given to every other
            // property.
            writer.WriteProperty("position", position, false);

            writer.WriteLine("}");
            writer.SetScope(null);

            // isModified is cleared only when the caller asks, so a save can be done without
            // resetting modification tracking.
            if (unsetModified)
            {
                isModified = false;
            }
        }

        /// <summary>
        /// Gets additional properties to be serialized on the script node.
        /// </summary>
        protected virtual IEnumerable<KeyValuePair<string, object>> GetExtraSerializedProperties()
        {
            yield break;
        }
        #endregion

        #region New copy paste support

        /// <summary>
        /// Clone a script node by making a new copy of itself.
        /// </summary>
        public virtual ScriptNode CreateCopy(ScriptStage stage)
        {
            Type nodeType = GetType();
            ScriptNode node = Activator.CreateInstance(nodeType) as ScriptNode;
            node.parentStage = stage;
            CopyTo(stage, node);

            return node;
        }

        /// <summary>
        /// Copies data from current node to the target node of identical type.
        /// </summary>
        /// <param name="stage">The stage where the node resides in.</param>
        /// <param name="node">The node data to copy all data to.</param>
        /// <param name="onlyPorts">If true, we only copy the ports (not node ID or position).</param>
        public void CopyTo(ScriptStage stage, ScriptNode node, bool onlyPorts = false)
        {
            // isModified is held at true during the copy so that changes to the target do not
            // reach its stage; it is cleared at the end.
            node.isModified = true;

            if (!onlyPorts)
            {
                // The ID is copied as-is, so the copy shares its ID with the source until the
                // caller assigns a new one.
                node.id = this.id;
                node.position = this.position;
                node.hasSize = hasSize;
                node.size = this.size;
                node.bounds = this.bounds;

                node.SetCachedName(this.cachedName);
                node.comment = this.comment;
                node.hasSceneConnections = this.hasSceneConnections;
                node.hasBreakpoint = this.hasBreakpoint;

                ScriptAction actionA = this as ScriptAction;
                ScriptAction actionB = node as ScriptAction;
                if (actionA != null && actionB != null)
                {
                    actionB.ExecuteMode = actionA.ExecuteMode;
                }

                if (node.delayedOutputBinds != null)
                {
                    node.delayedOutputBinds.Clear();
                    node.delayedOutputBinds = null;
                }

                if (this.delayedOutputBinds != null && this.delayedOutputBinds.Count > 0)
                {
                    node.delayedOutputBinds = new List<ScriptUtility.DelayedOutputBind>(this.delayedOutputBinds.Count);
                    for (int i = 0; i < this.delayedOutputBinds.Count; i++)
                    {
                        // Pending binds are recreated against the target's port of the same field
                        // name; binds for names the target lacks are dropped.
                        var fieldName = this.delayedOutputBinds[i].inputPort.fieldName;
                        var newInputPort = node.FindInputPort(fieldName);
                        if (newInputPort != null)
                        {
                            var newBind = new ScriptUtility.DelayedOutputBind(this.delayedOutputBinds[i].outputConnectStr);
                            newBind.inputPort = newInputPort;
                            node.delayedOutputBinds.Add(newBind);
                        }
                    }
                }
            }

            var nodeInputs = this.InputPorts;
            var nodeOutputs = this.OutputPorts;
            var nodeTriggers = this.TriggerPorts;

            var newInputs = node.InputPorts;
            // Ports are matched by index, not by name; this relies on both nodes being of the same
            // type and gathering ports in the same order.
            for (int i = 0; i < nodeInputs.Length && i < newInputs.Length; i++)
            {
                if (newInputs[i].parentNode == null)
                {
                    newInputs[i].parentNode = node;
                }

                nodeInputs[i].CopyTo(stage, node, newInputs[i]);
            }

            if (node.IsDynamic)
            {
                // A dynamic target may rebuild its ports from the inputs just copied; only new or
                // replaced ports are copied again.
                node.OnModified();
                var newInputs2 = node.InputPorts;
                for (int i = 0; i < nodeInputs.Length && i < newInputs2.Length; i++)
                {
                    if (i >= newInputs.Length || newInputs[i] != newInputs2[i])
                    {
                        if (newInputs2[i].parentNode == null)
                        {
                            newInputs2[i].parentNode = node;
                        }

                        nodeInputs[i].CopyTo(stage, node, newInputs2[i]);
                    }
                }
            }

            var newOutputs = node.OutputPorts;
            var newTriggers = node.TriggerPorts;

            for (int i = 0; i < nodeOutputs.Length && i < newOutputs.Length; i++)
            {
                if (newOutputs[i].parentNode == null)
                {
                    newOutputs[i].parentNode = node;
                }

                nodeOutputs[i].CopyTo(stage, newOutputs[i]);
            }

            for (int i = 0; i < nodeTriggers.Length && i < newTriggers.Length; i++)
            {
                if (newTriggers[i].parentNode == null)
                {
                    newTriggers[i].parentNode = node;
                }

                nodeTriggers[i].CopyTo(stage, newTriggers[i]);
            }

            // Size is recalculated after the ports, since a dynamic target may have a different
            // port count from the copied size.
            node.CalculateSize();
            node.CalculateBounds();

            node.isModified = false;
        }
        #endregion

        #region Private helper functions

        /// <summary>
        /// Is this variable in another library?
        /// </summary>
        private bool IsDifferentLibrary(IScriptVariable variable)
        {
            return (this.Library != variable.Library);
        }

        /// <summary>
        /// Is this script function in another library?
        /// </summary>
        private bool IsDifferentLibrary(ScriptFunction function)
        {
            return (this.Library != function.Library);
        }
        #endregion
    }
}
