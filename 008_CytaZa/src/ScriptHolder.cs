/*
 * The base for components that hold a script. Subclasses supply the script, its asset and an
 * instance name, and the base builds its helpers on these three members. Awake creates the tracker
 * and the background executor instances, and level loads are forwarded to the script. On destroy,
 * the script is handed to the background executor if MarkShouldContinue was called; otherwise the
 * subclass is asked to dispose it.
 */
using System;
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// Base class for all script holding objects.
	/// </summary>
	public abstract class ScriptHolder : MonoBehaviour, IScriptHolder
	{
		public virtual bool ScriptActive
		{
			get
			{
				var script = Script;
				if (script == null)
				{
					return false;
				}

				return script.IsActive;
			}
		}

		/// <summary>
		/// The live script's Guid comes first. Otherwise the Guid is read from the asset once and
		/// cached. With neither, the result is Guid.Empty, and that result is not cached.
		/// </summary>
		public virtual Guid ScriptGuid
		{
			get
			{
				var script = Script;
				if (script != null)
				{
					return script.Guid;
				}

				if (hasCachedGuid)
				{
					return cachedGuid;
				}

				var asset = ScriptAsset;
				if (asset != null)
				{
					hasCachedGuid = true;
					cachedGuid = ScriptFileUtility.GetGuidFromFile(asset);
					return cachedGuid;
				}

				return Guid.Empty;
			}
		}

		/// <summary>
		/// Builds a new, unactivated script from the asset on each call, with "(TEMPORARY)" added
		/// to the instance name.
		/// </summary>
		public Script GetTempScript()
		{
			var asset = ScriptAsset;
			if (asset != null)
			{
				string moduleName = asset.name.ToLower();
				var scriptRes = new Script(true, false, Guid.Empty, moduleName, InstanceName + "(TEMPORARY)");
				scriptRes.Owner = this;
				scriptRes.ParseTextAsset(asset);
				return scriptRes;
			}
			return null;
		}

		public void MarkShouldContinue()
		{
			shouldContinueAfterDestroy = true;
		}

		public ScriptInvocation InvokeFunction(string functionName, bool strict, params object[] args)
		{
			var script = Script;
			if (script != null)
			{
				return script.InvokeFunction(functionName, strict, args);
			}
			return null;
		}

		protected virtual void Awake()
		{
			CytaZaUnityTracker.CreateInstance();
			ScriptBackgroundExecutor.CreateInstance();
		}

		protected void OnDestroy()
		{
			var script = Script;
			// Both conditions are needed: with no script, the subclass is told to dispose even if
			// the flag is set.
			if (script != null && shouldContinueAfterDestroy)
			{
				ScriptBackgroundExecutor.PushScript(script);
				OnDestroyed(false);
			}
			else
			{
				OnDestroyed(true);
			}
		}

		protected void OnLevelWasLoaded(int level)
		{
			var script = Script;
			if (script != null)
			{
				script.RefreshSceneReferences();
				script.OnLevelLoaded(level);
			}
		}

		public abstract Script Script
		{
			get;
		}

		public abstract TextAsset ScriptAsset
		{
			get;
		}

		public abstract string InstanceName
		{
			get;
		}

		protected abstract void OnDestroyed(bool disposeScript);

		[NonSerialized]
		private Guid cachedGuid = Guid.Empty;

		[NonSerialized]
		private bool hasCachedGuid = false;

		/// <summary>
		/// MarkShouldContinue sets this flag, and nothing here resets it.
		/// </summary>
		private bool shouldContinueAfterDestroy = false;
	}
}
