using System;
using System.Collections.Generic;

using System.IO;

using UnityEngine;

namespace CytaZa
{
	public sealed class ScriptStage : IDisposable
	{
		/// <summary>Script this stage belongs to.</summary>
		private Script parentScript;
		/// <summary>Function this stage belongs to. (If it is one.)</summary>
		private ScriptFunction parentFunction;

		/// <summary>Whether the stage is parsing or not.</summary>
		private bool isParsing;

		/// <summary>Index of the stage in the owner.</summary>
		private int stageIndex;
		/// <summary>Name of stage.</summary>
		private string stageName;
		/// <summary>Description of stage.</summary>
		private string stageDescription;

		/// <summary>Source path of the stage.</summary>
		private string sourcePath;

		/// <summary>State so we can know if this stage has unsaved changes or not.</summary>
		private bool isModified;
		/// <summary>Whether this stage is ignoring any modifications done or not.</summary>
		private bool ignoreModifications;

		/// <summary>Whether this stage has any connections to the scene or not.</summary>
		private bool hasSceneConnections;

		/// <summary>State so we know the script is running.</summary>
		private bool scriptActive;
		/// <summary>State so we know the stage is running.</summary>
		private bool stageActive;
		/// <summary>State so we keep track of variables reset.</summary>
		private bool hasInitializedBefore;

		/// <summary>Internal ID counter to keep track of added nodes.</summary>
		internal ulong nodeIDcounter = 0;

		/// <summary>Names of the variables whose values are restored when the stage is initialized again.</summary>
		private string[] variableDefaultNames;
		/// <summary>Values the variables are restored to when the stage is initialized again.</summary>
		private object[] variableDefaultValues;

		/// <summary>Whether there are unresolved binds in this stage or not.</summary>
		private bool hasUnresolvedBinds;

		/// <summary>List of nodes this stage has.</summary>
		private List<ScriptNode> scriptNodes = new List<ScriptNode>();
		/// <summary>List of nodes that are events.</summary>
		private List<ScriptEvent> scriptEvents = new List<ScriptEvent>();
		/// <summary>List of nodes that are actions.</summary>
		private List<ScriptAction> scriptActions = new List<ScriptAction>();
		/// <summary>List of comments this stage has.</summary>
		private List<ScriptComment> scriptComments = new List<ScriptComment>();

		/// <summary>Dictionary of nodes by ID.</summary>
		private Dictionary<ulong, ScriptNode> scriptNodeByID = new Dictionary<ulong, ScriptNode>();

		[Obsolete("Remove in CytaZa 0.15")]
		/// <summary>Dictionary of ports by ID.</summary>
		private Dictionary<ulong, OutputPort> outputPortsByID = new Dictionary<ulong, OutputPort>();

		/// <summary>Dictionary for variables used on this stage.</summary>
		private Dictionary<string, IScriptVariable> variables = new Dictionary<string, IScriptVariable>();
		/// <summary>Variable folder for variables on script level.</summary>
		private VariableScriptFolder variableRoot = new VariableScriptFolder();

		/// <summary>Script this stage belongs to.</summary>
		public Script Script { get { return this.parentScript; } }
		/// <summary>Get the parent script or function.</summary>
		public Script LinkedScript {
			get {
				// The script parent is checked first. A function stage also stores the function's
				// script, so this branch usually returns.
				if(this.parentScript != null) {
					return this.parentScript;
				}
				if(this.parentFunction != null) {
					return this.parentFunction.LinkedScript;
				}
				Debug.LogError("[CYTAZA] Stage missing parent script or function. Stage name: " + this.stageName, this.LoggingObject);
				return null;
			}
		}

		/// <summary>Whether this stage belongs to a function or not.</summary>
		public bool IsInsideFunction { get { return this.parentFunction == null ? false : true; } }
		/// <summary>Function this stage belongs to. (If it is one.)</summary>
		public ScriptFunction Function { get { return this.parentFunction; } }

		/// <summary>Library this script belongs to.</summary>
		public ScriptLibrary Library {
			get {
				// With no parent script this goes through the function. After Dispose both parents
				// are null, and this throws.
				if(this.parentScript == null) {
					return this.parentFunction.Library;
				}
				return this.parentScript.Library;
			}
		}

		/// <summary>Get whether disposed or not.</summary>
		public bool IsDisposed { get { return this.parentScript == null && this.parentFunction == null; } }
		/// <summary>Whether this stage is read-only or not.</summary>
		public bool IsReadOnly { get {
			if(this.parentScript == null) {
				return this.parentFunction.Library.IsReadOnly;
			}
			return this.parentScript.IsReadOnly;
		} }
		/// <summary>Whether the stage belongs to an editor or runtime library.</summary>
		public bool IsEditorScript { get {
			if(this.parentScript == null) {
				return this.parentFunction.Library.IsEditorLib;
			}
			return this.parentScript.IsEditorScript;
		} }

		/// <summary>Index of the stage in script.</summary>
		public int StageIndex { get { return this.stageIndex; } internal set { this.stageIndex = value; } }
		/// <summary>Name of stage.</summary>
		public string StageName { get { return this.stageName; } }
		/// <summary>Description of stage.</summary>
		public string StageDescription { get { return this.stageDescription; } }
		/// <summary>Source path of the stage.</summary>
		public string SourcePath { get {
			if(this.sourcePath == null) {
				if(this.parentFunction != null) {
					// The path is cached until Rename clears it, so a later change to a parent's
					// path is not picked up here.
					this.sourcePath = string.Format("{0} > FUNC[{1}]", this.parentFunction.SourcePath, this.stageName);
				} else {
					this.sourcePath = string.Format("{0} > STAGE[{1}]", this.parentScript.SourcePath, this.stageName);
				}
			}
			return this.sourcePath;
		} }

		/// <summary>Whether the script is active.</summary>
		public bool ScriptActive { get { return this.scriptActive; } }
		/// <summary>Whether the stage is active.</summary>
		public bool StageActive { get { return this.stageActive; } }

		/// <summary>Whether this stage has any connections to the scene or not.</summary>
		public bool HasSceneConnections { get { return this.hasSceneConnections; } }

		/// <summary>Amount of nodes this stage has.</summary>
		public int NodeCount { get { return this.scriptNodes.Count; } }
		/// <summary>Get an enumerator of the nodes this stage has.</summary>
		public IEnumerable<ScriptNode> Nodes { get { return this.scriptNodes; } }

		/// <summary>Amount of comments this stage has.</summary>
		public int CommentCount { get { return this.scriptComments.Count; } }
		/// <summary>Get an enumerator of the comments this stage has.</summary>
		public IEnumerable<ScriptComment> Comments { get { return this.scriptComments; } }

		/// <summary>Amount of variables this stage has.</summary>
		public int VariableCount { get { return this.variables.Count; } }
		/// <summary>Get an enumerator of the variables this stage has.</summary>
		public IEnumerable<IScriptVariable> Variables { get { return this.variables.Values; } }
		/// <summary>Get an enumerator of the variable names this stage has.</summary>
		public IEnumerable<string> VariableNames { get { return this.variables.Keys; } }
		/// <summary>Variable folder root.</summary>
		public VariableScriptFolder VariableRoot { get { return this.variableRoot; } }

