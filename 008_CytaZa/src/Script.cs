/*
 * Holds one graph script: its ordered stages, its named actors, and a private library of variables
 * and functions. Parse reads a line-based text format with actor lines, one library block and
 * stage blocks in index order, and Serialize writes the same shape back. At run time, Activate
 * initializes the stages and picks a current one. Update then runs that stage and drains a queue
 * of trigger ports, stopping wherever the debugger pauses on a breakpoint, while NavigateToStage
 * switches stages and deactivates the script once no stage remains. A static list of loaded
 * scripts and a static name-to-link actor registry are shared by every instance; the constructor
 * joins the list and Dispose leaves it.
 */
namespace CytaZa
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using UnityEngine;

	/// <summary>
	/// Implements IScriptExecutor so that trigger ports can be pushed into this script's queue
	/// through the explicit AddTriggerToQueue.
	/// </summary>
	public sealed class Script : IScriptExecutor, IDisposable
	{
		private bool isActive;				// 脚本是否处于激活状态（激活后才有意义）
		private bool isModified;            // 脚本是否已经被修改过
		private bool canReceiveEvents = true; // 脚本是否可以接收事件
		/// <summary>
		/// When set, the stage and actor editing methods return without changing anything,
		/// Serialize writes nothing, and Parse may read the guid from the file.
		/// </summary>
		private bool isReadOnly;
		private string scriptName;          // 脚本的名称
		private string instanceName;        // 脚本的实例名称（ScriptName是在Unity的project中看到的文件名）
		private bool isDisposed;
		internal TextAsset internalAsset;   // 脚本内容的文件
		private bool isEditorScript;        // 是否是一个【编辑器脚本】
		private IScriptHolder owner;        // 如果脚本是自动激活的，那么持有该脚本的Unity对象引用
		/// <summary>
		/// Set to -1 by Deinitialize and to 0 by CleanUp, or by NavigateToStage when it leaves no
		/// current stage.
		/// </summary>
		private int currentStageIndex;      // 当前的Stage
		private ScriptStage currentStage;
		/// <summary>
		/// Set by DeactivateAfterStageExit; it makes NavigateToStage end with no stage, whatever
		/// index it was given.
		/// </summary>
		private bool deactivateWhenExitStage;
		private Guid scriptGuid = Guid.Empty;

		private List<ScriptStage> stages = new List<ScriptStage>();

		private ScriptLibrary internalLibrary;

		private Dictionary<string, ScriptActor> actors = new Dictionary<string, ScriptActor>();
		private ActorScriptFolder actorRoot = new ActorScriptFolder(); // 这个只在编辑器中使用
		/// <summary>
		/// Lazily built caches for GetActorInputArrays; every change to the actor set or to actor
		/// names sets both to null so that they are rebuilt.
		/// </summary>
		private ScriptActor[] actorArray;
		private string[] actorNameArray;

		/// <summary>
		/// Changed only by AddRef and ReleaseRef; IsReferenced is true while it is above zero.
		/// </summary>
		private int refCount;
		private DateTime loadDate = DateTime.MinValue;

		private bool evaluatePerformance;
		private ulong perfUpdateCount;
		/// <summary>
		/// Exists only while EvaluatePerformance is true; Update uses it to time one frame.
		/// </summary>
		private Stopwatch statsSW;
		private long perfLastUpdateTicks;

		/// <summary>
		/// Trigger ports waiting to run; ExecuteTriggers leaves the head in place when a breakpoint
		/// interrupts it, so that it resumes there.
		/// </summary>
		private Queue<TriggerPort> triggerQueue = new Queue<TriggerPort>();

		private ScriptDelegate disposingInvoker;
		private ScriptDelegate disposedInvoker;
		private ScriptDelegate beforeParsingInvoker;
		private ScriptDelegate afterParsingInvoker;
		/// <summary>
		/// Static events raised for every script instance that is constructed or disposed.
		/// </summary>
		private static ScriptDelegate scriptCreatedInvoker;
		private static ScriptDelegate scriptDisposedInvoker;

		public bool IsActive { get { return isActive; } }
		
		public bool CanReceiveEvents { get { return canReceiveEvents; } set { canReceiveEvents = value; } }

		public bool IsDisposed { get { return isDisposed; } }

		public bool IsReadOnly { get { return isReadOnly; } }

		/// <summary>
		/// Editing is allowed only in the editor, outside play mode, and for scripts that are not
		/// read-only.
		/// </summary>
		public bool CanEdit { get { return !isReadOnly && Application.isEditor && !Application.isPlaying; } }

		public bool IsEditorScript { get { return isEditorScript; } }

		public Guid Guid { get { return scriptGuid; } }
		
		/// <summary>
		/// Once a text asset is attached, its name takes priority over the name given to the
		/// constructor.
		/// </summary>
		public string Name
		{
			get
			{
				if (internalAsset != null)
				{
					return internalAsset.name;
				}
				else
				{
					return scriptName;
				}
			}
		}
		[Obsolete("Use Script.Name instead.")]
		public string ScriptName { get { return Name; } }

		public string InstanceName { get { return instanceName; } }
		
		public string SourcePath { get { return Name; } }

		public IScriptHolder Owner { get { return owner; } set { owner = value; } }
		
		/// <summary>
		/// True when the script is active but has no current stage.
		/// </summary>
		public bool HasFinished { get { return isActive && currentStage == null; } }

		/// <summary>
		/// A script without an asset has never been saved, so it is reported as modified whatever
		/// the flag says.
		/// </summary>
		public bool IsModified { get { return isModified || internalAsset == null; } } // 如果没有资源文件，那么就一定是Modified

		public ScriptLibrary Library { get { return internalLibrary; } }
		
		public int CurrentStageIndex { get { return currentStageIndex; } }
		
		public ScriptStage CurrentStage { get { return currentStage; } }

		public int StageCount { get { return stages.Count; } }
		
		public IEnumerable<ScriptStage> Stages { get { return stages; } }

		public int ActorCount { get { return actors.Count; } }
		
		public IEnumerable<ScriptActor> Actors { get { return actors.Values; } }

		public IEnumerable<string> ActorNames { get { return actors.Keys; } }
		
		public ActorScriptFolder ActorRoot { get { return actorRoot; } }

		/// <summary>
		/// These members forward to the internal library, which Dispose sets to null.
		/// </summary>
		public int VariableCount { get { return internalLibrary.VariableCount; } }
		
		public IEnumerable<IScriptVariable> Variables { get { return internalLibrary.Variables; } }

		public IEnumerable<string> VariableNames { get { return internalLibrary.VariableNames; } }

		public int FunctionCount { get { return internalLibrary.FunctionCount; } }
		
		public IEnumerable<ScriptFunction> Functions { get { return internalLibrary.Functions; } }

		public IEnumerable<string> FunctionNames { get { return internalLibrary.FunctionNames; } }

		public IEnumerable<Guid> LibraryDependencyGUIDs { get { return internalLibrary.LibraryDependencyGUIDs; } }

		/// <summary>
		/// Every constructed, not yet disposed script, in creation order; searched by
		/// FindScriptByName and the actor registry.
		/// </summary>
		private static List<Script> s_loadedScripts = new List<Script>();

		public static IEnumerable<Script> LoadedScripts { get { return s_loadedScripts; } }

		public bool IsReferenced { get { return refCount > 0; } }

		internal DateTime LoadDate { get { return loadDate; } }

		public bool EvaluatePerformance
		{
			get { return evaluatePerformance; }
			// Acts only on a real change: turning it on creates a fresh stopwatch, and turning it
			// off discards the stopwatch.
			set
			{
				if (evaluatePerformance != value)
				{
					evaluatePerformance = value;
					if (evaluatePerformance)
					{
						statsSW = new Stopwatch();
					}
					else
					{
						statsSW = null;
					}
				}
			}
		}

		public ulong PerfUpdateCount { get { return perfUpdateCount; } }

		public long PerfLastUpdateTicks { get { return perfLastUpdateTicks; } }

		public event ScriptDelegate Disposing { add { disposingInvoker += value; } remove { disposingInvoker -= value; } }
		
		public event ScriptDelegate Disposed { add { disposedInvoker += value; } remove { disposedInvoker -= value; } }
		
		public event ScriptDelegate BeforeParsing { add { beforeParsingInvoker += value; } remove { beforeParsingInvoker -= value; } }
		
		public event ScriptDelegate AfterParsing { add { afterParsingInvoker += value; } remove { afterParsingInvoker -= value; } }
		
		public static event ScriptDelegate ScriptCreated { add { scriptCreatedInvoker += value; } remove { scriptCreatedInvoker -= value; } }
		public static event ScriptDelegate ScriptDisposed { add { scriptDisposedInvoker += value; } remove { scriptDisposedInvoker -= value; } }

		/// <summary>
		/// The script joins the loaded list before its library is created and before ScriptCreated
		/// fires, so handlers can already find it. The library is labelled "script(" plus the name.
		/// </summary>
		public Script(bool isReadOnly, bool isEditorScript, Guid scriptGuid, string scriptName, string instanceName)
		{
			this.isReadOnly = isReadOnly;
			this.isEditorScript = isEditorScript;
			this.scriptGuid = scriptGuid;
			this.scriptName = scriptName;
			this.instanceName = instanceName;

			s_loadedScripts.Add(this);
			
			internalLibrary = new ScriptLibrary(this, isReadOnly, scriptGuid, "script(" + scriptName + ")");
			
			if (scriptCreatedInvoker != null)
			{
				scriptCreatedInvoker(this);
			}
		}

		/// <summary>
		/// The Disposing event fires first, while stages, actors and the library are still intact.
		/// Disposed and ScriptDisposed fire last, after everything has been released.
		/// </summary>
		public void Dispose()
		{
			isDisposed = true;
			GC.SuppressFinalize(this);
			if (disposingInvoker != null)
			{
				disposingInvoker(this);
			}

			for (int i = 0; i < stages.Count; i++)
			{
				stages[i].Dispose();
			}

			s_loadedScripts.Remove(this);

			currentStage = null;
			stages.Clear();

			// Actor links are connected only in play mode during Parse, so they are disconnected
			// only in play mode.
			if (Application.isPlaying)
			{
				if (actors.Count > 0)
				{
					foreach (ScriptActor actor in actors.Values)
					{
						IActorLink actorLink = actor.ActorLink;
						if (actorLink != null)
						{
							actorLink.ActorDisconnect(actor);
						}
					}
				}
			}
			
			actorArray = null;
			actors.Clear();
			actorRoot.Clean();

			if (internalLibrary != null)
			{
				internalLibrary.Dispose();
				internalLibrary = null;
			}
			internalAsset = null;

			owner = null;

			if (disposedInvoker != null)
			{
				disposedInvoker(this);
			}
			if (scriptDisposedInvoker != null)
			{
				scriptDisposedInvoker(this);
			}
		}

		/// <summary>
		/// Notifies ScriptModifications only on the first change from unmodified to modified; Parse
		/// and Serialize can clear the flag again.
		/// </summary>
		internal void SetModified()
		{
			if (!isModified)
			{
				isModified = true;
				ScriptModifications.OnModified(this);
			}
		}

		internal void UpdateLoadDate()
		{
			loadDate = DateTime.UtcNow;
		}

		internal void DeactivateAfterStageExit()
		{
			deactivateWhenExitStage = true;
		}

		/// <summary>
		/// A variable that became private while belonging to another library can no longer be used
		/// here, so it is treated as removed.
		/// </summary>
		internal void OnVariableChanged(IScriptVariable variable)
		{
			if (variable.IsPrivate && variable.Library != internalLibrary)
			{
				OnVariableRemoved(variable);
			}
		}

		internal void OnVariableRemoved(IScriptVariable variable)
		{
			for (int i = 0; i < stages.Count; i++)
			{
				stages[i].OnVariableRemoved(variable);
			}
			internalLibrary.OnVariableRemoved(variable);
		}

		internal void OnFunctionChanged(ScriptFunction function)
		{
			// Becoming private in another library is handled as a removal, and the ordinary change
			// propagation below is skipped.
			if (function.IsPrivate && function.Library != internalLibrary)
			{
				OnFunctionRemoved(function);
				return;
			}

			for (int i = 0; i < stages.Count; i++)
			{
				stages[i].OnFunctionChanged(function);
			}
			internalLibrary.OnFunctionChanged(function);
		}

		internal void OnRenamedFunction(ScriptFunction function)
		{
			for (int i = 0; i < stages.Count; i++)
			{
				stages[i].OnRenamedFunction(function);
			}
			internalLibrary.OnRenamedFunction(function);
		}

		internal void OnFunctionRemoved(ScriptFunction function)
		{
			for (int i = 0; i < stages.Count; i++)
			{
				stages[i].OnFunctionRemoved(function);
			}
			internalLibrary.OnFunctionRemoved(function);
		}

		internal void OnLibraryReimport(ScriptLibrary library)
		{
			for (int i = 0; i < stages.Count; i++)
			{
				stages[i].OnLibraryReimport(library);
			}
			internalLibrary.OnLibraryReimport(library);
		}

		/// <summary>
		/// Forwards the event only to the current stage. Returns false when there is no current
		/// stage or events are blocked, so the caller can tell the event was dropped.
		/// </summary>
		internal bool SendActorEvent(ScriptActor actor, string eventName, int argumentInt, float argumentFloat, object argumentRaw)
		{
			if (currentStage != null && canReceiveEvents)
			{
				currentStage.SendActorEvent(actor, eventName, argumentInt, argumentFloat, argumentRaw);
				return true;
			}
			return false;
		}

		internal bool SendActorEvent(ScriptActor actor, int eventIndex, int argumentInt, float argumentFloat, object argumentRaw)
		{
			if (currentStage != null && canReceiveEvents)
			{
				currentStage.SendActorEvent(actor, eventIndex, argumentInt, argumentFloat, argumentRaw);
				return true;
			}
			return false;
		}

		internal void OnLevelLoaded(int levelIndex)
		{
			for (int i = 0; i < stages.Count; i++)
			{
				stages[i].OnLevelLoaded(levelIndex);
			}
		}

		/// <summary>
		/// Returns null for any index outside 0 to StageCount - 1.
		/// </summary>
		public ScriptStage GetStage(int stageIndex)
		{
			if (stageIndex >= 0 && stageIndex < stages.Count)
			{
				return stages[stageIndex];
			}
			return null;
		}

		/// <summary>
		/// The new stage gets the next index and a default name built from it, plus an entry node
		/// at (150, 100). With two existing stages it becomes index 2, named "Stage 2".
		/// </summary>
		public ScriptStage CreateNewStage()
		{
			if (isReadOnly)
			{
				return null;
			}

			int newIndex = stages.Count;
			ScriptStage newStage = new ScriptStage(this, newIndex, "Stage " + newIndex);
			newStage.CreateNode<StageEntrypointScriptEvent>(new Vector2(150, 100));
			stages.Add(newStage);
			SetModified();
			return newStage;
		}

		/// <summary>
		/// Later stages shift down by one. A stage is renamed only if its name is still the default
		/// for its old index. Removing index 1 from "Stage 0", "Stage 1", "Stage 2", "Boss" turns
		/// "Stage 2" into index 1 named "Stage 1", while "Boss" keeps its name at index 2.
		/// </summary>
		public void RemoveStage(int stageIndex)
		{
			if (isReadOnly)
			{
				return;
			}

			if (stageIndex >= 0 && stageIndex < stages.Count)
			{
				ScriptStage removedStage = stages[stageIndex];
				stages.RemoveAt(stageIndex);
				for (int i = stageIndex; i < stages.Count; i++)
				{
					int oldIndex = stages[i].StageIndex;
					stages[i].StageIndex = i;
					string stageName = stages[i].StageName;
					if (stageName.StartsWith("Stage "))
					{
						string oldName = "Stage " + oldIndex;
						if (string.Equals(stageName, oldName))
						{
							stages[i].Rename("Stage " + i);
						}
					}
				}

				SetModified();
				// The removed stage is disposed only after it has left the list and the others
				// have been renumbered.
				removedStage.Dispose();
			}
		}

		/// <summary>
		/// After removal the list is one shorter, so a target equal to the old last index is
		/// appended. Moving 0 to 2 among three stages removes it, finds 2 not below the count of 2,
		/// and adds it at the end.
		/// </summary>
		public bool MoveStage(int stageIndex, int newIndex)
		{
			if (isReadOnly)
			{
				return false;
			}

			if (stageIndex >= 0 && stageIndex < stages.Count && newIndex >= 0 && newIndex < stages.Count && newIndex != stageIndex)
			{
				ScriptStage movedStage = stages[stageIndex];
				stages.RemoveAt(stageIndex);
				if (newIndex < stages.Count)
				{
					stages.Insert(newIndex, movedStage);
				}
				else
				{
					stages.Add(movedStage);
				}
				// The whole list is renumbered because a move can shift stages on both sides of
				// the target. Default names follow the new index, as in RemoveStage.
				for (int i = 0; i < stages.Count; i++)
				{
					int oldIndex = stages[i].StageIndex;
					stages[i].StageIndex = i;
					string stageName = stages[i].StageName;
					if (stageName.StartsWith("Stage "))
					{
						string oldName = "Stage " + oldIndex;
						if (string.Equals(stageName, oldName))
						{
							stages[i].Rename("Stage " + i);
						}
					}
				}

				SetModified();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Appends a counter starting at 2 until the name is free. If "Door" and "Door_2" are
		/// taken, the result is "Door_3".
		/// </summary>
		public string GetAvailableActorName(string actorName)
		{
			int index = 2;
			string newName = actorName;
			while (actors.ContainsKey(newName))
			{
				newName = string.Format("{0}_{1}", actorName, index);
				index++;
			}
			return newName;
		}

		/// <summary>
		/// Returns null when read-only or when the name is already used. The path is normalized by
		/// dropping empty segments, so "a//b/" becomes "a/b", and a path such as "/" reduces to
		/// empty and then to null, meaning the root folder.
		/// </summary>
		public ScriptActor CreateActor(string actorPath, string actorName)
		{
			if (isReadOnly)
			{
				return null;
			}

			if (!actors.ContainsKey(actorName))
			{
				if (actorPath != null)
				{
					string[] pathSegments = actorPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
					actorPath = string.Join("/", pathSegments);
				}
				if (actorPath != null && actorPath.Length == 0)
				{
					actorPath = null;
				}

				ScriptActor actor = new ScriptActor(this, actorName, actorPath);
				actors.Add(actorName, actor);
				actorRoot.AddItem(actorPath, actor);
				actorArray = null;
				actorNameArray = null;
				SetModified();
				return actor;
			}
			return null;
		}

		/// <summary>
		/// Stages are told about the removal so that they can drop their references to the actor.
		/// </summary>
		public void RemoveActor(string actorName)
		{
			if (isReadOnly)
			{
				return;
			}

			ScriptActor actor;
			if (actors.TryGetValue(actorName, out actor))
			{
				actors.Remove(actorName);
				actorRoot.RemoveItemFromAny(actor);
				actorArray = null;
				actorNameArray = null;

				for (int stageIndex = 0; stageIndex < stages.Count; stageIndex++)
				{
					stages[stageIndex].OnActorRemoved(actor);
				}

				SetModified();
			}
		}

		/// <summary>
		/// Does nothing if the new name is already taken. The dictionary key is re-added under the
		/// new name, while the folder tree is untouched because the path does not change.
		/// </summary>
		public void RenameActor(ScriptActor actor, string newName)
		{
			if (isReadOnly)
			{
				return;
			}

			if (!actors.ContainsKey(newName))
			{
				actors.Remove(actor.Name);
				actor.Name = newName;
				actors.Add(actor.Name, actor);
				actorArray = null;
				actorNameArray = null;

				SetModified();
			}
		}

		/// <summary>
		/// 移动Actor的Path。如果newPath为null或者为空字符串，则会移动到Root。
		/// </summary>
		public void MoveActor(ScriptActor actor, string newPath)
		{
			if (isReadOnly)
			{
				return;
			}

			if (newPath != null)
			{
				string[] pathSegments = newPath.Split(new char[] { '/' });
				newPath = string.Join("/", pathSegments);
			}
			if (newPath != null && newPath.Length == 0)
			{
				newPath = null;
			}

			// The actor leaves whichever folder holds it before its path changes, then joins the
			// folder for the new path.
			actorRoot.RemoveItemFromAny(actor);
			actor.Path = newPath;
			actorRoot.AddItem(newPath, actor);

			SetModified();
		}

		public ScriptActor FindActor(string actorName)
		{
			ScriptActor actor;
			if (actors.TryGetValue(actorName, out actor))
			{
				return actor;
			}
			return null;
		}

		/// <summary>
		/// 获取所有Actor的名字的数组，以及索引查找表。该方法主要用于脚本编辑器中的Actor下拉列表。
		/// </summary>
		internal void GetActorInputArrays(out string[] nameArray, out ScriptActor[] actorArray)
		{
			if (actorNameArray == null) // create array if necessary
			{
				actorNameArray = new string[actors.Count + 1];
				int index = 1;
				actorNameArray[0] = "[None]";
				foreach (KeyValuePair<string, ScriptActor> pair in actors)
				{
					actorNameArray[index++] = pair.Key;
				}
			}

			if (this.actorArray == null) // create array if necessary
			{
				this.actorArray = new ScriptActor[actors.Count + 1];
				int index = 1;
				this.actorArray[0] = null;
				foreach (KeyValuePair<string, ScriptActor> pair in actors)
				{
					this.actorArray[index++] = pair.Value;
				}
			}

			nameArray = actorNameArray;
			actorArray = this.actorArray;
		}

		/// <summary>
		/// The variable and function members below forward to the internal library, which owns the
		/// actual definitions.
		/// </summary>
		public ScriptVariable<T> CreateVariable<T>(string variablePath, string variableName, bool isPublic)
		{
			return internalLibrary.CreateVariable<T>(variablePath, variableName, isPublic);
		}

		public IScriptVariable CreateVariable(Type inputType, string variablePath, string variableName, bool isPublic)
		{
			return internalLibrary.CreateVariable(inputType, variablePath, variableName, isPublic);
		}

		public void RemoveVariable(string variableName)
		{
			internalLibrary.RemoveVariable(variableName);
		}

		public bool VariableExists(string variableName)
		{
			return internalLibrary.VariableExists(variableName);
		}

		public IScriptVariable FindVariable(string variableName)
		{
			return internalLibrary.FindVariable(variableName);
		}

		public ScriptVariable<T> FindVariable<T>(string variableName)
		{
			return internalLibrary.FindVariable<T>(variableName);
		}

		/// <summary>
		/// 获取可能经过类型转换之后，能够逐节点返回某个类型的值的变量，然后赋给一个输入。
		/// 该方法主要用于编辑器脚本中的下拉栏。
		/// </summary>
		public IEnumerable<IScriptVariable> GetVariablesWithInput(Type inputType, ScriptLibrary library)
		{
			return internalLibrary.GetVariablesWithInput(inputType, library);
		}

		/// <summary>
		/// 获取可能经过类型转换之后，能够逐节点返回某个类型的值的变量的名称，然后赋给一个输入。
		/// 该方法主要用于编辑器脚本中的下拉栏。
		/// </summary>
		public IEnumerable<string> GetVariableNamesWithInput(Type inputType, ScriptLibrary library)
		{
			return internalLibrary.GetVariableNamesWithInput(inputType, library);
		}

		/// <summary>
		/// 获取可能经过类型转换之后，能够逐节点输出某个类型的值的变量，然后赋给一个Getter。
		/// 该方法主要用于编辑器脚本中的下拉栏。
		/// </summary>
		public IEnumerable<IScriptVariable> GetVariablesWithType(Type variableType, ScriptLibrary library)
		{
			return internalLibrary.GetVariablesWithType(variableType, library);
		}

		/// <summary>
		/// 获取可能经过类型转换之后，能够逐节点输出某个类型的值的变量的名称，然后赋给一个Getter。
		/// 该方法主要用于编辑器脚本中的下拉栏。
		/// </summary>
		public IEnumerable<string> GetVariableNamesWithType(Type variableType, ScriptLibrary library)
		{
			return internalLibrary.GetVariableNamesWithType(variableType, library);
		}

		public ScriptFunction CreateFunction(string functionPath, string functionName, bool isPublic)
		{
			return internalLibrary.CreateFunction(functionPath, functionName, isPublic);
		}

		public void RemoveFunction(string functionName)
		{
			internalLibrary.RemoveFunction(functionName);
		}

		public ScriptFunction FindFunction(string functionName)
		{
			return internalLibrary.FindFunction(functionName);
		}

		public ScriptInvocation InvokeFunction(string functionName, bool strict, params object[] args)
		{
			return internalLibrary.InvokeFunction(functionName, strict, args); // 在该方法中调用正确的OnNodeExecuted
		}

		/// <summary>
		/// A negative start index is clamped to 0. An index past the last stage leaves no current
		/// stage, with the index at -1.
		/// </summary>
		private void Initialize(int startStageIndex)
		{
			if (startStageIndex < 0)
			{
				startStageIndex = 0;
			}
			if (startStageIndex < stages.Count)
			{
				currentStageIndex = startStageIndex;
				currentStage = stages[currentStageIndex];
			}
			else
			{
				currentStageIndex = -1;
				currentStage = null;
			}

			// Every stage gets InitializeScript before the chosen stage gets InitializeStage.
			for (int i = 0; i < stages.Count; i++)
			{
				stages[i].InitializeScript();
			}

			if (currentStage != null)
			{
				// InitializeScript是对所有Stage而言，而InitializeStage只对要执行的Stage，因此 
				// 如果 A 的方法调用 B 造成 B 的 Initialize，那么 B 的 Initialize 会在 A之后进行，也就是按依赖方API调用的顺序
				currentStage.InitializeStage(this);
			}
		}

		/// <summary>
		/// The current stage is cleared before DeinitializeStage runs, so during that call the
		/// script already reports no current stage. Pending triggers are discarded at the end.
		/// </summary>
		private void Deinitialize()
		{
			ScriptStage oldCurrentStage = currentStage;
			currentStageIndex = -1;
			currentStage = null;

			if (oldCurrentStage != null)
			{
				oldCurrentStage.DeinitializeStage();
			}

			for (int i = 0; i < stages.Count; i++)
			{
				stages[i].DeinitializeScript();
			}

			triggerQueue.Clear();
		}

		public void RefreshSceneReferences()
		{
			for (int i = 0; i < stages.Count; i++)
			{
				stages[i].RefreshSceneReferences();
			}
			internalLibrary.RefreshSceneReferences();
		}

		/// <summary>
		/// The whole frame is skipped while the debugger is paused on a breakpoint, unless the
		/// debugger allows continuing.
		/// </summary>
		public void Update(float dt)
		{
			if (!ScriptDebugger.IsBreakpointPause || ScriptDebugger.CanContinue())
			{
				if (evaluatePerformance)
				{
					statsSW.Start();
				}

				// 上一帧有没执行完的触发器（或者上一帧调用了Continue来继续调试），现在继续执行
				if (triggerQueue.Count > 0)
				{
					// If a leftover trigger hits a breakpoint again, the frame ends here, before
					// the stage update, the timing and the update count.
					ExecuteTriggers();
					if (ScriptDebugger.IsBreakpointPause)
					{
						// 触发器中还有断点，则退出当前帧，等待下一帧
						return;
					}
				}

				// update stage if current at beginning of update
				if (currentStage != null)
				{
					currentStage.Update(dt);
				}

				if (!ScriptDebugger.IsBreakpointPause)
				{
					// update again if still running, to prevent [exit stage] event being delayed
					ExecuteTriggers();
				}

				if (evaluatePerformance)
				{
					statsSW.Stop();
					perfLastUpdateTicks = statsSW.ElapsedTicks;
					statsSW.Reset();
				}

				// Counts each frame that ran to the end of Update.
				perfUpdateCount++;
			}
		}

		// 执行Triggers
		internal void ExecuteTriggers()
		{
			// Peek rather than Dequeue, so that a trigger interrupted by a breakpoint stays at the
			// front and ProcessTriggers resumes it on the next call.
			while (triggerQueue.Count > 0 && !ScriptDebugger.IsBreakpointPause)
			{
				TriggerPort trigger = triggerQueue.Peek();
				trigger.ProcessTriggers(this); // 该方法自动加入下一次的Trigger到队列中，并执行它们
				if (ScriptDebugger.IsBreakpointPause)
				{
					// 由于断点，这次执行只执行了一部分的Trigger，保存这次的trigger在队列的第一个
					// 退出当前while循环
					return; // TriggerPort处于Break状态
				}
				// 到了这里，说明 ProcessTriggers 执行完了，准备执行下一个
				if (triggerQueue.Count > 0)
				{
					triggerQueue.Dequeue();
				}
			}
		}

		void IScriptExecutor.AddTriggerToQueue(TriggerPort trigger)
		{
			triggerQueue.Enqueue(trigger);
		}
		
		/// <summary>
		/// Only nodes in a function's own stage matter. Editing its return, parameter or event
		/// nodes changes the function's signature, so its ports are rebuilt and the change is
		/// broadcast.
		/// </summary>
		internal void OnEditedNode(ScriptNode node)
		{
			if (node.Stage.IsInsideFunction)
			{
				// now super-stage is a function
				// in funciton script edit window

				// A super-receiver-node is edited
				if (node is FuncReturnScriptAction || node is FuncParamScriptNode || node is FuncEventScriptAction)
				{
					ScriptFunction func = node.Stage.Function;
					func.UpdateFunctionPorts();
					ScriptModifications.UpdatedFunction(func);
				}
			}
		}

		/// <summary>
		/// Does nothing if the script is already active. If the start index selects no stage, the
		/// script is deactivated at once, so IsActive ends up false.
		/// </summary>
		public void Activate(int startStageIndex = 0)
		{
			if (!isActive)
			{
				isActive = true;
				Initialize(startStageIndex);

				if (currentStage == null)
				{
					Deactivate(); // maybe started as inactive which should be skipped
				}
			}
		}

		public void Deactivate()
		{
			if (isActive)
			{
				isActive = false;
				Deinitialize();
			}
		}

		/// <summary>
		/// Forwards to the owner if one is set; otherwise the call has no effect.
		/// </summary>
		public void MarkShouldContinue()
		{
			if (owner != null)
			{
				owner.MarkShouldContinue();
			}
		}

		/// <summary>
		/// Past the last stage this ends the script, because NavigateToStage finds no stage and
		/// deactivates.
		/// </summary>
		public void NavigateToNextStage()
		{
			NavigateToStage(currentStageIndex + 1);
		}

		/// <summary>
		/// The queue is cleared first so that triggers pending from the old stage never run in the
		/// new one. With three stages and the current index at 2, asking for index 3 leaves no
		/// stage and sets the index to 0. Deactivate then runs Deinitialize, which sets it to -1.
		/// </summary>
		public void NavigateToStage(int stageIndex)
		{
			triggerQueue.Clear();
			if (currentStage != null)
			{
				ScriptStage oldCurrentStage = currentStage;
				currentStage = null;
				oldCurrentStage.DeinitializeStage();
			}

			if (deactivateWhenExitStage)
			{
				stageIndex = -1;
			}
			if (stageIndex >= 0)
			{
				if (stageIndex < stages.Count)
				{
					currentStageIndex = stageIndex;
					currentStage = stages[currentStageIndex];
					currentStage.InitializeStage(this);
				}
				else
				{
					currentStageIndex = 0; // wrap around;
					currentStage = null;
				}
			}
			else
			{
				currentStageIndex = 0;
				currentStage = null;
			}

			if (currentStage == null)
			{
				Deactivate();
			}
		}

		/// <summary>
		/// One link per actor name, shared by every loaded script and consulted when Parse creates
		/// actors in play mode.
		/// </summary>
		private static Dictionary<string, IActorLink> s_registeredActors = new Dictionary<string, IActorLink>();

		/// <summary>
		/// 在当前所有已经加载的脚本中，设置Actor的连接，并加入到统一的名字映射表中。
		/// </summary>
		public static List<ScriptActor> RegisterActor(string actorName, IActorLink actorLink)
		{
			if (string.IsNullOrEmpty(actorName))
			{
				throw new ArgumentNullException("actorName", "The actor name cannot be null or empty.");
			}

			if (actorLink == null)
			{
				throw new ArgumentNullException("actorLink", "The actor link cannot be null.");
			}

			IActorLink existing;
			if (!s_registeredActors.TryGetValue(actorName, out existing) || (existing is UnityEngine.Object && (existing as UnityEngine.Object) == null))
			{
				s_registeredActors[actorName] = actorLink;
				
				List<ScriptActor> affectedActors = new List<ScriptActor>();
				for (int i = 0; i < s_loadedScripts.Count; i++)
				{
					ScriptActor actor = s_loadedScripts[i].FindActor(actorName);
					if (actor != null)
					{
						actor.Register(actorLink);
						affectedActors.Add(actor);
					}
				}
				return affectedActors;
			}
			else
			{
				UnityEngine.Debug.LogWarning("An actor with the name [" + actorName + "] has been registered more than once.", actorLink.ActorObject);
				return null;
			}
		}

		/// <summary>
		/// 在当前所有已经加载的脚本中，断开Actor的连接，并从统一的名字映射表中移除。
		/// </summary>
		public static void UnregisterActor(string actorName, IActorLink actorLink)
		{
			if (string.IsNullOrEmpty(actorName))
			{
				throw new ArgumentNullException("actorName", "The actor name cannot be null or empty.");
			}

			if (actorLink == null)
			{
				throw new ArgumentNullException("actorLink", "The actor link cannot be null.");
			}

			IActorLink existing;
			if (s_registeredActors.TryGetValue(actorName, out existing) && object.ReferenceEquals(existing, actorLink))
			{
				s_registeredActors.Remove(actorName);

				for (int i = 0; i < s_loadedScripts.Count; i++)
				{
					ScriptActor actor = s_loadedScripts[i].FindActor(actorName);
					if (actor != null)
					{
						actor.Unregister(actorLink);
					}
				}
			}
		}

		/// <summary>
		/// Walks every node of every stage, then the internal library, appending the libraries each
		/// one depends on to the caller's list.
		/// </summary>
		internal void CollectDependencies(List<ScriptLibrary> libraryList)
		{
			for (int i = 0; i < stages.Count; i++)
			{
				foreach (ScriptNode node in stages[i].Nodes)
				{
					node.CollectDependencies(libraryList);
				}
			}
			internalLibrary.CollectDependencies(libraryList);
		}

		/// <summary>
		/// 丢弃所有读入的信息，之后需要调用Parse进行初始化。
		/// </summary>
		private void CleanUp()
		{
			for (int i = 0; i < stages.Count; i++)
			{
				stages[i].Dispose();
			}
			currentStageIndex = 0;
			currentStage = null;
			stages.Clear();

			actors.Clear();
			actorRoot.Clean();
			actorArray = null;
			actorNameArray = null;

			internalLibrary.CleanUp();
		}

		/// <summary>
		/// The asset is recorded before parsing, so Name already reports the asset's name during
		/// Parse and its events.
		/// </summary>
		public void ParseTextAsset(TextAsset textAsset)
		{
			if (textAsset == null)
			{
				throw new ArgumentNullException("textAsset");
			}

			string text = textAsset.text;
			using (StringReader reader = new StringReader(text))
			{
				internalAsset = textAsset;
				Parse(reader);
			}
		}

		/// <summary>
		/// 解析用TextReader读入的脚本文件。
		/// </summary>
		public void Parse(TextReader reader)
		{
			// BeforeParsing fires before CleanUp, so handlers still see the old contents. The
			// modified flag stays true until the whole text has been read.
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			if (beforeParsingInvoker != null)
			{
				beforeParsingInvoker(this);
			}

			CleanUp();
			isModified = true;

			if (isReadOnly && scriptGuid == System.Guid.Empty)
			{
				scriptGuid = ScriptFileUtility.GetGuidFromFile(reader);
			}
			// This local shadows the field and holds the next stage index expected. Stages are
			// accepted only in sequence 0, 1, 2 and so on. A block with any other index is not
			// parsed, and its lines fall through this loop, where those that match no known prefix
			// are ignored.
			int currentStageIndex = 0;
			bool isLibraryParsed = false;
			string line;
			while (true)
			{
				line = reader.ReadLine();
				if (line == null)
				{
					break;
				}

				if (line.StartsWith("<actor name=\""))
				{
					// 13 is the length of the prefix. For a line such as <actor
					// name="Props/Door">, the text between the quotes is split at the last slash
					// into path "Props" and name "Door". A leading slash alone gives an empty
					// path, which becomes null.
					const int kLength = 13; // <actor name="
					int nameEndIndex = line.IndexOf('"', kLength + 1);
					if (nameEndIndex > kLength)
					{
						string actorName = line.Substring(kLength, nameEndIndex - kLength);
						string actorPath = null;

						int pathSepIndex = actorName.LastIndexOf('/');
						if (pathSepIndex != -1)
						{
							actorPath = actorName.Substring(0, pathSepIndex);
							actorName = actorName.Substring(pathSepIndex + 1);
							if (actorPath.Length == 0)
							{
								actorPath = null;
							}
						}

						if (!actors.ContainsKey(actorName))
						{
							ScriptActor actor = new ScriptActor(this, actorName, actorPath);
							actors.Add(actorName, actor);

							// Links are made only in play mode, and a registered actor is
							// connected at once.
							if (Application.isPlaying) // can link if registered
							{
								IActorLink actorLink; // matching physical object if registered
								if (s_registeredActors.TryGetValue(actorName, out actorLink))
								{
									actor.Register(actorLink); // whenever ScriptActor is linked to an IActorLink, it is also registered
									actorLink.ActorConnect(actor);
								}
							}

							// The folder tree is built only in the editor, where the actor popups
							// use it.
							if (Application.isEditor)
							{
								actorRoot.AddItem(actorPath, actor);
							}
						}
						else
						{
							UnityEngine.Debug.LogWarning("Several actors found with the same name: " + actorName);
						}
					}
				}
				else
				{
					// Only the first library or module block is parsed. The library reads its own
					// lines from the same reader, and this loop continues after them.
					if (!isLibraryParsed && (line.StartsWith("<library>") || line.StartsWith("<module>")))
					{
						isLibraryParsed = true;
						internalLibrary.Parse(reader, false);
					}
					else if (line.StartsWith("<stage index="))
					{
						// 13 is the length of the prefix. For <stage index=0 name="Stage 0">, the
						// index runs up to the first space after it, giving "0", and the name runs
						// from just after name=" to the last quote, giving "Stage 0".
						const int kLength = 13; // <stage index=

						int indexEndIndex = line.IndexOf(' ', kLength + 1);
						if (indexEndIndex > kLength)
						{
							int nameIndex = line.IndexOf("name=\"", indexEndIndex + 1);
							int nameEndIndex = line.LastIndexOf('"');
							if (indexEndIndex > kLength) // should always be the case in well-formed script
							{
								nameIndex += 6; // name=" length
								string indexString = line.Substring(kLength, indexEndIndex - kLength);
								string stageName = line.Substring(nameIndex, nameEndIndex - nameIndex);
								int stageIndex;
								if (int.TryParse(indexString, out stageIndex))
								{
									if (stageIndex == currentStageIndex)
									{
										ScriptStage stage = new ScriptStage(this, stageIndex, stageName);
										stage.Parse(reader);
										stages.Add(stage);
										currentStageIndex++;
									}
								}
							}
						}
					}
				}
			}
			loadDate = DateTime.UtcNow;
			isModified = false;

			if (afterParsingInvoker != null)
			{
				afterParsingInvoker(this);
			}
		}

		/// <summary>
		/// Read-only scripts write nothing. Actors are written with their full path so that Parse
		/// can split it back into path and name. Stages are written with their list position as the
		/// index, which is the order Parse requires. The modified flag is cleared only when
		/// unsetModified is true.
		/// </summary>
		internal void Serialize(ScriptWriter writer, bool unsetModified)
		{
			if (isReadOnly)
			{
				return;
			}

			writer.WriteLine("<script guid={0}>", scriptGuid.ToString());
			foreach (KeyValuePair<string, ScriptActor> pair in actors)
			{
				writer.WriteLine("<actor name=\"{0}\">", pair.Value.FullPath);
			}
			writer.Flush();
			internalLibrary.Serialize(writer, unsetModified);

			for (int i = 0; i < stages.Count; i++)
			{
				writer.WriteLine("<stage index={0} name=\"{1}\">", i, stages[i].StageName);
				stages[i].Serialize(writer, unsetModified);
				writer.WriteLine("</stage>");
				writer.Flush();
			}
			writer.WriteLine("</script>");
			writer.Flush();
			loadDate = DateTime.UtcNow;
			if (unsetModified)
			{
				isModified = false;
			}
		}

		public int AddRef()
		{
			return ++refCount;
		}

		/// <summary>
		/// Throws instead of letting the count go below zero.
		/// </summary>
		public int ReleaseRef()
		{
			if (refCount == 0)
			{
				throw new Exception("Unable to release when reference count is zero.");
			}
			return --refCount;
		}

		/// <summary>
		/// Creates a script with the same data on which the method is called, preserving all properties from the parent, but with a different instance name.
		/// </summary>
		public Script MakeACopy()
		{
			return MakeACopy(instanceName + " (copy)");
		}

		/// <summary>
		/// Creates a script with the same data on which the method is called, preserving all properties from the parent, and gives the given instance name
		/// </summary>
		public Script MakeACopy(string instanceName)
		{
			Script copy = new Script(isReadOnly, isEditorScript, scriptGuid, scriptName, instanceName);
			copy.ParseTextAsset(internalAsset);
			return copy;
		}

		/// <summary>
		/// 在当前所有读入的脚本实例中，通过实例名查找
		/// </summary>
		public static Script FindScriptByName(string instanceName)
		{
			return FindScriptByName(instanceName, true);
		}

		/// <summary>
		/// 在当前所有读入的脚本实例中，通过实例名查找
		/// </summary>
		public static Script FindScriptByName(string instanceName, bool findReadOnly)
		{
			for (int i = 0; i < s_loadedScripts.Count; i++)
			{
				if (findReadOnly || !s_loadedScripts[i].isReadOnly)
				{
					if (string.Equals(s_loadedScripts[i].instanceName, instanceName))
					{
						return s_loadedScripts[i];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// 获取当前所有读入的脚本实例的数组
		/// </summary>
		public static Script[] GetLoadedScripts()
		{
			return s_loadedScripts.ToArray();
		}

		/// <summary>
		/// Uses the name given to the constructor, not the asset name that Name reports.
		/// </summary>
		public override string ToString()
		{
			return instanceName + " [" + scriptName + "]";
		}
	}
}
