/*
 * Represents a script function whose body is its own ScriptStage graph. Parse and ParseFromString
 * load the stage from text; CollectStageInfo then scans it for the entry event and the parameter,
 * return and event nodes. From these it builds InputParameters, ReturnPorts and EventPorts, which
 * stay null until parsing or copying has run. Invoke checks its arguments, runs a fresh copy with
 * the arguments set as port defaults, and hands that copy to ScriptBackgroundExecutor through a
 * pooled ScriptInvocation. Execute starts a run; SetAsDone and AbortExecution end it, each setting
 * the isExecuting flag and initializing or deinitializing the stage. Edits call SetModified, which
 * marks the function and its library once.
 */
using System;
using System.IO;
using System.Text;

namespace CytaZa
{
    public sealed class ScriptFunction : IDisposable, IHierarchyItem
    {
        /// <summary>
        /// Links a parameter name and description to its input port and defining node. The setters
        /// copy the text onto the port's display fields and mark the function modified.
        /// </summary>
        public class InputParameter
        {
            private ScriptFunction function;
            private string name;
            private string description;
            private object defaultValue;
            private InputPort inputPort;
            private FuncParamScriptNode node;

            public string Name
            {
                get { return name; }
                set
                {
                    name = value;
                    inputPort.displayName = name;
                    function.SetModified();
                }
            }

            public string Description
            {
                get { return description; }
                set
                {
                    description = value;
                    inputPort.description = description;
                    function.SetModified();
                }
            }

            public object DefaultValue
            {
                get { return defaultValue; }
            }

            public InputPort InputPort
            {
                get { return inputPort; }
            }
            
            public FuncParamScriptNode Node
            {
                get { return node; }
            }

            internal InputParameter(ScriptFunction function, string name, string description, object defaultValue, InputPort inputPort, FuncParamScriptNode node)
            {
                this.function = function;
                this.name = name;
                this.description = description;
                this.defaultValue = defaultValue;
                this.inputPort = inputPort;
                this.node = node;
            }
        }

        /// <summary>
        /// Links a return name and description to an output port. The setters update the port's
        /// display fields and mark the function modified.
        /// </summary>
        public class ReturnPort
        {
            private ScriptFunction function;
            private string name;
            private string description;
            private OutputPort outputPort;

            public string Name
            {
                get { return name; }
                set
                {
                    name = value;
                    outputPort.displayName = name;
                    function.SetModified();
                }
            }

            public string Description
            {
                get { return description; }
                set
                {
                    description = value;
                    outputPort.description = description;
                    function.SetModified();
                }
            }

            public OutputPort OutputPort
            {
                get { return outputPort; }
            }

            internal ReturnPort(ScriptFunction function, string name, string description, OutputPort outputPort)
            {
                this.function = function;
                this.name = name;
                this.description = description;
                this.outputPort = outputPort;
            }
        }

        /// <summary>
        /// Unlike the other port wrappers, its setters change only the stored text, since there is
        /// no port display field to update.
        /// </summary>
        public class EventPort
        {
            private ScriptFunction function;
            private string name;
            private string description;
            private FuncEventScriptAction eventAction;

            public string Name
            {
                get { return name; }
                set
                {
                    name = value;
                    function.SetModified();
                }
            }

            public string Description
            {
                get { return description; }
                set
                {
                    description = value;
                    function.SetModified();
                }
            }

            internal FuncEventScriptAction EventAction
            {
                get { return eventAction; }
            }

            internal EventPort(ScriptFunction function, string name, string description, FuncEventScriptAction eventAction)
            {
                this.function = function;
                this.name = name;
                this.description = description;
                this.eventAction = eventAction;
            }
        }

        private ScriptLibrary parentLibrary;
        /// <summary>
        /// While true, SetModified does nothing, which is how parsing and copying avoid marking the
        /// library.
        /// </summary>
        private bool isModified;
        private string functionName;
        /// <summary>
        /// Folder part of the function's location; MoveInHierarchy stores null instead of an empty
        /// string.
        /// </summary>
        private string functionPath;
        private string sourcePath;
        private bool isPublic = true;
        /// <summary>
        /// Set by parsing or copying; a function built only by the constructor stays unparsed.
        /// </summary>
        private bool isFullyParsed;

        /// <summary>
        /// Owned by this function and disposed in CleanUp.
        /// </summary>
        private ScriptStage internalStage;

        private bool scriptActive;
        private bool isExecuting;
        /// <summary>
        /// Set only on copies made by CreateCopy with a script; these copies are registered with
        /// that script's library.
        /// </summary>
        private Script linkedScript;