		/// <summary>Whether this stage is parsing or not.</summary>
		internal bool IsParsing { get { return this.isParsing; } }
		/// <summary>Whether there are unresolved binds in this stage or not.</summary>
		internal bool HasUnresolvedBinds { get { return this.hasUnresolvedBinds; } }

		/// <summary>Internal Unity object for logging.</summary>
		internal UnityEngine.Object LoggingObject {
			get {
				if(this.parentScript == null) {
					return this.parentFunction.Library.internalAsset;
				}
				return this.parentScript.internalAsset;
			}
		}

		/// <summary>Create a new stage.</summary>
		/// <param name="parentScript">Parent script.</param>
		/// <param name="stageIndex">Index of the stage.</param>
		/// <param name="stageName">Name of the stage.</param>
		public ScriptStage(Script parentScript, int stageIndex, string stageName)
		{
			this.parentScript      = parentScript;
			this.parentFunction    = null;
			this.stageIndex        = stageIndex;
			this.stageName         = stageName;
			this.stageDescription  = null;
		}

		/// <summary>Create a new stage for use inside a function.</summary>
		/// <param name="function">Parent function.</param>
		/// <param name="stageIndex">Index of the stage.</param>
		/// <param name="stageName">Name of the stage.</param>
		public ScriptStage(ScriptFunction function, int stageIndex, string stageName)
		{
			this.parentScript      = function.Script;
			this.parentFunction    = function;
			this.stageIndex        = stageIndex;
			this.stageName         = stageName;
			this.stageDescription  = null;
		}

		/// <summary>Dispose of the stage and all data in it.</summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);

			this.CleanUp();

			this.parentScript   = null;
			this.parentFunction = null;
		}

		/// <summary>Clean all data in the stage.</summary>
		public void CleanUp()
		{
			// Nodes are disposed before the lists are cleared, so each node can still reach the
			// stage while it is disposed.
			for(int i = 0; i < this.scriptNodes.Count; i++) {
				this.scriptNodes[i].Dispose();
			}

			this.nodeIDcounter = 0;
			this.scriptNodes.Clear();
			this.scriptEvents.Clear();
			this.scriptActions.Clear();
			this.scriptComments.Clear();
			this.scriptNodeByID.Clear();
			this.outputPortsByID.Clear();

			foreach(KeyValuePair<string, IScriptVariable> kvp in this.variables) {
				// Variables are detached from the library before they are dropped.
				kvp.Value.Library = null;
			}
			this.variables.Clear();

			this.cachedActorEvents = null;
			this.cachedActorAnyEvents = null;
			// Resetting the mask and caches makes the next actor event collect the nodes again.
			this.actorEventsMask = 0;
			this.cachedActorSharedEvents = null;
		}

		/// <summary>Set this stage as modified.</summary>
		internal void SetModified()
		{
			// Only the first change is passed up to the parent. Later calls do nothing until
			// isModified is cleared by a save or a parse.
			if(!this.isModified && !this.ignoreModifications) {
				this.isModified = true;
				if(this.parentFunction != null) {
					this.parentFunction.SetModified();
				} else {
					this.parentScript.SetModified();
				}
			}
		}

		/// <summary>Set whether this stage should ignore modifications or not.</summary>
		/// <param name="state"></param>
		internal void SetIgnoreModified(bool state)
		{
			this.ignoreModifications = state;
		}

		/// <summary>Set whether the stage is parsing or not.</summary>
		internal void SetParsing(bool state)
		{
			// An unchanged state is logged but still assigned, so callers that nest or repeat
			// calls are not stopped.
			if(this.isParsing == state) {
				Debug.LogError("Setting parsing state to already existing state. This is a faulty behaviour.", this.LoggingObject);
			}
			this.isParsing = state;
		}

		/// <summary>Mark this stage as have scene connections.</summary>
		internal void SetHasSceneConnections()
		{
			if(this.hasSceneConnections == false) {
				this.hasSceneConnections = true;
			}
		}

		/// <summary>Check if this stage has any scene connections.</summary>
		internal void RefreshHasSceneConnections()
		{
			this.hasSceneConnections = false;
			for(int i = 0; i < this.scriptNodes.Count; i++) {
				if(this.scriptNodes[i].HasSceneConnections) {
					this.hasSceneConnections = true;
					return;
				}
			}
		}

		/// <summary>Register port into dictionary.</summary>
		/// <param name="port"></param>
		[Obsolete("Remove in CytaZa 0.15")]
		internal bool RegisterPort(OutputPort port)
		{
			// Port IDs of zero or below are not registered, yet the call still reports success.
			if(port.InternalID > 0) {
				if(!this.outputPortsByID.ContainsKey(port.InternalID)) {
					this.outputPortsByID.Add(port.InternalID, port);
					return true;
				}
				Debug.LogError("Attempted to double register output port ID " + port.InternalID + " (" + port.displayName + ") on node ID " + port.parentNode.ID + " (" + port.parentNode.NodeName + ").", this.LoggingObject);
				return false;
			}
			return true;
		}

		/// <summary>Remove port from dictionary.</summary>
		/// <param name="port"></param>
		[Obsolete("Remove in CytaZa 0.15")]
		internal void UnregisterPort(OutputPort port)
		{
			if(port.InternalID > 0) {
				this.outputPortsByID.Remove(port.InternalID);
			}
		}

		/// <summary>Call to remove all references to a actor.</summary>
		/// <param name="actor"></param>
		internal void OnActorRemoved(ScriptActor actor)
		{
			for(int i = 0; i < this.scriptNodes.Count; i++) {
				this.scriptNodes[i].OnActorRemoved(actor);
			}
		}

		/// <summary>Call to remove all references to a variable.</summary>
		/// <param name="variable"></param>
		internal void OnVariableRemoved(IScriptVariable variable)
		{
			for(int i = 0; i < this.scriptNodes.Count; i++) {
				this.scriptNodes[i].OnVariableRemoved(variable);
			}
		}

		/// <summary>Call to remove all references to a function.</summary>
		/// <param name="function"></param>
		internal void OnFunctionRemoved(ScriptFunction function)
		{
			// The nodes are iterated over a snapshot, because removing a function can change the
			// node list during the loop.
			foreach(ScriptNode node in this.scriptNodes.ToArray()) {
				node.OnFunctionRemoved(function);
			}
		}

		/// <summary>Call when the content of a function has changed.</summary>
		/// <param name="function"></param>
		internal void OnFunctionChanged(ScriptFunction function)
		{
			ScriptFunctionNode[] funcNodes = FindNodesOfType<ScriptFunctionNode>();
			for(int i = 0; i < funcNodes.Length; i++) {
				if(funcNodes[i].Function == function) {
					funcNodes[i].OnFunctionChanged();
				}
			}
		}

		/// <summary>Call when a function has been renamed.</summary>
		/// <param name="function"></param>
		internal void OnRenamedFunction(ScriptFunction function)
		{
			ScriptFunctionNode[] funcNodes = FindNodesOfType<ScriptFunctionNode>();
			for(int i = 0; i < funcNodes.Length; i++) {
				if(funcNodes[i].Function == function) {
					funcNodes[i].OnRenamedFunction();
				}
			}
		}

