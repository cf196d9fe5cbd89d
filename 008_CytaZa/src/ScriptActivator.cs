/*
 * A scene component that loads a script from the asset chosen in its ScriptBrowser field at Start,
 * activates it if asked, and ticks it with the frame delta time on each Update while it is active.
 * Enabling and disabling the component turns event delivery on and off. OnDestroyed, called from
 * the ScriptHolder base, either shuts the script down or just drops the reference. Activate and
 * Deactivate do nothing until Start has loaded a script.
 */
using UnityEngine;

namespace CytaZa
{
	/// <summary>
	/// Script activator component.
	/// </summary>
	[AddComponentMenu("CytaZa/Script Activator")]
	public sealed class ScriptActivator : ScriptHolder
	{
		public override Script Script
		{
			get { return loadedScript; }
		}

		public override TextAsset ScriptAsset
		{
			get { return script.scriptAsset; }
		}

		public override string InstanceName
		{
			get { return name; }
		}

		[Tooltip("If the script is activated at start.")]
		[SerializeField]
		private bool activateAtStart = true;

		[Tooltip("If this object is not to be destroyed on scene change.")]
		[SerializeField]
		private bool dontDestroyOnSceneChange;

		[Tooltip("The script to use.")]
		[SerializeField]
		private ScriptBrowser script;

		private Script loadedScript;

		// Use this for initialization
		private void Start()
		{
			if (dontDestroyOnSceneChange)
			{
				DontDestroyOnLoad(this);
			}

			var scriptAsset = script.scriptAsset;
			if (scriptAsset != null)
			{
				// The module name is the asset name in lower case, so an asset named Door gives
				// "door"; the instance name is the object's name.
				string moduleName = scriptAsset.name.ToLower();
				loadedScript = new Script(true, false, System.Guid.Empty, moduleName, name);
				loadedScript.Owner = this;
				loadedScript.ParseTextAsset(scriptAsset);

				if (activateAtStart)
				{
					loadedScript.Activate(0);
				}
			}
			else
			{
				Debug.LogError("Unable to create script. You need to specify a script. Disable this activator if you do not wish to use it.", this);
				// Disabling here calls OnDisable while loadedScript is still null, so it does
				// nothing.
				this.enabled = false;
			}
		}

		/// <summary>
		/// On the first enable this runs before Start, when loadedScript is still null.
		/// </summary>
		private void OnEnable()
		{
			if (loadedScript != null)
			{
				loadedScript.CanReceiveEvents = true;
			}
		}

		private void OnDisable()
		{
			if (loadedScript != null)
			{
				loadedScript.CanReceiveEvents = false;
			}
		}

		protected override void OnDestroyed(bool disposeScript)
		{
			if (loadedScript != null)
			{
				// When disposeScript is false, the base has already pushed the script to the
				// background executor, so the reference is dropped without stopping the script.
				if (disposeScript)
				{
					loadedScript.CanReceiveEvents = false;
					loadedScript.Deactivate();
					loadedScript.Dispose();
				}
				
				loadedScript = null;
			}
		}

		// Update is called once per frame
		private void Update()
		{
			// A deactivated script is skipped here and gets no time.
			if (loadedScript != null && loadedScript.IsActive)
			{
				loadedScript.Update(Time.deltaTime);
			}
		}

		/// <summary>
		/// Activates the script. This will restart the script if it is already active.
		/// </summary>
		public void Activate()
		{
			if (loadedScript != null)
			{
				loadedScript.Activate(0);
			}
		}

		/// <summary>
		/// Deactivates the script.
		/// </summary>
		public void Deactivate()
		{
			if (loadedScript != null)
			{
				loadedScript.Deactivate();
			}
		}
	}
}
