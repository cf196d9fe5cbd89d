/*
 * Places a call to a script function in a graph and relays its inputs, outputs and events. The
 * function is found by name in the stage's library. UseFunction either uses it directly or, for a
 * read-only library with a linked script, runs a private copy subscribed to its finish and event
 * notifications. The Gather methods wrap the function's input parameters, return ports and event
 * ports as ports on the node. On execution, linked inputs are refreshed and the copy runs; Update
 * steps it each frame, and once it stops the node copies the returns out and finishes. When the
 * function is not parsed yet at load, the raw properties are kept for ResolveFunctionLink.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace CytaZa
{
	internal class ScriptFunctionNode : ScriptAction
	{
		/// <summary>
		/// Prepended to the shown name of a function from another library, giving for example
		/// &lt;&lt; Foo.
		/// </summary>
		private const string ExternalFunctionPrefix = "<< ";
		private static readonly Color NormalColor = new Color(0.4f, 0.8f, 1, 1);
		
		/// <summary>
		/// Name or library path used to find the function; it is kept while function is null so it
		/// can still be resolved or serialized later.
		/// </summary>
		private string funcName;
		private ScriptFunction function;
		/// <summary>
		/// True when function is a copy owned by this node; only then is it disposed and are its
		/// events subscribed.
		/// </summary>
		private bool functionIsCopy;
		private InputPort[] inputParamPorts;
		private OutputPort[] outputReturnPorts;
		private TriggerPort[] triggerEventPorts;
		/// <summary>
		/// Properties held back from a load that found the function missing or unparsed;
		/// ResolveFunctionLink replays them.
		/// </summary>
		private Dictionary<string, string> cachedProperties;

		public ScriptFunction Function
		{
			get
			{
				return function;
			}
			set
			{
				// Setting the function rebuilds ports and marks the node modified; it neither
				// makes a copy nor subscribes to events.
				function = value;
				UpdateCachedName(function);
				if (function != null)
				{
					funcName = function.Name;
				}
				else
				{
					funcName = null;
				}
				UpdateCachedName(function);
				ResetPorts();
				SetModified();
			}
		}

		public override Color BackgroundColor
		{
			get
			{
				// Runtime states keep the base colour so that execution and breakpoints stay
				// visible.
				if (IsExecuting || HasExecutedOnce || ActiveBreakpoint)
				{
					return base.BackgroundColor;
				}
				return NormalColor;
			}
		}

		public ScriptFunctionNode()
		{
			// Marked dynamic because its ports depend on the assigned function.
			Flags = NodeFlags.IsDynamic;
			SetCachedName("[Unknown Function]");
		}

		protected override void OnDisposing()
		{
			base.OnDisposing();
			cachedProperties = null;
			// Only a copy is disposed; a function owned by the library is just released.
			if (function != null)
			{
				if (functionIsCopy)
				{
					function.Dispose();
				}
				functionIsCopy = false;
				function = null;
			}
		}

		protected override ExtraInputPort[] GatherExtraInputPorts()
		{
			if (function != null)
			{
				ScriptFunction.InputParameter[] paramPorts = function.InputParameters;
				if (paramPorts != null && paramPorts.Length > 0)
				{
					inputParamPorts = new InputPort[paramPorts.Length];
					for (int i = 0; i < paramPorts.Length; i++)
					{
						// Each parameter's port is tunnelled into this node with its default
						// value; port IDs take the form param-<name>.
						inputParamPorts[i] = paramPorts[i].InputPort.CreateTunnel(Stage, this, paramPorts[i].DefaultValue);
					}

					ExtraInputPort[] res = new ExtraInputPort[paramPorts.Length];
					for (int i = 0; i < paramPorts.Length; i++)
					{
						string portID = "param-" + paramPorts[i].Name;
						res[i] = new ExtraInputPort(inputParamPorts[i], paramPorts[i].Name, paramPorts[i].Description, portID, inputParamPorts[i].attributes);
					}
					return res;
				}
			}
			// No function or no parameters means no parameter ports.
			inputParamPorts = null;
			return null;
		}

		protected override ExtraOutputPort[] GatherExtraOutputPorts()
		{
			if (function != null)
			{
				ScriptFunction.ReturnPort[] returnPorts = function.ReturnPorts;
				if (returnPorts != null && returnPorts.Length > 0)
				{
					outputReturnPorts = new OutputPort[returnPorts.Length];
					for (int i = 0; i < returnPorts.Length; i++)
					{
						outputReturnPorts[i] = returnPorts[i].OutputPort.CreateTunnel(Stage);
					}

					ExtraOutputPort[] res = new ExtraOutputPort[returnPorts.Length];
					for (int i = 0; i < returnPorts.Length; i++)
					{
						string portID = "return-" + returnPorts[i].Name;
						res[i] = new ExtraOutputPort(outputReturnPorts[i], returnPorts[i].Name, returnPorts[i].Description, portID);
					}
					return res;
				}
			}
			outputReturnPorts = null;
			return null;
		}

		protected override ExtraTriggerPort[] GatherExtraTriggerPorts()
		{
			if (function != null)
			{
				ScriptFunction.EventPort[] eventPorts = function.EventPorts;
				if (eventPorts != null && eventPorts.Length > 0)
				{
					triggerEventPorts = new TriggerPort[eventPorts.Length];
					for (int i = 0; i < eventPorts.Length; i++)
					{
						// A fresh trigger port per event is handed to that event's action, wiring
						// the function's event to this node's port.
						TriggerPort port = new TriggerPort();
						port.displayName = eventPorts[i].Name;
						port.description = eventPorts[i].Description;
						triggerEventPorts[i] = port;
						eventPorts[i].EventAction.SetTrigger(port);
					}

					ExtraTriggerPort[] res = new ExtraTriggerPort[eventPorts.Length];
					for (int i = 0; i < eventPorts.Length; i++)
					{
						string portID = "trigger-" + eventPorts[i].Name;
						res[i] = new ExtraTriggerPort(triggerEventPorts[i], eventPorts[i].Name, eventPorts[i].Description, portID);
					}
					return res;
				}
			}
			triggerEventPorts = null;
			return null;
		}

		protected override void OnInit(bool stage)
		{
			// Non-stage init initializes the function's script before the node itself.
			if (function != null && !stage)
			{
				function.InitializeScript();
			}
			base.OnInit(stage);
		}

		protected override void OnDeinit(bool stage)
		{
			if (function != null && !stage)
			{
				// A running function is aborted before its script is deinitialized.
				if (function.IsExecuting)
				{
					function.AbortExecution();
				}
				function.DeinitializeScript();
			}
			base.OnDeinit(stage);
		}

		/// <summary>
		/// Called when the function's signature changes; the ports are rebuilt from it.
		/// </summary>
		internal void OnFunctionChanged()
		{
			ResetPorts();
			SetModified();
		}

		internal void OnRenamedFunction()
		{
			// Only the name and label change; the ports stay as they are.
			funcName = (function != null) ? function.Name : null;
			UpdateCachedName(function);
			SetModified();
		}

		internal override void OnFunctionRemoved(ScriptFunction function)
		{
			// Assigning null through Function also clears funcName and rebuilds the ports.
			if (Function == function)
			{
				Function = null;
			}
			else if (Function == null)
			{
				// With no function resolved, the stored name is compared with the removed
				// function's library path, so a name that pointed at it is cleared too.
				string path = ScriptUtility.GetLibraryPath(Library, function, false);
				if (path != null && string.Equals(funcName, path))
				{
					Function = null;
				}
			}

			base.OnFunctionRemoved(function);
		}

		internal override void OnLibraryReimport(ScriptLibrary library)
		{
			base.OnLibraryReimport(library);
			// Applies when nothing is resolved or when the function came from the reimported
			// library.
			if (function == null || function.Library == library)
			{
				// The old copy is unsubscribed before disposal so its notifications no longer
				// reach this node.
				if (function != null && functionIsCopy)
				{
					function.Executed -= OnFunctionExecuted;
					function.EventExecuted -= OnFunctionEventExecuted;
					function.Dispose();
				}
				// Re-resolved by the stored name in the node's own library.
				UseFunction(Library.FindFunction(funcName), Stage);
				// The ports are rebuilt on the new function, so the node's inputs, returns and
				// events reach it rather than the disposed copy.
				UpdateCachedName(function);
				ResetPorts();
			}
		}

		internal override void CollectDependencies(List<ScriptLibrary> dependencyList)
		{
			base.CollectDependencies(dependencyList);

			// Only functions from other libraries count as dependencies, and each library is added
			// once.
			if (function != null && IsDifferentLibrary(function))
			{
				ScriptLibrary lib = function.Library;
				if (lib != null)
				{
					if (!dependencyList.Contains(lib))
					{
						dependencyList.Add(lib);
					}
				}
				else
				{
					Debug.LogError("[CytaZa] Function missing library: " + function.Name);
				}
			}
		}

		protected override void OnExecuted()
		{
			if (function != null)
			{
				// Only a copy is executed; any other case logs an error and finishes at once so
				// the flow is not held.
				if (functionIsCopy)
				{
					if (inputParamPorts != null)
					{
						// Linked input ports are refreshed so the function sees current values.
						for (int i = 0; i < inputParamPorts.Length; i++)
						{
							if (inputParamPorts[i] is IInputLinkedPort port)
							{
								port.UpdateLinkedPort();
							}
						}
					}
					// Completion arrives either through the Executed event or when Update sees
					// that the function has stopped.
					function.Execute(CurrentExecutor, callstack);
				}
				else
				{
					LogError("Attempted to execute a function node without a copy of the function! Contact developers as this is never supposed to happen.");
					SetFunctionDone();
				}
			}
			else
			{
				LogError("Executed Function Node with missing function! Function name: " + funcName);
				SetFunctionDone();
			}
		}

		public override void Update(float dt)
		{
			if (function != null)
			{
				// Steps the function each frame; once it is no longer executing, the returns are
				// copied and the node finishes. A missing function finishes immediately.
				function.Update(dt);
				if (!function.IsExecuting)
				{
					SetFunctionDone();
				}
			}
			else
			{
				SetFunctionDone();
			}
		}

		private void OnFunctionExecuted(ScriptFunction func)
		{
			SetFunctionDone();
		}

		private void OnFunctionEventExecuted(ScriptFunction func)
		{
			// Events refresh the returns without finishing, so triggered event ports see current
			// values.
			UpdateReturnPorts();
		}

		private void SetFunctionDone()
		{
			// Returns are copied out before SetAsDone so downstream nodes read the final values.
			UpdateReturnPorts();
			SetAsDone();
		}

		private void UpdateReturnPorts()
		{
			if (outputReturnPorts != null)
			{
				for (int i = 0; i < outputReturnPorts.Length; i++)
				{
					if (outputReturnPorts[i] is IOutputLinkedPort port)
					{
						port.UpdateLinkedPort();
					}
				}
			}
		}

		public void ResolveFunctionLink()
		{
			// Only runs for a node whose function failed to load but that still has a name.
			if (function == null && !string.IsNullOrEmpty(funcName))
			{
				ScriptFunction refreshedFunction = Library.FindFunction(funcName);
				if (refreshedFunction != null && refreshedFunction.IsParsed)
				{
					// The field is cleared before the replay, so a successful parse leaves no held
					// properties; modifications are ignored and the stage stays in parsing mode
					// during the replay.
					Dictionary<string, string> savedProperties = cachedProperties;
					cachedProperties = null;

					SetIgnoreModifications(true);
					Stage.SetParsing(true);
					ParseProperties(Stage, savedProperties, false);
					Stage.SetParsing(false);
					SetIgnoreModifications(false);
					CheckIDs();

					// We need to do some post processing now!
					Stage.OnDelayedFunctionLoad(this);
				}
			}
		}

		protected override void ParseProperties(ScriptStage stage, Dictionary<string, string> properties, bool delaybindTriggers)
		{
			if (function != null)
			{
				// Handlers from any previous copy are removed before the function is replaced.
				function.Executed -= OnFunctionExecuted;
				function.EventExecuted -= OnFunctionEventExecuted;
				function = null;
			}

			if (properties.TryGetValue("function", out funcName))
			{
				// The value is stored quoted, so a stored value "Foo" becomes Foo.
				funcName = funcName.Substring(1, funcName.Length - 2); // Remove quotes!
				ScriptFunction functionObj = stage.Library.FindFunction(funcName);
				// A missing or unparsed function is deferred, and the properties are kept for
				// ResolveFunctionLink.
				if (functionObj != null && functionObj.IsParsed)
				{
					UseFunction(functionObj, stage);
					UpdateCachedName(function);
					ResetPorts();
				}
				else
				{
					function = null;
					cachedProperties = properties;
				}
			}
			else
			{
				// A missing function property sets the stored name to unknown.
				funcName = "unknown";
				function = null;
			}

			base.ParseProperties(stage, properties, delaybindTriggers);
		}

		protected override IEnumerable<KeyValuePair<string, object>> GetExtraSerializedProperties()
		{
			if (function != null)
			{
				// Functions from another library are saved by library path, local ones by name.
				if (IsDifferentLibrary(function))
				{
					yield return new KeyValuePair<string, object>("function", ScriptUtility.GetLibraryPath(Library, function, true));
				}
				else
				{
					yield return new KeyValuePair<string, object>("function", function.Name);
				}
			}
			else if (funcName != null)
			{
				// An unresolved function keeps its stored name, so saving does not lose the link;
				// with no name an empty value is written.
				yield return new KeyValuePair<string, object>("function", funcName);
			}
			else
			{
				yield return new KeyValuePair<string, object>("function", "");
			}
		}

		public override ScriptNode CreateCopy(ScriptStage stage)
		{
			ScriptFunctionNode res = base.CreateCopy(stage) as ScriptFunctionNode;
			if (res != null)
			{
				if (function != null)
				{
					// The name is rebuilt relative to the target stage's library, so copying into
					// another library stores a path instead of a bare name.
					string functionName = (function.Library != stage.Library) ? ScriptUtility.GetLibraryPath(stage.Library, function, false) : function.Name;
					res.funcName = functionName;
					ScriptFunction functionObj = stage.Library.FindFunction(functionName);
					if (functionObj != null && functionObj.IsParsed)
					{
						// Ports are rebuilt for the resolved function before CopyTo runs.
						res.UseFunction(functionObj, stage);
						res.ResetPorts();
						CopyTo(stage, res, true);
						res.UpdateCachedName(res.function);
					}
					else
					{
						// A missing function is logged, but the copy is still returned.
						Debug.LogError("[CYTAZA] Error copying over function node with missing function! Function name: " + funcName);
					}
				}
				else
				{
					Debug.LogError("[CYTAZA] Error copying over function node with missing function! Function name: " + funcName);
				}
			}
			return res;
		}

		/// <summary>
		/// A copy is made only for read-only libraries that have a linked script. Otherwise the
		/// library function, or null, is used directly.
		/// </summary>
		private void UseFunction(ScriptFunction functionObj, ScriptStage stage)
		{
			if (functionObj == null || !stage.Library.IsReadOnly || stage.LinkedScript == null)
			{
				function = functionObj;
				functionIsCopy = false;
			}
			else
			{
				// The copy is made for the stage's linked script and subscribed to Executed and
				// EventExecuted; those handlers are removed before it is disposed elsewhere in
				// this class.
				function = functionObj.CreateCopy(stage.LinkedScript);
				function.Executed += OnFunctionExecuted;
				function.EventExecuted += OnFunctionEventExecuted;
				functionIsCopy = true;
			}
		}

		private void UpdateCachedName(ScriptFunction function)
		{
			if (function != null)
			{
				if (IsDifferentLibrary(function))
				{
					SetCachedName(ExternalFunctionPrefix + function.Name);
				}
				else
				{
					SetCachedName(function.Name);
				}
			}
			else
			{
				// Without a function, the stored name is shown in brackets, for example [Foo].
				SetCachedName((funcName != null) ? "["+funcName+"]" : "[Unknown Function]");
			}
		}

		private bool IsDifferentLibrary(ScriptFunction func)
		{
			// Reference comparison between the node's library and the function's library.
			return (Library != func.Library);
		}
	}
}