		/// <summary>Called when a function is now loaded that somewhere in this node had unresolved binds.</summary>
		/// <param name="funcNode"></param>
		internal void OnDelayedFunctionLoad(ScriptFunctionNode funcNode)
		{
			if(this.hasUnresolvedBinds) {
				this.hasUnresolvedBinds = false;
				for(int i = 0; i < this.scriptNodes.Count; i++) {
					if(this.scriptNodes[i].HasUnresolvedBinds) {
						this.scriptNodes[i].LateBindings(null, true);
						// The flag is rebuilt from scratch. It becomes true again if any node
						// still fails to bind after the retry.
						if(!this.hasUnresolvedBinds && this.scriptNodes[i].HasUnresolvedBinds) {
							this.hasUnresolvedBinds = true;
						}
					}
				}
			}
		}

		/// <summary>Call when this script has been reimported.</summary>
		/// <param name="library"></param>
		internal void OnLibraryReimport(ScriptLibrary library)
		{
			for(int i = 0; i < this.scriptNodes.Count; i++) {
				this.scriptNodes[i].OnLibraryReimport(library);
			}
		}

		/// <summary>Resolve library links. Run for delayed loading of functions.</summary>
		internal void ResolveLibraryLinks()
		{
			for(int i = 0; i < this.scriptActions.Count; i++) {
				ScriptFunctionNode funcNode = this.scriptActions[i] as ScriptFunctionNode;
				if(funcNode != null && funcNode.Function == null) {
					funcNode.ResolveFunctionLink();
				}
			}
		}

		/// <summary>Add node to stage.</summary>
		/// <param name="node"></param>
		internal void AddNode(ScriptNode node)
		{
			this.scriptNodes.Add(node);
			if(node is ScriptEvent) {
				this.scriptEvents.Add(node as ScriptEvent);
			}
			if(node is ScriptAction) {
				this.scriptActions.Add(node as ScriptAction);
			}
			// Keeps the counter at or above the highest ID in use, so IDs given out later do not
			// collide with added nodes.
			if(node.ID > this.nodeIDcounter) {
				this.nodeIDcounter = node.ID;
			}

			if(this.parentFunction != null) {
				if(node is FuncReturnScriptAction || node is FuncParamScriptNode || node is FuncEventScriptAction) {
					this.parentFunction.UpdateFunctionPorts();
					ScriptModifications.UpdatedFunction(this.parentFunction);
				}
			}
		}

		private ActorEventScriptEvent[] cachedActorEvents;
		private ActorAnyEventScriptEvent[] cachedActorAnyEvents;

		private void CollectActorEvents()
		{
			this.cachedActorEvents = this.FindEventsOfType<ActorEventScriptEvent>();
			this.cachedActorAnyEvents = this.FindEventsOfType<ActorAnyEventScriptEvent>();

			// The shared arrays and the mask are rebuilt only when named actor events exist.
			// Otherwise they keep their previous values, which CleanUp resets to null and zero.
			if(this.cachedActorEvents != null && this.cachedActorEvents.Length > 0) {
				this.actorEventsMask = 0;
				int sharedExtraCount = ScriptActorEvents.SharedExtraCount;
				this.cachedActorSharedEvents = new ActorEventScriptEvent[sharedExtraCount][];
				List<ActorEventScriptEvent>[] lists = new List<ActorEventScriptEvent>[sharedExtraCount];
				for(int i = 0; i < this.cachedActorEvents.Length; i++) {
					string name = this.cachedActorEvents[i].EventName;
					int index = ScriptActorEvents.GetIndex(name);
					if(index != -1) {
						if(lists[index] == null) {
							lists[index] = new List<ActorEventScriptEvent>();
						}
						// A 64-bit mask, so indices from 64 upward wrap the shift and set the
						// wrong bit.
						this.actorEventsMask |= 1UL << index;
						lists[index].Add(this.cachedActorEvents[i]);
					}
				}
				for(int i = 0; i < sharedExtraCount; i++) {
					if(lists[i] != null) {
						this.cachedActorSharedEvents[i] = lists[i].ToArray();
					} else {
						this.cachedActorSharedEvents[i] = null;
					}
				}
			}
		}

		internal void SendActorEvent(ScriptActor actor, string eventName, int argumentInt, float argumentFloat, object argumentRaw)
		{
			// The event caches are filled lazily on first use and cleared only in CleanUp. Nodes
			// added or removed after that are not reflected in the caches.
			if(this.cachedActorEvents == null) {
				this.CollectActorEvents();
			}

			ActorEventScriptEvent[] actorEvents = this.cachedActorEvents;
			if(actorEvents != null && actorEvents.Length > 0) {
				for(int i = 0; i < actorEvents.Length; i++) {
					actorEvents[i].OnActorEvent(actor, eventName, argumentInt, argumentFloat, argumentRaw);
				}
			}

			ActorAnyEventScriptEvent[] actorAnyEvents = this.cachedActorAnyEvents;
			if(actorAnyEvents != null && actorAnyEvents.Length > 0) {
				for(int i = 0; i < actorAnyEvents.Length; i++) {
					actorAnyEvents[i].OnActorEvent(actor, eventName, argumentInt, argumentFloat, argumentRaw);
				}
			}
		}

		private ActorEventScriptEvent[][] cachedActorSharedEvents;
		private ulong actorEventsMask;

		internal void SendActorEvent(ScriptActor actor, int eventIndex, int argumentInt, float argumentFloat, object argumentRaw)
		{
			if(this.cachedActorEvents == null) {
				this.CollectActorEvents();
			}

			// The range check runs after collection, so an index outside the range still fills the
			// caches and then does nothing.
			if(eventIndex < 0 || eventIndex >= ScriptActorEvents.SharedExtraCount) {
				return;
			}
			// The mask has one bit per shared event index that at least one node listens to. An
			// index with no listeners returns here before the array lookup. For example, listeners
			// at indices 0 and 3 give a mask of 9.
			if((actorEventsMask & (1UL << eventIndex)) == 0) {
				return;
			}

			ActorEventScriptEvent[] actorEvents = this.cachedActorSharedEvents[eventIndex];
			if(actorEvents != null && actorEvents.Length > 0) {
				for(int i = 0; i < actorEvents.Length; i++) {
					actorEvents[i].OnActorEvent(actor, null, argumentInt, argumentFloat, argumentRaw);
				}
			}
		}

		internal void OnLevelLoaded(int levelIndex)
		{
			LevelLoadedScriptEvent[] loadedEvents = FindEventsOfType<LevelLoadedScriptEvent>();
			if(loadedEvents != null && loadedEvents.Length > 0) {
				for(int i = 0; i < loadedEvents.Length; i++) {
					loadedEvents[i].OnLevelLoaded(levelIndex);
				}
			}
		}

		/// <summary>Rename this stage.</summary>
		/// <param name="newName"></param>
		public void Rename(string newName)
		{
			this.stageName = newName;
			this.sourcePath = null;

			this.SetModified();
		}

		/// <summary>Set the description of this stage.</summary>
		/// <param name="description"></param>
		public void SetDescription(string description)
		{
			this.stageDescription = description;

			this.SetModified();
		}