        private FunctionEntryScriptEvent entrypoint;
        private InputParameter[] inputParams;
        /// <summary>
        /// Parameter nodes that repeat an earlier parameter's name and were redirected to that
        /// parameter's port.
        /// </summary>
        private FuncParamScriptNode[] inputParamTunnels;
        private ReturnPort[] returnPorts;
        private EventPort[] eventPorts;

        public Script Script
        {
            get { return parentLibrary.Script; }
        }

        public ScriptLibrary Library
        {
            get { return parentLibrary; }
        }

        public ScriptStage InternalStage
        {
            get { return internalStage; }
        }

        public Script LinkedScript
        {
            get { return linkedScript; }
        }

        public string Name
        {
            get { return functionName; }
            internal set
            {
                functionName = value;
                // Renames the stage too, so the function and its stage keep the same name.
                internalStage.Rename(value);
                SetModified();
            }
        }

        public string Path
        {
            get { return functionPath; }
            internal set
            {
                functionPath = value;
            }
        }

        public string FullPath
        {
            get
            {
                // Example: path "Math/Vector" and name "Add" give "Math/Vector/Add"; a null or
                // empty path gives "Add".
                var path = functionPath;

                if (string.IsNullOrEmpty(path) == true)
                {
                    return functionName;
                }

                return path + '/' + functionName;
            }
        }

        public string Description
        {
            get { return internalStage.StageDescription; }
            set
            {
                internalStage.SetDescription(value);
            }
        }

        public string SourcePath
        {
            get
            {
                // Built on first read and cached, so later renames of the function or library do
                // not change it.
                return sourcePath ?? (sourcePath = string.Format("{0} > {1}", parentLibrary.SourcePath, functionName));
            }
        }

        public bool IsPublic
        {
            get
            {
                return this.isPublic;
            }
            set
            {
                // Only an actual change marks the function modified.
                if (this.isPublic != value)
                {
                    this.isPublic = value;
                    SetModified();
                }
            }
        }

        public bool IsPrivate
        {
            get
            {
                return this.isPublic == false;
            }
        }

        public bool IsParsed
        {
            get { return isFullyParsed; }
        }

        public InputParameter[] InputParameters
        {
            get { return inputParams; }
        }

        public ReturnPort[] ReturnPorts
        {
            get { return returnPorts; }
        }

        public EventPort[] EventPorts
        {
            get { return eventPorts; }
        }

        public bool ScriptActive
        {
            get { return scriptActive; }
        }

        public bool IsExecuting
        {
            get { return isExecuting; }
        }

        public string HierarchyText
        {
            // Private functions get a suffix in hierarchy views.
            get { return isPublic == true ? functionName : functionName + " *private*"; }
        }

        public string HierarchyPath
        {
            get { return functionPath; }
        }

        public string HierarchyTooltip
        {
            get { return this.Description; }
        }

        public event ScriptFunctionDelegate Executed
        {
            add
            {
                this.executedInvoker += value;
            }
            remove
            {
                this.executedInvoker -= value;
            }
        }

        public event ScriptFunctionDelegate EventExecuted
        {
            add
            {
                this.eventExecutedInvoker += value;
            }
            remove
            {
                this.eventExecutedInvoker -= value;
            }
        }
        
        private ScriptFunctionDelegate executedInvoker;
        private ScriptFunctionDelegate eventExecutedInvoker;

        /// <summary>
        /// Creates the stage right away, but the port arrays stay null until Parse, ParseFromString
        /// or CreateCopy runs CollectStageInfo.
        /// </summary>
        public ScriptFunction(ScriptLibrary library, string name, string path, bool isPublic)
        {
            parentLibrary = library;
            functionName = name;
            functionPath = path;
            this.isPublic = isPublic;

            internalStage = new ScriptStage(this, 0, name);
        }

        /// <summary>
        /// Instanced copies first unregister from their linked script's library. The library
        /// reference is then cleared, so later SetModified calls stop there.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);

            if (linkedScript != null)
            {
                linkedScript.Library.RemoveInstancedFunction(this);
            }

            parentLibrary = null;

            CleanUp();
        }

        /// <summary>
        /// Disposes the stage and clears every port array. After this, members that use the stage
        /// or the arrays can no longer run.
        /// </summary>
        internal void CleanUp()
        {
            if (internalStage != null)
            {
                internalStage.Dispose();
                internalStage = null;
            }

            linkedScript = null;

            entrypoint = null;
            inputParams = null;
            inputParamTunnels = null;
            returnPorts = null;
            eventPorts = null;
        }

