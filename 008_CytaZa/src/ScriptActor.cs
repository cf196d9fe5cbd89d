using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace CytaZa {
    /// <summary>
    /// Scripted actor bound to a game object.
    /// </summary>
    public sealed class ScriptActor : IHierarchyItem {
        private Script parentScript;
        private string name;
        private string path;
        private string tooltip;
        private string[] eventNames;

        private IActorLink actorLink;
        private GameObject gameObject = null;
        private Transform transform = null;

        /// <summary>
        /// Source script file owner.
        /// </summary>
        public Script Script { get { return parentScript; } }
        /// <summary>
        /// Game object name of this actor.
        /// </summary>
        public string Name { get { return name; } internal set { name = value; } }
        /// <summary>
        /// Game objects in the same path doesn't need to have unique name.
        /// </summary>
        public string Path { get { return path; } internal set { path = value; } }
        /// <summary>
        /// Full hierarchy path of this actor.
        /// </summary>
        public string FullPath {
            get { return string.IsNullOrEmpty(path) ? name : path + '/' + name; }
        }
        /// <summary>
        /// Tooltip for this actor.
        /// </summary>
        public string TooltipText { get { return tooltip; } set { tooltip = value; } }
        /// <summary>
        /// Names of the events that can be triggered by this actor.
        /// </summary>
        public string[] EventNames { get { return eventNames; } }
        /// <summary>
        /// Whether this actor is still present in the scene.
        /// </summary>
        public bool Exists { get { return this.gameObject != null; } }

        /// <summary>
        /// Linked actor component of this actor.
        /// </summary>
        public IActorLink ActorLink { get { return actorLink; } }
        /// <summary>
        /// Game object which already bound to the actor.
        /// </summary>
        public GameObject GameObject { get { return gameObject; } }
        /// <summary>
        /// Transform of the game object.
        /// </summary>
        public Transform Transform { get { return transform; } }

        // IHierarchyItem
        public string HierarchyText { get { return this.name; } }
        public string HierarchyPath { get { return this.path; } }
        public string HierarchyTooltip { get { return this.tooltip; } }

        /// <summary>
        /// Fields start unbound; the game object, transform and link are set only when an actor
        /// link registers, so Exists stays false until then.
        /// </summary>
        internal ScriptActor(Script script, string name, string path) {
            this.parentScript = script;
            this.name = name;
            this.path = path;
        }

        /// <summary>
        /// Change parent object into new path.
        /// </summary>
        public void MoveInHierarchy(string newPath) {
            // An empty path is stored as null so FullPath and HierarchyPath treat "no parent" one
            // way; the owning script is then marked modified so the move is saved.
            if (newPath != null && newPath.Length == 0) {
                newPath = null;
            }
            this.path = newPath;
            this.parentScript.SetModified();
        }

        /// <summary>
        /// Request a component from this actor.<br/>
        /// The calling actor must already exists.
        /// </summary>
        public T GetComponent<T>() where T : Component {
            // Each component accessor returns null or an empty array instead of throwing when the
            // actor is not bound to a scene object.
            if (gameObject == null) {
                return null;
            }
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Request a component from this actor.<br/>
        /// The calling actor must already exists.
        /// </summary>
        public Component GetComponent(Type componentType) {
            if (gameObject == null || componentType == null) {
                return null;
            }
            return gameObject.GetComponent(componentType);
        }

        /// <summary>
        /// Request all components of a type from this actor.<br/>
        /// The calling actor must already exists.
        /// </summary>
        public T[] GetComponents<T>() where T : Component {
            if (gameObject == null) {
                return new T[0];
            }
            return gameObject.GetComponents<T>();
        }

        /// <summary>
        /// Request all components of a type from this actor.<br/>
        /// The calling actor must already exists.
        /// </summary>
        public Component[] GetComponents(Type componentType) {
            if (gameObject == null || componentType == null) {
                return new Component[0];
            }
            return gameObject.GetComponents(componentType);
        }

        /// <summary>
        /// Request a component from this actor or any child actors of.<br/>
        /// The calling actor must already exists.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component {
            if (gameObject == null) {
                return null;
            }
            return gameObject.GetComponentInChildren<T>();
        }

        /// <summary>
        /// Request a component from this actor or any child actors of.<br/>
        /// The calling actor must already exists.
        /// </summary>
        public Component GetComponentInChildren(Type componentType) {
            if (gameObject == null || componentType == null) {
                return null;
            }
            return gameObject.GetComponentInChildren(componentType);
        }

        /// <summary>
        /// Request all components of a type from this actor and any child actors.<br/>
        /// The calling actor must already exists.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : Component {
            if (gameObject == null) {
                return new T[0];
            }
            return gameObject.GetComponentsInChildren<T>();
        }

        /// <summary>
        /// Request all components of a type from this actor and any child actors.<br/>
        /// The calling actor must already exists.
        /// </summary>
        public Component[] GetComponentsInChildren(Type componentType) {
            if (gameObject == null || componentType == null) {
                return new Component[0];
            }
            return gameObject.GetComponentsInChildren(componentType);
        }

        /// <summary>
        /// Request a component from this actor.  Create a component
        /// if and only if there is no component with the same type.
        /// </summary>
        public T GetOrAddComponent<T>() where T : Component {
            // Returns the existing component when one of type T is present, so repeated calls
            // never add duplicates; null when the actor is not bound.
            if (gameObject != null) {
                T component = gameObject.GetComponent<T>();
                if (component == null) {
                    component = gameObject.AddComponent<T>();
                }
                return component;
            }
            return null;
        }

        /// <summary>
        /// Create and add a new component of type T to this actor.
        /// </summary>
        public T AddComponent<T>() where T : Component {
            if (gameObject != null) {
                return gameObject.AddComponent<T>();
            }
            return null;
        }

        /// <summary>
        /// Only the first link is accepted; a second registration logs a warning and returns false,
        /// leaving the original binding in place.
        /// </summary>
        internal bool Register(IActorLink actorLink) {
            if (actorLink == null) {
                throw new ArgumentNullException("actorLink", "The actor link cannot be null.");
            }
            GameObject gameObject = actorLink.ActorObject;
            if (this.actorLink != null) {
                Debug.LogWarning("A script actor with the name [" + name + "] has been registered more than once.", gameObject);
                return false;
            }
            // Link, game object and transform are set before OnCreated is sent, so handlers of
            // that event can already use GetComponent and Transform.
            this.actorLink = actorLink;
            this.gameObject = gameObject;
            this.transform = gameObject.transform;

            // Send initial event to the actor
            SendEvent(ScriptActorEvents.ActorCreated);

            // Successfully linked
            return true;
        }

        internal bool Unregister(IActorLink actorLink) {
            // Only the link that registered may unbind; references are cleared before OnDestroy,
            // so handlers of that event see Exists as false.
            if (ReferenceEquals(actorLink, this.actorLink)) {
                this.actorLink = null;
                this.gameObject = null;
                this.transform = null;

                // Send termination event to the actor
                SendEvent(ScriptActorEvents.ActorDestroy);

                // Successfully unlinked
                return true;
            }
            // Request from non-link; ignore this call
            Debug.LogWarning("Attempted to unregister actor link without ownership.", (actorLink != null ? actorLink.ActorObject : null));
            return false;
        }

        /// <summary>
        /// Execute an event with the given name.
        /// </summary>
        public bool SendEvent(string eventName) {
            return SendEvent(eventName, null, true);
        }

        /// <summary>
        /// Execute an event with the given name.
        /// </summary>
        public bool SendEvent(string eventName, object argument) {
            return SendEvent(eventName, argument, true);
        }

        /// <summary>
        /// Execute an event with the given name.
        /// </summary>
        public bool SendEvent(string eventName, int argument) {
            return SendEvent(eventName, argument, true);
        }

        /// <summary>
        /// Execute an event with the given name.
        /// </summary>
        public bool SendEvent(string eventName, float argument) {
            return SendEvent(eventName, argument, true);
        }

        /// <summary>
        /// Execute an event with the given name.  This will attempt to parse
        /// the event name to retrieve <paramref name="argument"/> in the end.
        /// </summary>
        public bool SendEvent(string eventName, object argument, bool nameCanIncludeArgument) {
            // A name suffix is parsed only when no explicit argument was given, so an explicit
            // argument always wins and the name is left untouched.
            if (argument == null) {
                if (nameCanIncludeArgument) {
                    argument = TryParseArgument(ref eventName);
                }
            }
            
            int argumentInt = 0;
            float argumentFloat = 0f;

            // Int and float arguments fill both numeric slots; a float is rounded for the int
            // slot, e.g. 2.6 gives 3 and 2.4 gives 2. Any other type leaves both at zero and is
            // passed only as the raw argument.
            if (argument != null) {
                if (argument is int) {
                    argumentInt = Convert.ToInt32(argument);
                    argumentFloat = argumentInt;
                }
                else if (argument is float) {
                    argumentFloat = Convert.ToSingle(argument);
                    argumentInt = Mathf.RoundToInt(argumentFloat);
                }
            }

            return SendEvent(eventName, argumentInt, argumentFloat, argument);
        }

        /// <summary>
        /// Execute an event with the given name.
        /// </summary>
        public bool SendEvent(string eventName, int argumentInt, float argumentFloat, object argumentRaw) {
            if (parentScript != null) {
                bool returnValue = false;
                // Exceptions from the script are logged and swallowed so one failing handler does
                // not break the caller; the result is then false.
                try {
                    returnValue = parentScript.SendActorEvent(this, eventName, argumentInt, argumentFloat, argumentRaw);
                }
                catch (Exception e) {
                    Debug.LogError("Exception when sending actor event! ActorName: " + this.name + "  EventName: " + eventName);
                    Debug.LogException(e);
                }
                return returnValue;
            }
            return false;
        }

        /// <summary>
        /// Sends message only to shared built-in events.
        /// </summary>
        public bool SendEvent(int eventIndex, object argument) {
            int argumentInt = 0;
            float argumentFloat = 0f;

            if (argument != null) {
                if (argument is int) {
                    argumentInt = Convert.ToInt32(argument);
                    argumentFloat = argumentInt;
                }
                else if (argument is float) {
                    argumentFloat = Convert.ToSingle(argument);
                    argumentInt = Mathf.RoundToInt(argumentFloat);
                }
            }

            return SendEvent(eventIndex, argumentInt, argumentFloat, argument);
        }

        /// <summary>
        /// Sends message only to shared built-in events.
        /// </summary>
        public bool SendEvent(int eventIndex, int argumentInt, float argumentFloat, object argumentRaw) {
            if (parentScript != null) {
                // Index must lie within shared plus registered extra events; anything else is
                // logged and returns false.
                if (eventIndex >= 0 && eventIndex < ScriptActorEvents.SharedExtraCount) {
                    bool returnValue = false;
                    try {
                        returnValue = parentScript.SendActorEvent(this, eventIndex, argumentInt, argumentFloat, argumentRaw);
                    }
                    catch (Exception e) {
                        Debug.LogError("Exception when sending shared actor event! ActorName: " + this.name + "  EventName: " + ScriptActorEvents.GetName(eventIndex));
                        Debug.LogException(e);
                    }
                    return returnValue;
                }
                Debug.LogError("Exception when sending shared actor event! ActorName: " + this.name + "  SharedEventIndex: " + eventIndex);
            }
            return false;
        }

        /// <summary>
        /// Splits at the last ';' and removes the suffix from the name, e.g. "Hit;5" becomes "Hit"
        /// with int 5, "Move;1.5" gives float 1.5, "Say;hi" gives the string "hi". Without ';' the
        /// name is unchanged and null is returned.
        /// </summary>
        private object TryParseArgument(ref string eventName) {
            int index = eventName.LastIndexOf(';');
            if (index >= 0) {
                string argument = eventName.Substring(index + 1);
                eventName = eventName.Substring(0, index);

                int intValue;
                // Int is tried first so "5" stays an int rather than becoming 5.0f; the float
                // parse uses invariant culture so '.' is the decimal separator regardless of
                // locale.
                if (int.TryParse(argument, out intValue)) {
                    return intValue;
                }

                float floatValue;
                if (float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue)) {
                    return floatValue;
                }
                else {
                    return argument;
                }
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Similiar to SendEvent, but forwarded to the actor link's SendEvent when a link is present.
        /// </summary>
        public void SendEventToAllLinks(string eventName) {
            SendEventToAllLinks(eventName, null);
        }

        /// <summary>
        /// Similiar to SendEvent, but forwarded to the actor link's SendEvent when a link is present.
        /// </summary>
        public void SendEventToAllLinks(string eventName, object argument) {
            // When linked, the link gets the event and decides delivery; otherwise the event goes
            // straight to the script with name parsing disabled.
            if (actorLink != null) {
                actorLink.SendEvent(eventName, argument);
            }
            else {
                SendEvent(eventName, argument, false);
            }
        }

        /// <summary>
        /// Similiar to SendEvent, but forwarded to the actor link's SendEvent when a link is present.
        /// </summary>
        public void SendEventToAllLinks(string eventName, int argumentInt, float argumentFloat, object argumentRaw) {
            if (actorLink != null) {
                actorLink.SendEvent(eventName, argumentInt, argumentFloat, argumentRaw);
            }
            else {
                SendEvent(eventName, argumentInt, argumentFloat, argumentRaw);
            }
        }

        public override string ToString() {
            return this.name;
        }
    }

    public static class ScriptActorEvents {
        /// <summary>
        /// Name: OnCreated
        /// </summary>
        public const string ActorCreated = "OnCreated";

        /// <summary>
        /// Name: OnDestroy
        /// </summary>
        public const string ActorDestroy = "OnDestroy";

        /// <summary>
        /// Name: OnTriggerEnter
        /// </summary>
        public const string ActorTriggerEnter = "OnTriggerEnter";

        /// <summary>
        /// Name: OnTriggerExit
        /// </summary>
        public const string ActorTriggerExit = "OnTriggerExit";

        /// <summary>
        /// Name: OnTriggerStay
        /// </summary>
        public const string ActorTriggerStay = "OnTriggerStay";

        /// <summary>
        /// The order of this array fixes the built-in event indices 0 to 4; extra events are
        /// numbered after it.
        /// </summary>
        internal static readonly string[] SharedEvents = new string[] {
            ActorCreated,
            ActorDestroy,
            ActorTriggerEnter,
            ActorTriggerExit,
            ActorTriggerStay,
        };

        internal static readonly List<string> ExtraEvents = new List<string>();

        internal static int SharedExtraCount {
            get { return SharedEvents.Length + ExtraEvents.Count; }
        }

        /// <summary>
        /// Add new built-in event.<br/>
        /// WARNING: Unique index of the event is dynamically generated.
        /// </summary>
        /// <returns>Built-in (shared) event index.  -1 normally indicates error.</returns>
        public static int AddExtraEvent(string eventName) {
            int builtinCount = SharedEvents.Length + ExtraEvents.Count;
            // At most 64 built-in events in total; duplicates of shared or extra names are
            // rejected with -1. The returned index is the position before adding, e.g. the first
            // extra event gets 5.
            if (builtinCount < 64) {
                if (!SharedEvents.Contains(eventName)) {
                    if (!ExtraEvents.Contains(eventName)) {
                        ExtraEvents.Add(eventName);
                        return builtinCount;
                    }
                    Debug.LogError("Already contains extra event with name: " + eventName);
                    return -1;
                }
                Debug.LogError("Already contains shared event with name: " + eventName);
            }
            else {
                Debug.LogError("Unable to support over 64 built-in events!");
            }
            return -1;
        }

        public static int GetIndex(string eventName) {
            int sharedCount = SharedEvents.Length;
            for (int i = 0; i < sharedCount; i++) {
                if (string.Equals(SharedEvents[i], eventName)) {
                    return i;
                }
            }
            for (int i = 0; i < ExtraEvents.Count; i++) {
                if (string.Equals(ExtraEvents[i], eventName)) {
                    return (i + sharedCount);
                }
            }
            return -1;
        }

        public static string GetName(int eventIndex) {
            if (eventIndex >= 0 && eventIndex < SharedExtraCount) {
                if (eventIndex < SharedEvents.Length) {
                    return SharedEvents[eventIndex];
                }
                return ExtraEvents[eventIndex - SharedEvents.Length];
            }
            return null;
        }

        /// <summary>
        /// These resolve against SharedEvents only, so they do not change when extra events are
        /// added later.
        /// </summary>
        internal static readonly int ActorCreatedIndex = GetIndex(ActorCreated);
        internal static readonly int ActorDestroyIndex = GetIndex(ActorDestroy);
        internal static readonly int ActorTriggerEnterIndex = GetIndex(ActorTriggerEnter);
        internal static readonly int ActorTriggerExitIndex = GetIndex(ActorTriggerExit);
        internal static readonly int ActorTriggerStayIndex = GetIndex(ActorTriggerStay);
    }
}