		/// <summary>Initialize the script.</summary>
		internal void InitializeScript()
		{
			this.scriptActive = true;

			for(int i = 0; i < this.scriptNodes.Count; i++) {
				ScriptNode node = this.scriptNodes[i];
				node.Initialize(false);
			}
		}
		/// <summary>Initialize the stage.</summary>
		internal void InitializeStage(IScriptExecutor executor)
		{
			this.stageActive = true;

			// Variables keep their current values on the first initialization. On later runs they
			// are reset to the defaults captured at parse time, and names that no longer exist are
			// skipped.
			if(!this.hasInitializedBefore) {
				this.hasInitializedBefore = true;
			} else if(this.variableDefaultNames != null && this.variableDefaultValues != null) {
				for(int i = 0; i < this.variableDefaultNames.Length; i++) {
					string name = this.variableDefaultNames[i];
					object value = this.variableDefaultValues[i];

					IScriptVariable variable;
					if(this.variables.TryGetValue(name, out variable)) {
						variable.SetValue(value);
					}
				}
			}

			for(int i = 0; i < this.scriptNodes.Count; i++) {
				ScriptNode node = this.scriptNodes[i];
				node.Initialize(true);
			}

			// Nodes are initialized before the entry point fires, so the flow starts with every
			// node ready. Only the first entry-point event found is notified.
			StageEntrypointScriptEvent entrypoint = this.FindEventOfType<StageEntrypointScriptEvent>();
			if(entrypoint != null) {
				entrypoint.OnStageInitialized(executor);
			}
		}

		/// <summary>Deinitialize the script.</summary>
		internal void DeinitializeScript()
		{
			this.scriptActive = false;

			for(int i = 0; i < this.scriptNodes.Count; i++) {
				ScriptNode node = this.scriptNodes[i];
				node.Deinitialize(false);
			}
		}
		/// <summary>Deinitialize the stage.</summary>
		internal void DeinitializeStage()
		{
			this.stageActive = false;

			for(int i = 0; i < this.scriptNodes.Count; i++) {
				ScriptNode node = this.scriptNodes[i];
				node.Deinitialize(true);
			}
		}

		/// <summary>Called whenever there's a change in this stage.</summary>
		public bool EvaluateErrors(out ScriptErrorLevel errorLevel, out string errorText, out ScriptNode errorNode)
		{
			string typeString = null;

			errorNode = null;

			if(this.parentFunction != null) {
				typeString = "Function";
				// The checks run in order and the first problem found is returned. A missing entry
				// point therefore hides any flow errors.
				FunctionEntryScriptEvent[] entryNodes = this.FindNodesOfType<FunctionEntryScriptEvent>();
				if(entryNodes == null || entryNodes.Length == 0) {
					errorLevel = ScriptErrorLevel.Error;
					errorText = "Function needs entrypoint event node.";
					return true;
				}

				FunctionExitScriptAction exitAction = this.FindNodeOfType<FunctionExitScriptAction>();
				if(exitAction == null) {
					errorLevel = ScriptErrorLevel.Warning;
					errorText = "Function does not have an exit node.";
					return true;
				}
			} else {
				typeString = "Stage";
				StageEntrypointScriptEvent[] entryNodes = this.FindNodesOfType<StageEntrypointScriptEvent>();
				if(entryNodes == null || entryNodes.Length == 0) {
					errorLevel = ScriptErrorLevel.Error;
					errorText = "Stage needs entrypoint event node.";
					return true;
				}
			}

			if(this.EvaluateFlowErrors(out errorText, out errorNode)) {
				errorLevel = ScriptErrorLevel.Error;
				return true;
			}

			for(int i = 0; i < this.scriptNodes.Count; i++) {
				Type nodeType = this.scriptNodes[i].GetType();
				ScriptNode.NodeFlags nodeFlags = ScriptNodeRegister.GetNodeFlags(nodeType);
				// Only the second node of a restricted type is reported, and only the first type
				// that breaks its limit.
				if((nodeFlags & ScriptNode.NodeFlags.AllowOnlyOne) == ScriptNode.NodeFlags.AllowOnlyOne) {
					ScriptNode[] foundNodes = this.FindNodesOfType(nodeType);
					if(foundNodes != null && foundNodes.Length > 1) {
						string nodeTypeName = this.scriptNodes[i].NodeName;
						string t = "node";
						if(this.scriptNodes[i] is ScriptAction) {
							t = "action";
						} else if(this.scriptNodes[i] is ScriptEvent) {
							t = "event";
						}
						errorLevel = ScriptErrorLevel.Warning;
						errorText = string.Format("{0} only allows for one '{1}' {2} at once.", typeString, nodeTypeName, t);
						errorNode = foundNodes[1];
						return true;
					}
				}
			}

			// The level is only meaningful when the method returns true. When it returns false,
			// the text is null.
			errorLevel = ScriptErrorLevel.Error;
			errorText = null;
			return false;
		}

		/// <summary>Check for errors in flow. This will recuresively go down all the way, not limited to how deep flow goes.</summary>
		private bool EvaluateFlowErrors(out string errorText, out ScriptNode errorNode)
		{
			// These temporary markers must be reset before every evaluation, because they are
			// stored on the actions themselves and stay there between calls.
			for(int i = 0; i < this.scriptActions.Count; i++) {
				ScriptAction action = this.scriptActions[i];
				action.TempFlowIndex = -1;
				action.TempVisitIndex = -1;
				action.TempLoopEvaluated = false;
			}

			// Each visible trigger port of each event gets its own flow index. An action reached
			// from two different ports counts as being in two flows, even when both ports belong
			// to the same event.
			int flowIndex = 0;
			int visitIndex = 0;

			for(int i = 0; i < this.scriptEvents.Count; i++) {
				var evt = this.scriptEvents[i];
				TriggerPort[] triggerPorts = evt.VisibleTriggerPorts;
				for(int j = 0; j < triggerPorts.Length; j++) {
					if(this.EvaluateFlowErrors(triggerPorts[j], flowIndex, ref visitIndex, out errorText, out errorNode)) {
						return true;
					}
					flowIndex += 1;
				}
			}

			// An action in ExecuteOnAll mode waits for every linked trigger. If any linking action
			// was never reached from an event, it has no flow index, so the wait can never finish.
			for(int i = 0; i < this.scriptActions.Count; i++) {
				var action = this.scriptActions[i];
				if(action.ExecuteMode == ScriptAction.ExecuteModes.ExecuteOnAll && action.TriggerLinkCount > 0) {
					foreach(var trigger in action.TriggerLinks) {
						ScriptAction linkedAction = trigger.parentNode as ScriptAction;
						if(linkedAction != null && linkedAction.TempFlowIndex == -1) {
							errorText = "This action is waiting for at least one action that will never execute.";
							errorNode = action;
							return true;
						}
					}
				}
			}

			errorText = null;
			errorNode = null;
			return false;
		}

		private struct ActionTrigger
		{
			public TriggerPort trigger;
			public ScriptAction action;

			public ActionTrigger(TriggerPort trigger, ScriptAction action)
			{
				this.trigger = trigger;
				this.action = action;
			}
		}