        public ScriptInvocation Invoke(bool strict, params object[] args)
        {
            // The argument count must equal the parameter count. Example: two parameters with args
            // null throws; zero parameters accepts null or an empty array.
            if ((inputParams.Length > 0 && args == null) || inputParams.Length != (args != null ? args.Length : 0))
            {
                throw new ArgumentOutOfRangeException("args", string.Format("This function requires {0} arguments.", inputParams.Length));
            }

            // Strict mode checks each argument's runtime type against its port's InputType. A null
            // argument passes only if the port accepts null.
            if (strict == true)
            {
                for (int paramIndex = 0; paramIndex < inputParams.Length; paramIndex++)
                {
                    var param = inputParams[paramIndex];

                    var inputPort = param.InputPort;

                    var inputType = inputPort.InputType;
                    
                    var obj = args[paramIndex];

                    if (obj != null)
                    {
                        var objType = obj.GetType();

                        if (inputType.IsAssignableFrom(objType) == false)
                        {
                            throw new ArgumentException(string.Format("The value for this parameter cannot be assigned. Found [{0}] but expected [{1}].", objType.FullName, inputType.FullName), param.Name);
                        }
                    }
                    else if (inputPort.CanBeNull == false)
                    {
                        throw new ArgumentException(string.Format("The value for this parameter cannot be assigned. Found [null] but expected [{0}].", inputType.FullName), param.Name);
                    }
                }
            }

            // Each call runs a new unlinked copy, so the original stage is never changed by
            // execution. The copy is disposed when the invocation is released.
            var copy = CreateCopy(null);

            var invocation = ScriptInvocation.Get(copy);

            var copyParams = copy.inputParams;

            for (int paramIndex = 0; paramIndex < copyParams.Length; paramIndex++)
            {
                // Arguments match parameters by index, in the order CollectStageInfo found the
                // parameter nodes.
                copyParams[paramIndex].InputPort.SetDefaultValue(args[paramIndex]);
            }

            // Runs the copy with the invocation as its executor and no callstack. The update with
            // a zero delta then processes the stage and any queued triggers once before the
            // background executor takes over.
            copy.Execute(invocation, null);

            invocation.Update(0f);

            ScriptBackgroundExecutor.PushInvocation(invocation);

            return invocation;
        }

        /// <summary>
        /// Ignored while a run is already in progress. The stage is initialized first, then
        /// parameter nodes and tunnels are notified, then the entry event fires. With no entry
        /// event, nothing is triggered.
        /// </summary>
        public void Execute(IScriptExecutor executor, ScriptCallstack callstack)
        {
            if (isExecuting == false)
            {
                isExecuting = true;

                internalStage.InitializeStage(executor);

                for (int inputIndex = 0; inputIndex < inputParams.Length; inputIndex++)
                {
                    inputParams[inputIndex].Node.OnFunctionExecutedInternal();
                }

                for (int inputIndex = 0; inputIndex < inputParamTunnels.Length; inputIndex++)
                {
                    inputParamTunnels[inputIndex].OnFunctionExecutedInternal();
                }

                if (entrypoint != null)
                {
                    entrypoint.OnExecuteFunction(executor, callstack);
                }
            }
        }

        internal void Update(float dt)
        {
            internalStage.Update(dt);
        }

        /// <summary>
        /// isModified is held true during setup so SetModified calls from copying the stage are
        /// ignored. It is then cleared, so the copy starts unmodified.
        /// </summary>
        public ScriptFunction CreateCopy(Script linkedScript)
        {
            var copy = new ScriptFunction(parentLibrary, functionName, functionPath, isPublic);
            copy.isModified = true;
            copy.linkedScript = linkedScript;
            copy.isFullyParsed = true;

            internalStage.CopyTo(copy.internalStage);

            // Rebuilds the port arrays from the copied stage, so the copy's ports belong to its
            // own nodes.
            copy.CollectStageInfo();

            copy.isModified = false;

            if (linkedScript != null)
            {
                linkedScript.Library.AddInstancedFunction(copy);
            }

            return copy;
        }

        public void RefreshSceneReferences()
        {
            internalStage.RefreshSceneReferences();
        }

        public void MoveInHierarchy(string newPath)
        {
            // An empty string is stored as null, so Path and FullPath treat both cases the same.
            if (newPath != null && newPath.Length == 0)
            {
                newPath = null;
            }

            functionPath = newPath;

            SetModified();
        }

