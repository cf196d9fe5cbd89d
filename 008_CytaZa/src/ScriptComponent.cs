using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZa
{
    [AddComponentMenu("CytaZa/Script Component")]
    public sealed class ScriptComponent : ScriptHolder, IActorLink, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Actor name a script must declare for this component to link to it and receive sent
        /// events.
        /// </summary>
        internal const string ThisActorName = "this";

        #region Structs
        /// <summary>
        /// One saved public variable value, kept either as a Unity object reference or as a string
        /// to be parsed against the variable's type.
        /// </summary>
        [Serializable]
        internal struct SerializedProperty
        {
            [SerializeField]
            public string name;
            [SerializeField]
            public string value;
            [SerializeField]
            public UnityEngine.Object objValue;

            // This value should only ever be cached at runtime!
            [NonSerialized]
            internal object cachedValue;

            public SerializedProperty(string name, string value)
            {
                this.name = name; this.value = value;
                this.objValue = null;
                this.cachedValue = null;
            }

            public SerializedProperty(string name, string value, object cachedValue)
            {
                this.name = name; this.value = value;
                this.objValue = null;
                this.cachedValue = cachedValue;
            }

            public SerializedProperty(string name, UnityEngine.Object value)
            {
                this.name = name; this.value = null;
                this.objValue = value;
                this.cachedValue = null;
            }

            public object GetValue(ScriptLibrary library, Type valueType, IParseUtility parseUtility, bool ignoreCache = false)
            {
                // The order is object reference, then cached value, then parsed string. A Unity
                // object reference always wins, even when a string is also present.
                if (objValue != null)
                {
                    // If we have a reference to a Unity type, use it!
                    return objValue;
                }
                else if (!ignoreCache && cachedValue != null)
                {
                    // The cache is skipped when ignoreCache is set or nothing has been cached yet.
                    // A cached null is also treated as missing, so the value is parsed again.
                    return cachedValue;
                }
                else if (!string.IsNullOrEmpty(value))
                {
                    // Otherwise parse the value from the string and cache it!
                    object tempValue = ScriptUtility.ParseValue(null, library, name, value, valueType, false, false, parseUtility);
                    // The parsed result is stored in this struct instance. A caller only keeps it
                    // when working on the array element by ref.
                    cachedValue = tempValue;
                    return tempValue;
                }
                // Both an empty string and a null string with no object give null.
                return null;
            }
        }
        #endregion 

        #region Private Variables
        // Inspector Variables
        [Tooltip("The script to use.")]
        [SerializeField]
        private ScriptBrowser script = null;

        // Saved properties...
        [SerializeField]
        private SerializedProperty[] serializedProps = null;
        [SerializeField]
        private UnityEngine.Object[] serializedObjects = null;
      
        // Runtime Values
        [HideInInspector]
        private Script loadedScript = null;
        [HideInInspector]
        private ScriptActor componentActor = null;
        [HideInInspector]
        private int lastStageIndex = 0;
        [NonSerialized]
        private bool isDirty = false;

        // Cached trigger events
        private OnUnityApplicationFocusScriptEvent onApplicationFocus = null;
        private OnUnityApplicationPauseScriptEvent onApplicationPause = null;
        private OnUnityApplicationQuitScriptEvent onApplicationQuit = null;
        private OnUnityAwakeScriptEvent onAwake = null;
        private OnUnityDestroyScriptEvent onDestroy = null;
        private OnUnityDisableScriptEvent onDisable = null;
        private OnUnityDrawGizmosScriptEvent onDrawGizmos = null;
        private OnUnityDrawGizmosSelectedScriptEvent onDrawGizmosSelected = null;
        private OnUnityEnableScriptEvent onEnable = null;
        private OnUnityFixedUpdateScriptEvent onFixedUpdate = null;
        private OnUnityLateUpdateScriptEvent onLateUpdate = null;
        private OnUnityLevelWasLoadedScriptEvent onLevelWasLoaded = null;
        private OnUnityStartScriptEvent onStart = null;
        private OnUnityTriggerEnter2DScriptEvent onTriggerEnter2D = null;
        private OnUnityTriggerEnterScriptEvent onTriggerEnter = null;
        private OnUnityTriggerExit2DScriptEvent onTriggerExit2D = null;
        private OnUnityTriggerExitScriptEvent onTriggerExit = null;
        private OnUnityTriggerStay2DScriptEvent onTriggerStay2D = null;
        private OnUnityTriggerStayScriptEvent onTriggerStay = null;
        private OnUnityUpdateScriptEvent onUpdate = null;
        #endregion 

        #region Nested Classes
        /// <summary>
        /// Resolves object indices found in saved value strings against the serialized object
        /// array. It can optionally record which indices were used.
        /// </summary>
        internal class ParseUtility : IParseUtility
        {
            private UnityEngine.Object[] objects = null;
            private List<int> trackedIndices = null;

            public UnityEngine.Object[] Objects
            {
                get { return objects; }
                set { objects = value; }
            }

            public bool EnableTracking
            {
                get { return trackedIndices != null; }
                // Turning tracking on always starts a fresh, empty list. Turning it off discards
                // what was recorded.
                set { trackedIndices = value ? new List<int>() : null; }
            }

            public int[] TrackedIndices
            {
                // Returns a copy, in first-use order, with each index at most once. Returns null
                // when tracking is off.
                get { return (trackedIndices == null) ? null : trackedIndices.ToArray(); }
            }

            public ParseUtility(UnityEngine.Object[] objects)
            {
                this.objects = objects;
            }

            public UnityEngine.Object FindObjectByIndex(int index)
            {
                // An index outside the array, or a null array, gives null and is not recorded.
                if (objects != null && index >= 0 && index < objects.Length)
                {
                    // If tracking is on, and we haven't tracked this index yet, add it to the list!
                    if (trackedIndices != null && !trackedIndices.Contains(index))
                    {
                        trackedIndices.Add(index);
                    }
                    // Return the object...
                    return objects[index];
                }
                return null; 
            }
        }
        #endregion 

        #region Public Properties
        /// <summary>
        /// Get the Script that was loaded by this component.
        /// </summary>
        public override Script Script
        {
            get { return loadedScript; }
        }

        /// <summary>
        /// The script asset loaded by this component.
        /// </summary>
        public override TextAsset ScriptAsset
        {
            // This assumes the serialized ScriptBrowser is not null.
            get { return script.scriptAsset; }
        }

        /// <summary>
        /// The instance name of the script...
        /// </summary>
        public override string InstanceName
        {
            get { return this.name; }
        }

        /// <summary>
        /// The name of the component actor.
        /// </summary>
        public string ActorName
        {
            get { return ThisActorName; }
        }

        /// <summary>
        /// The object associated with this actor...
        /// </summary>
        public GameObject ActorObject
        {
            get { return this.gameObject; }
        }

        /// <summary>
        /// Get the component actor for this link.
        /// </summary>
        internal ScriptActor ComponentActor
        {
            get { return componentActor; }
        }

        /// <summary>
        /// Whether the component can invoke it's script.
        /// </summary>
        private bool CanInvoke
        {
            // Requires both a loaded script and an active one. Handlers using this skip work after
            // the script stops.
            get { return loadedScript != null && loadedScript.IsActive; }
        }

        /// <summary>
        /// Whether this ScriptComponent has modified the script values,
        /// and requires a serialize and save operation...
        /// </summary>
        internal bool IsDirty
        {
            get { return isDirty; }
            set { isDirty = value; }
        }
        #endregion 

        #region Unity Methods
        /// <summary>
        /// OnAwake method for Unity.
        /// </summary>
        protected override void Awake()
        {
            // Call the base...
            base.Awake();

            // Check for valid script...
            TextAsset textAsset = script.scriptAsset;
            // Reading scriptAsset assumes the serialized ScriptBrowser field is set.
            if (textAsset != null)
            {
                // Create the loaded script...
                string scriptName = textAsset.name.ToLower();
                // The script is named after the lowercased asset name, and the GameObject name is
                // passed as the instance name.
                loadedScript = new Script(true, false, Guid.Empty, scriptName, name);
                loadedScript.Owner = this;

                // Parse the script...
                loadedScript.ParseTextAsset(textAsset);

                // Deserialize the properties...
                DeserializeProperties();

                // Try to find the script actor with the same name
                // as this component...
                componentActor = loadedScript.FindActor(ThisActorName);
                // This is null when the script declares no actor named "this". SendEvent then
                // always returns false.
                if (componentActor != null)
                {
                    // This seems a little awkward, but just having the 
                    // reference handles all the registration tasks...
                    componentActor.Register(this);
                }

                // Set script to ready state...
                loadedScript.Activate(0);

                // Check the changed stage as a low level operation,
                // but don't invoke anything since OnStart will be the 
                // first operation anyway...
                lastStageIndex = -1;
                // No event is invoked here, only collected. Start is the first Unity message that
                // runs script code after activation.
                CheckChangedStage();

                // Handle Awake...
                if (onAwake != null)
                {
                    onAwake.Invoke();
                }
            }
            else
            {
                // Couldn't find a script!!!
                Debug.LogError("Unable to create script. You need to specify a script. Disable this component if you do not wish to use it.", this);
                // Disabling stops Update and the other per-frame messages. OnEnable and
                // OnDestroyed still check loadedScript for null, because it stays null on this
                // path.
                this.enabled = false;
            }
        }

        /// <summary>
        /// The "Reset()" Editor operation...
        /// </summary>
        protected void Reset()
        {
            // Revert entire object properties to default...
            RevertValues();
        }

        /// <summary>
        /// The "Start()" method for Unity.
        /// </summary>
        protected void Start()
        {
            if (CanInvoke)
            {
                // The stage is refreshed before invoking. Otherwise a stage switched by a yield
                // would still fire the previous stage's cached start event.
                CheckChangedStage();
                if (onStart != null)
                {
                    onStart.Invoke();
                }
            }
        }

        /// <summary>
        /// The "OnEnable" method for Unity.
        /// </summary>
        protected void OnEnable()
        {
            // Make sure script exists...
            if (loadedScript != null)
            {
                // Enable the script events...
                loadedScript.CanReceiveEvents = true;

                // Check changed stage...
                CheckChangedStage();

                // Collect the cached events and invoke if specified...
                if (onEnable != null)
                {
                    onEnable.Invoke();
                }
            }
        }

        /// <summary>
        /// The "OnDisable" method for Unity.
        /// </summary>
        protected void OnDisable()
        {
            // Make sure it is ready...
            if (loadedScript != null && loadedScript.IsActive)
            {
                // shutdown execution...
                loadedScript.CanReceiveEvents = false;

                // Check changed stage...
                CheckChangedStage();

                // Collect the cached events and invoke if specified...
                if (onDisable != null)
                {
                    onDisable.Invoke();
                    // Triggers raised by the disable event run immediately, because a disabled
                    // component gets no Update in which they could run.
                    loadedScript.ExecuteTriggers();
                }

                // Check changed stage at end...
                CheckChangedStage();
            }
        }

        /// <summary>
        /// The "OnDestroyed()" method for ScriptHolders...
        /// </summary>
        protected override void OnDestroyed(bool disposeScript)
        {
            // Handle components...
            if (componentActor != null)
            {
                // The actor is unregistered first, so it never refers to a component whose script
                // is being torn down.
                componentActor.Unregister(this);
                componentActor = null;
            }

            // Handle loaded script...
            if (loadedScript != null)
            {
                // Before clean up....

                // Shutdown execution...
                loadedScript.CanReceiveEvents = false;

                // Check changed stage...
                CheckChangedStage();

                // Collect the cached events and invoke if specified...
                if (onDestroy != null)
                {
                    onDestroy.Invoke();
                    // Triggers raised by the destroy event run here, before the script can be
                    // disposed and the reference cleared.
                    loadedScript.ExecuteTriggers();
                }

                // After clean up....
                if (disposeScript)
                {
                    // The script is deactivated before it is disposed. When disposeScript is
                    // false, only this component's reference is dropped and the script itself is
                    // left alive.
                    loadedScript.Deactivate();
                    loadedScript.Dispose();
                }
                // After this, every handler that guards on loadedScript or CanInvoke does nothing.
                loadedScript = null;
            }
        }

        /// <summary>
        /// The "OnApplicationFocus" method for Unity.
        /// </summary>
        /// <param name="focusStatus"></param>
        protected void OnApplicationFocus(bool focusStatus)
        {
            if (CanInvoke)
            {
                CheckChangedStage();
                if (onApplicationFocus != null)
                {
                    onApplicationFocus.Invoke(focusStatus);
                }
            }
        }

        /// <summary>
        /// The "OnApplicationPause" method for Unity.
        /// </summary>
        /// <param name="pauseStatus"></param>
        protected void OnApplicationPause(bool pauseStatus)
        {
            if (CanInvoke)
            {
                CheckChangedStage();
                if (onApplicationPause != null)
                {
                    onApplicationPause.Invoke(pauseStatus);
                }
            }
        }

        /// <summary>
        /// The "OnApplicationQuit" method for Unity.
        /// </summary>
        protected void OnApplicationQuit()
        {
            if (CanInvoke)
            {
                // Check changed stage..
                CheckChangedStage();
                if (onApplicationQuit != null)
                {
                    onApplicationQuit.Invoke();
                    // Triggers raised by the quit event run immediately, because no Update follows
                    // the quit in which they could run.
                    loadedScript.ExecuteTriggers();
                }
            }
        }

        /// <summary>
        /// The "OnUpdate" for Unity.
        /// </summary>
        protected void Update()
        {
            if (loadedScript != null)
            {
                if (loadedScript.IsActive)
                {
                    // Check changed stage..
                    CheckChangedStage();
                    // If delegate is present, next invoke it...
                    if (onUpdate != null)
                    {
                        onUpdate.Invoke();
                    }
                    // Update the script last with deltaTime,
                    // all Node[Unity]Update will be called
                    // in the regular script node path...
                    loadedScript.Update(Time.deltaTime);
                }
                else
                {
                    // Once script hits a stopping point, disable the component...
                    this.enabled = false;
                }
            }
            else
            {
                // Any time the script blows up, disable the component...
                this.enabled = false;
            }
        }

        /// <summary>
        /// The "OnLateUpdate" method for Unity.
        /// </summary>
        protected void LateUpdate()
        {
            if (loadedScript != null && loadedScript.IsActive)
            {
                CheckChangedStage();
                if (onLateUpdate != null)
                {
                    onLateUpdate.Invoke();
                }
            }
        }

        /// <summary>
        /// The "OnFixedUpdate" method for Unity.
        /// </summary>
        protected void FixedUpdate()
        {
            if (loadedScript != null && loadedScript.IsActive)
            {
                CheckChangedStage();
                if (onFixedUpdate != null)
                {
                    onFixedUpdate.Invoke();
                }
            }
        }

        /// <summary>
        /// The "OnLevelWasLoaded" method for Unity.
        /// </summary>
        /// <param name="level"></param>
        protected void OnLevelWasLoaded(int level)
        {
            if (loadedScript != null && loadedScript.IsActive)
            {
                CheckChangedStage();
                if (onLevelWasLoaded != null)
                {
                    onLevelWasLoaded.Invoke(level);
                }
            }
            // Base class...
            base.OnLevelWasLoaded(level);
        }

        /// <summary>
        /// The "OnTriggerEnter" delegate for Unity.
        /// </summary>
        /// <param name="collider"></param>
        protected void OnTriggerEnter(Collider collider)
        {
            if (loadedScript != null && loadedScript.IsActive)
            {
                CheckChangedStage();
                if (onTriggerEnter != null)
                {
                    onTriggerEnter.Invoke(collider);
                }
            }
        }

        /// <summary>
        /// The "OnTriggerExit" method for Unity.
        /// </summary>
        /// <param name="collider"></param>
        protected void OnTriggerExit(Collider collider)
        {
            if (loadedScript != null && loadedScript.IsActive)
            {
                CheckChangedStage();
                if (onTriggerExit != null)
                {
                    onTriggerExit.Invoke(collider);
                }
            }
        }

        /// <summary>
        /// The "OnTriggerStay" method for Unity.
        /// </summary>
        /// <param name="collider"></param>
        protected void OnTriggerStay(Collider collider)
        {
            if (loadedScript != null && loadedScript.IsActive)
            {
                CheckChangedStage();
                if (onTriggerStay != null)
                {
                    onTriggerStay.Invoke(collider);
                }
            }
        }

        /// <summary>
        /// The "OnTriggerEnter2D" method for Unity.
        /// </summary>
        /// <param name="collider"></param>
        protected void OnTriggerEnter2D(Collider2D collider)
        {
            if (loadedScript != null && loadedScript.IsActive)
            {
                CheckChangedStage();
                if (onTriggerEnter2D != null)
                {
                    onTriggerEnter2D.Invoke(collider);
                }
            }
        }

        /// <summary>
        /// The "OnTriggerExit2D" method for Unity.
        /// </summary>
        /// <param name="collider"></param>
        protected void OnTriggerExit2D(Collider2D collider)
        {
            if (loadedScript != null && loadedScript.IsActive)
            {
                CheckChangedStage();
                if (onTriggerExit2D != null)
                {
                    onTriggerExit2D.Invoke(collider);
                }
            }
        }

        /// <summary>
        /// The "OnTriggerStay2D" method for Unity.
        /// </summary>
        /// <param name="collider"></param>
        protected void OnTriggerStay2D(Collider2D collider)
        {
            if (loadedScript != null && loadedScript.IsActive)
            {
                CheckChangedStage();
                if (onTriggerStay2D != null)
                {
                    onTriggerStay2D.Invoke(collider);
                }
            }
        }

        /// <summary>
        /// The "OnDrawGizmos()" method for Unity.
        /// </summary>
        protected void OnDrawGizmos()
        {
            if (CanInvoke)
            {
                CheckChangedStage();
                if (onDrawGizmos != null)
                {
                    onDrawGizmos.Invoke();
                }
            }
        }

        /// <summary>
        /// The "OnDrawGizmosSelected() method for Unity.
        /// </summary>
        protected void OnDrawGizmosSelected()
        {
            if (CanInvoke)
            {
                CheckChangedStage();
                if (onDrawGizmosSelected != null)
                {
                    onDrawGizmosSelected.Invoke();
                }
            }
        }
        #endregion 

        #region ISerializationCallbackReceiver Interface
        /// <summary>
        /// Callback for the Unity ISerializationCallbackReceiver interface.
        /// </summary>
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            // Nothing to do here...
        }

        /// <summary>
        /// Callback for the Unity ISerializationCallbackReceiver interface.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Raise a flag to check our values (after deserialize)...
            isDirty = true;
        }
        #endregion 

        #region Private Methods
        /// <summary>
        /// Check to see if the script has changed stage.
        /// </summary>
        private void CheckChangedStage()
        {
            // Check to see if the script has changed stages...
            // Note: This is a lazy way of catching line-level-stage switches...
            //       To catch all stage switches, we would have to bludgeon the whole
            //       engine and require a touch-point on all stage switches, which
            //       would be expensive. Most unity messages are caused by a yield
            //       statement, which interrupts within a stage and just checking here
            //       is likely to catch pretty much everything...
            int stageIndex = loadedScript.CurrentStageIndex;
            // Events are re-collected only when the stage index changes. Between changes, the
            // cached fields are reused on every Unity message.
            if (stageIndex != lastStageIndex)
            {
                lastStageIndex = stageIndex;
                CollectCachedEvents();
            }
        }

        /// <summary>
        /// Collect the cached events for this stage.
        /// </summary>
        private void CollectCachedEvents()
        {
            // Cached events...
            onApplicationFocus = CollectEvent<OnUnityApplicationFocusScriptEvent>();
            onApplicationPause = CollectEvent<OnUnityApplicationPauseScriptEvent>();
            onApplicationQuit = CollectEvent<OnUnityApplicationQuitScriptEvent>();
            onAwake = CollectEvent<OnUnityAwakeScriptEvent>();
            onDestroy = CollectEvent<OnUnityDestroyScriptEvent>();
            onDisable = CollectEvent<OnUnityDisableScriptEvent>();
            onDrawGizmos = CollectEvent<OnUnityDrawGizmosScriptEvent>();
            onDrawGizmosSelected = CollectEvent<OnUnityDrawGizmosSelectedScriptEvent>();
            onEnable = CollectEvent<OnUnityEnableScriptEvent>();
            onFixedUpdate = CollectEvent<OnUnityFixedUpdateScriptEvent>();
            onLateUpdate = CollectEvent<OnUnityLateUpdateScriptEvent>();
            onLevelWasLoaded = CollectEvent<OnUnityLevelWasLoadedScriptEvent>();
            onStart = CollectEvent<OnUnityStartScriptEvent>();
            onTriggerEnter2D = CollectEvent<OnUnityTriggerEnter2DScriptEvent>();
            onTriggerEnter = CollectEvent<OnUnityTriggerEnterScriptEvent>();
            onTriggerExit2D = CollectEvent<OnUnityTriggerExit2DScriptEvent>();
            onTriggerExit = CollectEvent<OnUnityTriggerExitScriptEvent>();
            onTriggerStay2D = CollectEvent<OnUnityTriggerStay2DScriptEvent>();
            onTriggerStay = CollectEvent<OnUnityTriggerStayScriptEvent>();
            onUpdate = CollectEvent<OnUnityUpdateScriptEvent>();
        }

        /// <summary>
        /// Collected a casted event from the current pointer...
        /// </summary>
        private T CollectEvent<T>() where T : ScriptEvent
        {
            // With no script or no current stage, every cached event is cleared to null.
            if (loadedScript != null)
            {
                ScriptStage stage = loadedScript.CurrentStage;
                if (stage != null)
                {
                    // FindEventOfType returns null when the stage has no event of that type. The
                    // field then becomes null and the matching Unity handler skips invoking it.
                    return stage.FindEventOfType<T>();
                }
            }
            return null;
        }

        /// <summary>
        /// Deserialize the properties.
        /// </summary>
        private void DeserializeProperties()
        {
            // Deserialize props...
            if (serializedProps != null && loadedScript != null)
            {
                // Grab the library...
                ScriptLibrary lib = loadedScript.Library;

                // Create a parse utility...
                ParseUtility parseUtil = new ParseUtility(this.serializedObjects);

                // For each serialized property...
                for(int i = 0; i < serializedProps.Length; ++i)
                {
                    // The element is passed by ref because SerializedProperty is a struct. The
                    // cachedValue that GetValue writes lands in the array element instead of a
                    // discarded copy.
                    DeserializeProperty(lib, ref serializedProps[i], parseUtil);
                }
            }
        }

        /// <summary>
        /// Deserialize a property.
        /// </summary>
        /// <param name="prop"></param>
        private void DeserializeProperty(ScriptLibrary library, ref SerializedProperty property, IParseUtility parseUtility)
        {
            // Find the property in the script...
            IScriptVariable variable = loadedScript.FindVariable(property.name);
            // Only public variables accept saved values. A saved name with no matching public
            // variable is logged and skipped, and the other properties still load.
            if (variable != null && variable.IsPublic)
            {
                // Get the value from the serialized property...
                object propValue = property.GetValue(library, variable.InputType, parseUtility);

                // Set the cached value first... Note: The Value must be directly set to ensure
                // a deep copy in all cases...
                variable.SetValue(propValue);
                
                // Check for a unity object reference on the property...
                if(property.objValue != null)
                {
                    // Set the value directly from the stored ObjectReference...
                    variable.SetValue(property.objValue);
                }
                else if (!string.IsNullOrEmpty(property.value))
                {
                    // Set the value from a fresh parse so we don't get the last serialized value...
                    object newValue = ScriptUtility.ParseValue(null, loadedScript.Library, property.name, property.value, variable.InputType, false, false, parseUtility);
                    // The string is parsed again here instead of taking the cached value.
                    variable.SetValue(newValue);
                }
                else
                {
                    // This would be a script variable with no default value and no property set...
                    variable.SetValue(null);
                }
            }
            else
            {
                // Warn the user of the error...
                Debug.LogWarning(string.Format("Unable to find public variable with name [{0}] in script.", property.name), this);
            }
        }
        #endregion 

        #region IActorLink Interface
        /// <summary>
        /// Connect this actor to a script actor.
        /// </summary>
        /// <param name="actor"></param>
        public void ActorConnect(ScriptActor actor)
        {
            // Nothing to do here...
        }

        /// <summary>
        /// Disconnect this actor from a script actor.
        /// </summary>
        /// <param name="actor"></param>
        public void ActorDisconnect(ScriptActor actor)
        {
            // Nothing to do here...
        }
        #endregion 

        #region Public Methods
        /// <summary>
        /// Send an event to this object's script.
        /// </summary>
        /// <param name="eventName">The event name to send.</param>
        public void SendEvent(string eventName)
        {
            SendEvent(eventName, 0, 0.0f, null);
        }

        /// <summary>
        /// Send an event to this object's script.
        /// </summary>
        /// <param name="eventName">The event name to send.</param>
        /// <param name="argument">The argument for the event.</param>
        /// <returns>True if an event is sent.</returns>
        public bool SendEvent(string eventName, object argument)
        {
            // Setup parameters...
            int argumentInt = 0;
            float argumentFloat = 0.0f;

            // Deal with casting...
            if (argument != null)
            {
                if (argument is int)
                {
                    // An int sets both forms. For example, 3 becomes int 3 and float 3.0.
                    argumentInt = System.Convert.ToInt32(argument);
                    argumentFloat = argumentInt;
                }
                else if (argument is float)
                {
                    argumentFloat = System.Convert.ToSingle(argument);
                    // A float is rounded for the int form with Mathf.RoundToInt, which rounds
                    // halves to even. For example, 2.5 gives 2 and 3.5 gives 4.
                    argumentInt = Mathf.RoundToInt(argumentFloat);
                }
                // Other items will be passed by value, like objects...
            }

            // Delegate to common...
            return SendEvent(eventName, argumentInt, argumentFloat, argument);
        }

        /// <summary>
        /// Send an event to this object's script.
        /// </summary>
        /// <param name="eventName">The event name to send.</param>
        /// <param name="argumentInt">The integer argument for the event.</param>
        /// <param name="argumentFloat">The float argument for the event.</param>
        /// <param name="argumentRaw">The raw argument for the event.</param>
        /// <returns>True if an event is sent.</returns>
        public bool SendEvent(string eventName, int argumentInt, float argumentFloat, object argumentRaw)
        {
            // Sending needs both a loaded script and the "this" actor found in Awake. Otherwise
            // the method returns false and nothing is sent.
            if (loadedScript != null && componentActor != null)
            {
                return loadedScript.SendActorEvent(componentActor, eventName, argumentInt, argumentFloat, argumentRaw);
            }
            return false;
        }

        /// <summary>
        /// A Unity ContextMenu to reverse the values on the script...
        /// </summary>
        [ContextMenu("Revert to Default")]
        internal void RevertValues()
        {
            // Force next ScriptComponent execution to clear
            // our values and reload defaults...
            serializedProps = null;
            isDirty = true;
        }

        /// <summary>
        /// Get the serialized properties of this ScriptComponent.
        /// </summary>
        /// <returns></returns>
        internal SerializedProperty[] GetProperties()
        {
            // The array itself is returned. Changes through it alter this component's saved values
            // directly.
            return serializedProps;
        }

        /// <summary>
        /// Get the serialized object references of this ScriptComponent.
        /// </summary>
        /// <returns></returns>
        internal UnityEngine.Object[] GetSerializedObjects()
        {
            return serializedObjects;
        }

        /// <summary>
        /// Set the serialized props of this ScriptComponent.
        /// </summary>
        /// <param name="properties"></param>
        internal void SetProperties(SerializedProperty[] properties)
        {
            // Store the props...
            serializedProps = properties;
        }

        /// <summary>
        /// Set the serialized props of this ScriptComponent.
        /// </summary>
        /// <param name="objects"></param>
        internal void SetSerializedObjects(UnityEngine.Object[] objects)
        {
            // Store the props...
            serializedObjects = objects;
        }
        #endregion 
    }
}