		/// <summary>Check if the provided node index has a circular flow.</summary>
		private bool EvaluateFlowErrors(TriggerPort entryTrigger, int flowIndex, ref int visitIndex, out string errorText, out ScriptNode errorNode)
		{
			// Queues to use for actions
			Queue<TriggerPort> actionTriggerQueue = new Queue<TriggerPort>();
			Queue<ScriptAction> loopChecker = new Queue<ScriptAction>();

			// Setup visiting process
			actionTriggerQueue.Enqueue(entryTrigger);

			// Queue actions from starting event
			TriggerPort currentTrigger;
			while(actionTriggerQueue.Count > 0) {
				currentTrigger = actionTriggerQueue.Dequeue();
				if(currentTrigger.TriggerCount == 0) {
					continue;
				}

				IEnumerable<ScriptAction> actions = currentTrigger.TriggerActions;

				foreach(ScriptAction action in actions) {
					// A flow index of -1 means the action has not been reached yet. Any other
					// value means it was already reached, either earlier in this flow or from
					// another flow.
					if(action.TempFlowIndex != -1) {
						// Check if this is part of the same flow, then just stop executing this - we're done
						if(action.TempFlowIndex == flowIndex) {
							// Are we sure we aren't running into a loop?
							if(this.IsNodeLooping(action, loopChecker, visitIndex++)) {
								errorText = "This node is causing a loop in the flow. This is not allowed. "
								          + "To create looping behaviours, please refer to using the built-in nodes for this.";
								errorNode = action;
								return true;
							}
							continue;
						}

						// Call that we got trouble :/ (Two flows going into the same ending!)
						errorText = "This node is being used in more than one flow.";
						errorNode = action;
						return true;
					}

					// Set action flow
					action.TempFlowIndex = flowIndex;

					// Queue actions we trigger
					TriggerPort[] actionTriggerPorts = action.VisibleTriggerPorts;
					for(int i = 0; i < actionTriggerPorts.Length; i++) {
						actionTriggerQueue.Enqueue(actionTriggerPorts[i]);
					}
				}
			}

			errorText = null;
			errorNode = null;
			return false;
		}

		private bool IsNodeLooping(ScriptAction firstAction, Queue<ScriptAction> actionQueue, int visitIndex)
		{
			// Each action is checked for loops at most once per evaluation, so branches that
			// rejoin repeatedly do not trigger a new search each time.
			if(firstAction.TempLoopEvaluated) {
				return false;
			}
			firstAction.TempLoopEvaluated = true;

			// Queue actions from starting event
			actionQueue.Clear();
			actionQueue.Enqueue(firstAction);

			while(actionQueue.Count > 0) {
				ScriptAction currentAction = actionQueue.Dequeue();
				if(currentAction.TriggerLinkCount == 0) {
					continue;
				}

				IEnumerable<TriggerPort> triggerPorts = currentAction.TriggerLinks;
				if(triggerPorts == null) {
					continue;
				}

				foreach(TriggerPort trigger in triggerPorts) {
					ScriptAction action = trigger.parentNode as ScriptAction;
					if(action != null) {
						if(action == firstAction) {
							return true;
						}
						// Each search uses a new visit index, so the marks left by earlier
						// searches do not need to be cleared.
						if(action.TempVisitIndex != visitIndex) {
							action.TempVisitIndex = visitIndex;
							actionQueue.Enqueue(action);
						}
					}
				}
			}

			return false;
		}

		/// <summary>Refresh all references to scene objects.</summary>
		public void RefreshSceneReferences()
		{
			// Go through all nodes
			for(int i = 0; i < this.scriptNodes.Count; i++) {
				this.scriptNodes[i].RefreshSceneReferences();
			}
		}

		/// <summary>Update all events and actions running on this stage. (Only if stage is not paused.)</summary>
		/// <param name="dt">Delta time since last update.</param>
		public void Update(float dt)
		{
			if(stageActive) {
				for(int i = 0; i < scriptEvents.Count; i++) {
					scriptEvents[i].Update(dt);

					// A breakpoint hit inside any event update stops this frame's remaining
					// updates, including every action update.
					if(ScriptDebugger.IsBreakpointPause) {
						break;
					}
				}

				if(ScriptDebugger.IsBreakpointPause) {
					return;
				}

				for(int i = 0; i < scriptActions.Count; i++) {
					ScriptAction action = scriptActions[i];
					// Only actions that have started and are not yet done are updated.
					if(action.IsExecuting && !action.IsDone) {
						action.Update(dt);
					}

					if(ScriptDebugger.IsBreakpointPause) {
						return;
					}
				}
			}
		}

		/// <summary>Create a node from a type.</summary>
		/// <param name="nodeType"></param>
		/// <returns></returns>
		public ScriptNode CreateNode(Type nodeType)
		{
			if(this.IsReadOnly) {
				return null;
			}

			// A type that is not a ScriptNode gives null here, and the next line then throws.
			ScriptNode node = Activator.CreateInstance(nodeType) as ScriptNode;
			node.Stage = this;
			node.CheckIDs();

			this.scriptNodes.Add(node);
			// Add throws if CheckIDs produced an ID that is already in the map.
			this.scriptNodeByID.Add(node.ID, node);

			if(node is ScriptEvent) {
				this.scriptEvents.Add(node as ScriptEvent);
			}
			if(node is ScriptAction) {
				this.scriptActions.Add(node as ScriptAction);
			}

			if(this.parentFunction != null) {
				if(node is FuncReturnScriptAction || node is FuncParamScriptNode || node is FuncEventScriptAction) {
					this.parentFunction.UpdateFunctionPorts();
					ScriptModifications.UpdatedFunction(this.parentFunction);
				}
			}

			this.SetModified();
			return node;
		}

		/// <summary>Create a node from a type with a position.</summary>
		/// <param name="nodeType"></param>
		/// <param name="position"></param>
		/// <returns></returns>
		public ScriptNode CreateNode(Type nodeType, Vector2 position)
		{
			ScriptNode node = CreateNode(nodeType);
			node.SetPosition(position);
			return node;
		}

		/// <summary>Create a node from a type.</summary>
		public T CreateNode<T>() where T : ScriptNode
		{
			return CreateNode(typeof(T)) as T;
		}

		/// <summary>Create a node from a type with a position.</summary>
		public T CreateNode<T>(Vector2 position) where T : ScriptNode
		{
			T node = this.CreateNode<T>();
			node.SetPosition(position);
			return node;
		}

		/// <summary>Remove a node and all its connections from this stage.</summary>
		/// <param name="node"></param>
		public void RemoveNode(ScriptNode node)
		{
			if(this.IsReadOnly) {
				return;
			}

			// The node is detached from the lists and the ID map before the other nodes drop their
			// links to it. It is disposed last, so those callbacks can still read it.
			this.scriptNodes.Remove(node);
			if(node is ScriptEvent) {
				this.scriptEvents.Remove(node as ScriptEvent);
			}
			if(node is ScriptAction) {
				this.scriptActions.Remove(node as ScriptAction);
			}
			this.scriptNodeByID.Remove(node.ID);

			if(this.parentFunction != null) {
				if(node is FuncReturnScriptAction || node is FuncParamScriptNode || node is FuncEventScriptAction) {
					this.parentFunction.UpdateFunctionPorts();
					ScriptModifications.UpdatedFunction(this.parentFunction);
				}
			}

			// Remove connections from other nodes
			for(int i = 0; i < this.scriptNodes.Count; i++) {
				this.scriptNodes[i].OnNodeRemoved(node);
			}

			// Update scene connections
			this.RefreshHasSceneConnections();

			node.Dispose();
			this.SetModified();
		}