        /// <summary>
        /// Only the first call after a reset reaches the library. The flag is reset by Serialize
        /// with unsetModified, and by parsing or copying.
        /// </summary>
        internal void SetModified()
        {
            if (isModified == false)
            {
                isModified = true;

                if (parentLibrary != null)
                {
                    parentLibrary.SetModified();
                }
            }
        }

        internal void InitializeScript()
        {
            scriptActive = true;

            internalStage.InitializeScript();
        }

        internal void DeinitializeScript()
        {
            scriptActive = false;

            internalStage.DeinitializeScript();
        }

        /// <summary>
        /// Only a running function is torn down. The Executed event fires after the stage is
        /// deinitialized.
        /// </summary>
        internal void SetAsDone()
        {
            if (isExecuting == true)
            {
                isExecuting = false;

                internalStage.DeinitializeStage();

                if (executedInvoker != null)
                {
                    executedInvoker(this);
                }
            }
        }

        internal void OnEventExecuted()
        {
            if (eventExecutedInvoker != null)
            {
                this.eventExecutedInvoker(this);
            }
        }

        /// <summary>
        /// Same teardown as SetAsDone but without raising Executed.
        /// </summary>
        internal void AbortExecution()
        {
            if (isExecuting == true)
            {
                isExecuting = false;

                internalStage.DeinitializeStage();
            }
        }

        internal void OnVariableRemoved(IScriptVariable variable)
        {
            internalStage.OnVariableRemoved(variable);
        }

        internal void OnFunctionChanged(ScriptFunction function)
        {
            internalStage.OnFunctionChanged(function);
        }

        internal void OnRenamedFunction(ScriptFunction function)
        {
            internalStage.OnRenamedFunction(function);
        }

        internal void OnFunctionRemoved(ScriptFunction function)
        {
            internalStage.OnFunctionRemoved(function);
        }

        internal void OnLibraryReimport(ScriptLibrary library)
        {
            internalStage.OnLibraryReimport(library);
        }

        internal void ResolveLibraryLinks()
        {
            internalStage.ResolveLibraryLinks();
        }

        /// <summary>
        /// Rebuilds the port arrays from the stage's current nodes.
        /// </summary>
        internal void UpdateFunctionPorts()
        {
            CollectStageInfo();
        }

        /// <summary>
        /// Reads lines until the end of input or a line starting with "&lt;/function&gt;", which is
        /// kept. The reader is left just after this function's block.
        /// </summary>
        public void Parse(TextReader reader)
        {
            isModified = true;
            
            var build = new StringBuilder();

            while (true)
            {
                var line = reader.ReadLine();

                if (line == null)
                {
                    break;
                }

                build.AppendLine(line);

                if (line.Length >= 11 && line.StartsWith("</function>"))
                {
                    break;
                }
            }

            var copyString = build.ToString();

            ParseFromString(copyString);

            isModified = false;
        }

        internal void ParseFromString(string copyString)
        {
            // Holding isModified true blocks SetModified during the stage parse, so loading never
            // marks the library modified.
            isModified = true;
            isFullyParsed = true;

            using (var stringReader = new StringReader(copyString))
            {
                internalStage.Parse(stringReader);
            }

            CollectStageInfo();

            isModified = false;
        }