		/// <summary>Find node from index in list.</summary>
		/// <param name="nodeIndex"></param>
		/// <returns></returns>
		public ScriptNode GetNode(int nodeIndex)
		{
			if(nodeIndex < 0 || nodeIndex >= this.scriptNodes.Count) {
				return null;
			}
			return this.scriptNodes[nodeIndex];
		}

		/// <summary>Add comment.</summary>
		/// <param name="comment"></param>
		internal void AddComment(ScriptComment comment)
		{
			this.scriptComments.Add(comment);
		}

		/// <summary>Create a comment.</summary>
		public ScriptComment CreateComment(CommentType commentType, string commentText, Vector2 position)
		{
			ScriptComment comment = null;

			switch(commentType) {
				case CommentType.Box:
					comment = this.CreateCommentBox(commentText, position);
					break;
				default:
					break;
			}

			if(comment != null) {
				comment.IsLocked = false;
			}

			return comment;
		}

		/// <summary>Create a comment.</summary>
		public ScriptComment CreateCommentBox(string commentText, Vector2 position)
		{
			ScriptCommentBox comment = new ScriptCommentBox(this, commentText, position, ScriptCommentBox.DefaultSize);
			this.scriptComments.Add(comment);

			this.SetModified();

			return comment;
		}

		/// <summary>Remove comment.</summary>
		/// <param name="comment"></param>
		public void RemoveComment(ScriptComment comment)
		{
			this.scriptComments.Remove(comment);
			this.SetModified();
		}

		/// <summary>Create a new variable with type.</summary>
		public ScriptVariable<T> CreateVariable<T>(string variablePath, string variableName)
		{
			return CreateVariable(typeof(T), variablePath, variableName) as ScriptVariable<T>;
		}

		/// <summary>Create a new variable with type.</summary>
		public IScriptVariable CreateVariable(Type inputType, string variablePath, string variableName)
		{
			if(!Library.CanEdit) {
				return null;
			}

			if(!this.variables.ContainsKey(variableName)) {
				if(variablePath != null) {
					// Empty segments are removed, so "/a//b/" becomes "a/b". A path with no
					// segments becomes null, which puts the variable at the root.
					string[] path = variablePath.Split(new char[1] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
					variablePath = string.Join("/", path);
				}
				if(variablePath != null && variablePath.Length == 0) {
					variablePath = null;
				}

				Type type = typeof(ScriptVariable<>).MakeGenericType(inputType);
				bool create = true;

				IScriptVariable newVariable = Activator.CreateInstance(type, variableName, variablePath, create) as IScriptVariable;
				newVariable.Library = this.Library;

				this.variables.Add(variableName, newVariable);
				this.variableRoot.AddItem(variablePath, newVariable);
				this.SetModified();

				return newVariable;
			}
			return null;
		}

		/// <summary>Remove variable with type.</summary>
		public void RemoveVariable(string variableName)
		{
			if(!Library.CanEdit) {
				return;
			}

			IScriptVariable variable;
			if(this.variables.TryGetValue(variableName, out variable)) {
				this.variables.Remove(variableName);
				this.variableRoot.RemoveItemFromAny(variable);

				ScriptModifications.RemoveVariable(variable);

				this.SetModified();
			}
		}

		/// <summary>Rename variable with name. (If available.)</summary>
		public void RenameVariable(IScriptVariable variable, string newName)
		{
			if(this.IsReadOnly) {
				return;
			}

			if(this.variables.ContainsKey(newName)) {
				return;
			}

			// Remove and rename
			this.variables.Remove(variable.Name);
			variable.Name = newName;

			// Add it back
			this.variables.Add(variable.Name, variable);

			this.SetModified();
		}

		/// <summary>Move variable to another path.</summary>
		public void MoveVariable(IScriptVariable variable, string newPath)
		{
			if(this.IsReadOnly) {
				return;
			}

			if(newPath != null) {
				// Unlike CreateVariable, empty segments are kept here, so "a//b" stays "a//b".
				string[] split = newPath.Split(new char[] { '/' });
				newPath = string.Join("/", split);
			}
			if(newPath != null && newPath.Length == 0) {
				newPath = null;
			}

			this.variableRoot.RemoveItemFromAny(variable);
			variable.Path = newPath;
			this.variableRoot.AddItem(newPath, variable);

			this.SetModified();
		}

		/// <summary>See if a variable exists with this name.</summary>
		/// <param name="variableName"></param>
		/// <returns></returns>
		public bool VariableExists(string variableName)
		{
			return this.variables.ContainsKey(variableName);
		}

		/// <summary>Get a variable of any type from name.</summary>
		public IScriptVariable FindVariable(string variableName)
		{
			IScriptVariable variable;
			if(this.variables.TryGetValue(variableName, out variable)) {
				return variable;
			}
			return null;
		}

		/// <summary>Get a variable with type from name.</summary>
		public ScriptVariable<T> FindVariable<T>(string variableName)
		{
			IScriptVariable variable;
			if(this.variables.TryGetValue(variableName, out variable)) {
				return variable as ScriptVariable<T>;
			}
			return null;
		}

		/// <summary>Get all variables with this type as input.</summary>
		/// <param name="inputType"></param>
		/// <returns></returns>
		public IEnumerable<IScriptVariable> GetVariablesWithInput(System.Type inputType)
		{
			foreach(var variable in this.variables) {
				// A variable matches when its input type can be assigned to the requested type, so
				// subtypes are included.
				if(variable.Value.InputType == inputType || inputType.IsAssignableFrom(variable.Value.InputType)) {
					yield return variable.Value;
				}
			}
		}

		/// <summary>Get all variables names with this type as input.</summary>
		/// <returns></returns>
		public IEnumerable<string> GetVariableNamesWithInput(System.Type inputType)
		{
			var varEnum = GetVariablesWithInput(inputType);
			foreach(var variable in varEnum) {
				yield return variable.Name;
			}
		}

		/// <summary>Get all variables with this type as output. (Class, interface, or value.)</summary>
		/// <returns></returns>
		public IEnumerable<IScriptVariable> GetVariablesWithType(System.Type variableType)
		{
			if(variableType.IsGenericType) {
				foreach(var variable in this.variables) {
					Type varType = variable.Value.GetType();
					if(varType == variableType || varType.IsSubclassOf(variableType)) {
						yield return variable.Value;
					}
				}
			} else if(variableType.IsInterface) {
				foreach(var variable in this.variables) {
					yield return variable.Value;
				}
			}
		}

		/// <summary>Get all variables names with this type as output. (Class, interface, or value.)</summary>
		/// <returns></returns>
		public IEnumerable<string> GetVariableNamesWithType(System.Type variableType)
		{
			var varEnum = GetVariablesWithType(variableType);
			foreach(var variable in varEnum) {
				yield return variable.Name;
			}
		}

		/// <summary>Find node with ID.</summary>
		/// <param name="nodeID"></param>
		/// <returns></returns>
		public ScriptNode FindNode(ulong nodeID)
		{
			ScriptNode node;
			if(this.scriptNodeByID.TryGetValue(nodeID, out node)) {
				return node;
			}
			return null;
		}

		/// <summary>Find a node of type.</summary>
		public T FindNodeOfType<T>() where T : ScriptNode
		{
			for(int i = 0; i < this.scriptNodes.Count; i++) {
				T node = this.scriptNodes[i] as T;
				if(node != null) {
					return node;
				}
			}
			return default(T);
		}

		/// <summary>Find all nodes of type.</summary>
		public T[] FindNodesOfType<T>() where T : ScriptNode
		{
			List<T> found = new List<T>();
			for(int i = 0; i < this.scriptNodes.Count; i++) {
				T node = this.scriptNodes[i] as T;
				if(node != null) {
					found.Add(node);
				}
			}
			return found.ToArray();
		}

		/// <summary>Find all nodes of type.</summary>
		public ScriptNode[] FindNodesOfType(Type nodeType, bool allowSubclasses = false)
		{
			RuntimeTypeHandle thandle = nodeType.TypeHandle;
			List<ScriptNode> found = new List<ScriptNode>();
			for(int i = 0; i < this.scriptNodes.Count; i++) {
				Type t = this.scriptNodes[i].GetType();
				RuntimeTypeHandle handle = t.TypeHandle;
				if(thandle.Equals(handle)) {
					found.Add(this.scriptNodes[i]);
				} else if(allowSubclasses && t.IsSubclassOf(nodeType)) {
					found.Add(this.scriptNodes[i]);
				}
			}
			return found.ToArray();
		}

		/// <summary>Find a node of type.</summary>
		public T FindEventOfType<T>() where T : ScriptEvent
		{
			for(int i = 0; i < this.scriptEvents.Count; i++) {
				T evt = this.scriptEvents[i] as T;
				if(evt != null) {
					return evt;
				}
			}
			return default(T);
		}

		/// <summary>Find all nodes of type.</summary>
		public T[] FindEventsOfType<T>() where T : ScriptEvent
		{
			List<T> found = new List<T>();
			for(int i = 0; i < this.scriptEvents.Count; i++) {
				T evt = this.scriptEvents[i] as T;
				if(evt != null) {
					found.Add(evt);
				}
			}
			return found.ToArray();
		}

		/// <summary>Find input port from a full connect string.</summary>
		/// <param name="connectString"></param>
		/// <returns></returns>
		public InputPort FindInputPort(string connectString)
		{
			ScriptNode node;
			string portName;
			if(this.FindConnectPort(connectString, out node, out portName)) {
				return node.FindInputPort(portName);
			}
			return null;
		}

		/// <summary>Find output port from ID.</summary>
		/// <param name="portID"></param>
		/// <returns></returns>
		[Obsolete("Remove in CytaZa 0.15")]
		public OutputPort FindOutputPort(ulong portID)
		{
			OutputPort port;
			if(this.outputPortsByID.TryGetValue(portID, out port)) {
				return port;
			}
			return null;
		}

		/// <summary>Find output port from a full connect string.</summary>
		/// <param name="connectString"></param>
		/// <returns></returns>
		public OutputPort FindOutputPort(string connectString)
		{
			ScriptNode node;
			string portName;
			ulong nodeID;

			if(ScriptUtility.ParseConnectionString(connectString, out nodeID, out portName)) {
#pragma warning disable 612
				// Connection strings in the older port format are resolved through the port ID
				// map, not through the node.
				if(ScriptUtility.IsConnectionPortOLD(portName)) {
					return this.FindOutputPort(nodeID);
				}
#pragma warning restore 612
			}

			if(this.FindConnectPort(connectString, out node, out portName)) {
				return node.FindOutputPort(portName);
			}
			return null;
		}

		/// <summary>Find trigger port from a full connect string.</summary>
		/// <param name="connectString"></param>
		/// <returns></returns>
		public TriggerPort FindTriggerPort(string connectString)
		{
			ScriptNode node;
			string portName;
			if(this.FindConnectPort(connectString, out node, out portName)) {
				return node.FindTriggerPort(portName);
			}
			return null;
		}

		/// <summary>Find port from a full connect string.</summary>
		private bool FindConnectPort(string connectString, out ScriptNode node, out string portName)
		{
			ulong nodeID;
			if(ScriptUtility.ParseConnectionString(connectString, out nodeID, out portName)) {
				node = this.FindNode(nodeID);
				if(node != null) {
					return true;
				}
			} else {
				// If parsing succeeds but no node has the ID, node is null and the method returns
				// false.
				node = null;
			}
			return false;
		}

		/// <summary>Find actor in the owner.</summary>
		/// <param name="actorName"></param>
		/// <returns></returns>
		public ScriptActor FindActor(string actorName)
		{
			if(this.parentScript != null) {
				return this.parentScript.FindActor(actorName);
			}
			return null;
		}

		/// <summary>Update all lookups. Call this after changing node IDs.</summary>
		internal void UpdateNodeMapping()
		{
			this.scriptNodeByID.Clear();

			for(int i = 0; i < this.scriptNodes.Count; i++) {
				ScriptNode node = this.scriptNodes[i];
				// If two nodes share an ID, the first one keeps it. The later one is reset to zero
				// and gets a new ID from CheckIDs, so links saved against the old ID now reach
				// only the first node.
				if(!this.scriptNodeByID.ContainsKey(node.ID)) {
					this.scriptNodeByID.Add(node.ID, node);
				} else {
					node.SetID(0);
					node.CheckIDs();
					Debug.LogError("[CYTAZA] Two nodes were parsed with the same ID. This could cause this script/library to become broken. A new ID has been assigned.\nSource: " + node.SourcePath, this.LoggingObject);
				}
			}
		}
			
		/// <summary>Parse file from reader.</summary>
		/// <param name="reader"></param>
		public void Parse(TextReader reader)
		{
			this.isParsing = true;
			// The stage is marked modified while parsing and cleared at the end, so setup work on
			// the nodes does not push modifications up to the parent.
			this.isModified = true;
			this.hasSceneConnections = false;
			this.hasInitializedBefore = false;

			this.scriptNodes.Clear();
			this.scriptEvents.Clear();
			this.scriptActions.Clear();
			this.scriptComments.Clear();
			this.scriptNodeByID.Clear();
			this.outputPortsByID.Clear();
			this.variables.Clear();
			this.variableRoot.Clean();
			this.stageDescription = null;
			this.variableDefaultNames = null;
			this.variableDefaultValues = null;

			this.nodeIDcounter = 0;

			bool isStartTag = false;
			bool isDescriptionTag = false;

			bool isEditorScript = this.IsEditorScript;

			string line;
			while((line = reader.ReadLine()) != null) {
				if(!isStartTag) {
					// Everything before the first line starting with '{' is header: the
					// description, local variables and comments. After that line, each iteration
					// parses one node.
					if(line.Length > 0 && line[0] == '{') {
						isStartTag = true;
					} else {
						if(line.StartsWith("<description>")) {
							isDescriptionTag = true;
							continue;
						}
						if(line.StartsWith("</description>")) {
							isDescriptionTag = false;
							continue;
						}
						if(isDescriptionTag) {
							if(stageDescription != null) {
								// A multi-line description is joined with '\n', and each line is
								// appended as written.
								stageDescription  += '\n';
								stageDescription  += line;
							} else {
								stageDescription   = line;
							}
							continue;
						}

						if(line.StartsWith("<localvar name=\"")) {
							// 16 is the length of the prefix <localvar name=", so the variable is
							// read from the text right after the opening quote.
							ScriptUtility.ParseVariableFromFile(this.Library, line, 16, this.variableRoot, this.variables, true, isEditorScript);
							continue;
						}

						if(line.StartsWith("<comment type=")) {
							ScriptComment comment = ScriptComment.Parse(this, line, reader);
							if(comment != null) {
								this.scriptComments.Add(comment);
							}
							continue;
						}

						if(line.StartsWith("</stage>")) {
							break;
						}
						if(line.StartsWith("</function>")) {
							break;
						}

						continue;
					}
				} else if(line.Length >= 8 && (line.StartsWith("</stage>") || line.StartsWith("</function>"))) {
					break;
				}

				ScriptNode node = ScriptNode.Parse(this, reader, isEditorScript);
				if(node != null) {
					this.scriptNodes.Add(node);
					if(node is ScriptEvent) {
						this.scriptEvents.Add(node as ScriptEvent);
					}
					if(node is ScriptAction) {
						this.scriptActions.Add(node as ScriptAction);
					}
					if(node.ID > this.nodeIDcounter) {
						this.nodeIDcounter = node.ID;
					}
				} else {
					Debug.LogError("Unable to parse a script node!\nSource: " + this.SourcePath, this.LoggingObject);
				}
			}

			int i;
			// IDs are checked before the lookup is rebuilt so that nodes without an ID get one
			// first. UpdateNodeMapping then gives a new ID to any node whose ID repeats.
			for(i = 0; i < this.scriptNodes.Count; i++) {
				this.scriptNodes[i].CheckIDs();
			}

			this.UpdateNodeMapping();

			// Node bindings run only after every node is parsed and the ID map is rebuilt, so
			// links to nodes that appear later in the file can resolve. A node still unresolved
			// marks the stage so a later function load can retry through OnDelayedFunctionLoad.
			this.hasUnresolvedBinds = false;
			for(i = 0; i < this.scriptNodes.Count; i++) {
				this.scriptNodes[i].LateBindings(null, false);

				if(!this.hasSceneConnections && this.scriptNodes[i].HasSceneConnections) {
					this.hasSceneConnections = true;
				}

				if(!this.hasUnresolvedBinds && this.scriptNodes[i].HasUnresolvedBinds) {
					this.hasUnresolvedBinds = true;
				}
			}

			// The values held right after parsing become the defaults that InitializeStage
			// restores on its second and later runs. The name and value arrays share an index, so
			// both must be filled in the same pass.
			this.variableDefaultNames = new string[this.variables.Count];
			this.variableDefaultValues = new object[this.variables.Count];
			int idx = 0;
			foreach(var item in this.variables) {
				this.variableDefaultNames[idx] = item.Key;
				this.variableDefaultValues[idx] = item.Value.GetValue();
				idx += 1;
			}

			this.isModified = false;
			this.isParsing = false;
		}

		/// <summary>Export script to stream buffer.</summary>
		/// <param name="writer"></param>
		/// <param name="unsetModified"></param>
		internal void Serialize(ScriptWriter writer, bool unsetModified)
		{
			// Serialize description
			if(this.stageDescription != null && this.stageDescription.Length > 0) {
				writer.WriteLine("<description>");
				writer.WriteLine(this.stageDescription);
				writer.WriteLine("</description>");
			}

			// Serialize variables
			foreach(var item in this.variables) {
				ScriptUtility.SerializeVariableIntoFile(writer, "localvar", item.Value);
			}

			// Serialize comments
			for(int i = 0; i < this.scriptComments.Count; i++) {
				this.scriptComments[i].Serialize(writer, unsetModified);
			}

			// Serialize nodes
			for(int i = 0; i < this.scriptNodes.Count; i++) {
				this.scriptNodes[i].Serialize(writer, unsetModified);
			}

			if(unsetModified) {
				this.isModified = false;
			}
		}

		/// <summary>Copy the content of this stage into another stage.</summary>
		public void CopyTo(ScriptStage newStage)
		{
			newStage.stageDescription = this.stageDescription;

			newStage.isParsing = true;
			newStage.isModified = true;
			newStage.hasSceneConnections = this.hasSceneConnections;
			newStage.scriptActive = false;
			newStage.stageActive = false;
			newStage.hasInitializedBefore = false;

			newStage.nodeIDcounter = this.nodeIDcounter;

			foreach(var item in this.variables) {
				IScriptVariable newVariable = item.Value.CreateCopy();
				newStage.variables.Add(item.Key, newVariable);

				// Variable folders are rebuilt only in the editor. At runtime the copy's folder
				// tree stays empty while its variable dictionary is full.
				if(UnityEngine.Application.isEditor) {
					newStage.variableRoot.AddItem(newVariable.Path, newVariable);
				}
			}

			// The lists are pre-sized to the source counts so the copy loops do not reallocate.
			newStage.scriptNodes.Capacity = this.scriptNodes.Count;
			newStage.scriptEvents.Capacity = this.scriptEvents.Count;
			newStage.scriptActions.Capacity = this.scriptActions.Count;

			for(int i = 0; i < this.scriptNodes.Count; i++) {
				ScriptNode newNode = this.scriptNodes[i].CreateCopy(newStage);
				newStage.scriptNodes.Add(newNode);
			}

			for(int i = 0; i < newStage.scriptNodes.Count; i++) {
				ScriptEvent evtNode = newStage.scriptNodes[i] as ScriptEvent;
				if(evtNode != null) {
					newStage.scriptEvents.Add(evtNode);
				}
			}

			for(int i = 0; i < newStage.scriptNodes.Count; i++) {
				ScriptAction actNode = newStage.scriptNodes[i] as ScriptAction;
				if(actNode != null) {
					newStage.scriptActions.Add(actNode);
				}
			}

			// This relies on the copy holding exactly one new node per source node. The count
			// comes from the source, while the indices point into the copy.
			for(int i = 0; i < this.scriptNodes.Count; i++) {
				newStage.scriptNodes[i].CheckIDs();
			}

			newStage.UpdateNodeMapping();

			// Bindings are resolved only after every copied node exists and the ID map is built,
			// so links between nodes point to the copies.
			newStage.hasUnresolvedBinds = false;
			for(int i = 0; i < newStage.scriptNodes.Count; i++) {
				newStage.scriptNodes[i].LateBindings(null, false);

				if(!newStage.hasSceneConnections && newStage.scriptNodes[i].HasSceneConnections) {
					this.hasSceneConnections = true;
				}

				if(!newStage.hasUnresolvedBinds && newStage.scriptNodes[i].HasUnresolvedBinds) {
					newStage.hasUnresolvedBinds = true;
				}
			}

			// The copy shares the default arrays with the source stage instead of getting its own.
			newStage.variableDefaultNames = this.variableDefaultNames;
			newStage.variableDefaultValues = this.variableDefaultValues;

			newStage.isParsing = false;
			newStage.isModified = false;
		}
	}
}