        /// <summary>
        /// Parameter nodes with the same name merge into one parameter, matched case-sensitively.
        /// The first defines the port; later ones with a matching type become tunnels, and
        /// mismatched ones are logged. Example: nodes named "speed", empty, "speed" give parameters
        /// "speed" and "param2", with the third node tunnelled to the first port.
        /// </summary>
        private void CollectStageInfo()
        {
            this.entrypoint = internalStage.FindEventOfType<FunctionEntryScriptEvent>();

            FuncParamScriptNode[] paramNodes = internalStage.FindNodesOfType<FuncParamScriptNode>();
            FuncReturnScriptAction[] returnNodes = internalStage.FindNodesOfType<FuncReturnScriptAction>();
            FuncEventScriptAction[] eventNodes = internalStage.FindNodesOfType<FuncEventScriptAction>();
            
            var inputList = new System.Collections.Generic.List<InputParameter>();
            var inputTunnelList = new System.Collections.Generic.List<FuncParamScriptNode>();

            var inputDict = new System.Collections.Generic.Dictionary<string, InputPort>();

            for (int nodeIndex = 0; nodeIndex < paramNodes.Length; nodeIndex++)
            {
                var nameInput = paramNodes[nodeIndex].NameInput;
                var descInput = paramNodes[nodeIndex].DescInput;
                var defaultValueInput = paramNodes[nodeIndex].DefaultValueInput;
                var paramInput = paramNodes[nodeIndex].ParamInput;

                var inputName = nameInput.DefaultValue;
                var inputDesc = descInput.DefaultValue;

                if (string.IsNullOrEmpty(inputName) == true)
                {
                    // Unnamed ports are numbered by their 1-based position in the node list, not
                    // by how many parameters exist.
                    inputName = string.Concat("param", nodeIndex + 1);
                }

                if (string.IsNullOrEmpty(inputDesc) == true)
                {
                    inputDesc = string.Empty;
                }
                
                InputPort existingInput;

                if (inputDict.TryGetValue(inputName, out existingInput) == false)
                {
                    // Uses the node's default-value input when it has one, otherwise the default
                    // of the port's input type.
                    var defaultValue = (defaultValueInput != null) ? defaultValueInput.GetRawValue() : paramInput.InputType.GetDefaultValue();

                    inputList.Add(new InputParameter(this, inputName, inputDesc, defaultValue, paramInput, paramNodes[nodeIndex]));
                    inputDict.Add(inputName, paramInput);

                    // Passing null clears any override left from an earlier collection, because
                    // UpdateFunctionPorts can run this again.
                    paramNodes[nodeIndex].SetOverrideInputInternal(null);
                }
                else
                {
                    if (paramNodes[nodeIndex].SetOverrideInputInternal(existingInput) == true)
                    {
                        inputTunnelList.Add(paramNodes[nodeIndex]);
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("A parameter port with the same name as another parameter port, but with a different return type was found. Port name: " + inputName);
                    }
                }
            }

            this.inputParams = inputList.ToArray();
            this.inputParamTunnels = inputTunnelList.ToArray();

            var outputList = new System.Collections.Generic.List<ReturnPort>();
            var outputDict = new System.Collections.Generic.Dictionary<string, OutputPort>();

            for (int nodeIndex = 0; nodeIndex < returnNodes.Length; nodeIndex++)
            {
                var nameInput = returnNodes[nodeIndex].NameInput;
                var descInput = returnNodes[nodeIndex].DescInput;
                var returnPort = returnNodes[nodeIndex].ReturnOutput;

                var returnName = nameInput.DefaultValue;
                var returnDesc = descInput.DefaultValue;

                if (string.IsNullOrEmpty(returnName) == true)
                {
                    returnName = string.Concat("return", nodeIndex + 1);
                }

                if (string.IsNullOrEmpty(returnDesc) == true)
                {
                    returnDesc = string.Empty;
                }

                OutputPort existingReturn;

                // Return nodes merge by name the same way, but repeats are only redirected to the
                // first port, never kept as tunnels.
                if (outputDict.TryGetValue(returnName, out existingReturn) == false)
                {
                    outputList.Add(new ReturnPort(this, returnName, returnDesc, returnPort));
                    outputDict.Add(returnName, returnPort);

                    returnNodes[nodeIndex].SetOverrideOutputInternal(null);
                }
                else
                {
                    if (returnNodes[nodeIndex].SetOverrideOutputInternal(existingReturn) == false)
                    {
                        UnityEngine.Debug.LogError("A return port with the same name as another return port, but with a different return type was found. Port name: " + returnName);
                    }
                }
            }

            this.returnPorts = outputList.ToArray();
            
            var eventList = new System.Collections.Generic.List<EventPort>();

            for (int nodeIndex = 0; nodeIndex < eventNodes.Length; nodeIndex++)
            {
                // Name and description come from the first two input ports. Event nodes are not
                // merged, so two events may share a name.
                var nameInput = eventNodes[nodeIndex].InputPorts[0] as InputPort<string>;
                var descInput = eventNodes[nodeIndex].InputPorts[1] as InputPort<string>;

                var eventName = nameInput.DefaultValue;
                var eventDesc = descInput.DefaultValue;

                if (string.IsNullOrEmpty(eventName) == true)
                {
                    eventName = string.Concat("event", nodeIndex + 1);
                }

                if (string.IsNullOrEmpty(eventDesc) == true)
                {
                    eventDesc = string.Empty;
                }
                
                eventList.Add(new EventPort(this, eventName, eventDesc, eventNodes[nodeIndex]));
            }

            this.eventPorts = eventList.ToArray();
        }

        /// <summary>
        /// Writes the stage. Modified is cleared only when requested, so a write that is not a save
        /// keeps the flag.
        /// </summary>
        internal void Serialize(ScriptWriter writer, bool unsetModified)
        {
            internalStage.Serialize(writer, unsetModified);

            if (unsetModified == true)
            {
                isModified = false;
            }
        }

        public override string ToString()
        {
            return functionName;
        }
    }
}
