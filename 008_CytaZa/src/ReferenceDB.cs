/*
 * Hidden component that keeps, in serialized arrays, the objects and library assets that scripts
 * refer to by guid, and hands them to ScriptReferences and ScriptManager when it starts.
 * Initialize runs once per instance from Awake, in edit mode too. It hides the component and its
 * GameObject, registers scene objects every time, and registers persistent objects and loads
 * libraries only while playing. Editing code fills the arrays through the setters and the scene
 * add/remove methods, which keep ScriptReferences in step with the stored array. CleanReferences
 * prunes stale entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace CytaZa {
	/// <summary>
	/// The empty menu path keeps this component out of the Add Component menu.
	/// </summary>
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	internal sealed class ReferenceDB : MonoBehaviour {

		#region Structs

		[Serializable]
		internal struct RefObject {
			public string guid;
			/// <summary>
			/// -1 means no sub-index; scene lookups match guid and index together, so one guid can
			/// own several scene entries.
			/// </summary>
			public int index;
			public UnityEngine.Object obj;

			public RefObject(string guid, UnityEngine.Object obj) {
				this.guid = guid;
				this.index = -1;
				this.obj = obj;
			}

			public RefObject(Guid guid, UnityEngine.Object obj) {
				this.guid = guid.ToString();
				this.index = -1;
				this.obj = obj;
			}

			public RefObject(string guid, int index, UnityEngine.Object obj) {
				this.guid = guid;
				this.index = index;
				this.obj = obj;
			}

			public RefObject(Guid guid, int index, UnityEngine.Object obj) {
				this.guid = guid.ToString();
				this.index = index;
				this.obj = obj;
			}
		}

		[Serializable]
		internal struct RefLibrary {
			public string guid;
			public TextAsset libAsset;

			public RefLibrary(string guid, TextAsset libAsset) {
				this.guid = guid;
				this.libAsset = libAsset;
			}

			public RefLibrary(Guid guid, TextAsset libAsset) {
				this.guid = guid.ToString();
				this.libAsset = libAsset;
			}
		}

		#endregion

		[SerializeField]
		private RefObject[] referencedObjects;
		[SerializeField]
		private RefObject[] referencedSceneObjects;
		[SerializeField]
		private RefLibrary[] referencedLibraries;

		/// <summary>
		/// Not serialized, so a freshly loaded instance starts uninitialized and runs Initialize
		/// again.
		/// </summary>
		[NonSerialized]
		private bool isInitialized;

		private void Awake() {
			Initialize();
		}

		private void OnDestroy() {
			ScriptReferences.Clear();
		}

		internal void Initialize() {

			if(this.isInitialized) {
				return;
			}

			const HideFlags DefaultFlags = HideFlags.HideInHierarchy;

			if(hideFlags != DefaultFlags) {
				hideFlags = DefaultFlags;
			}

			if(gameObject.hideFlags != DefaultFlags) {
				gameObject.hideFlags = DefaultFlags;
			}

			isInitialized = true;

			// Persistent registration and library loading wait for play mode, while scene objects
			// below are registered in edit mode as well.
			if(Application.isPlaying) {
				if(referencedObjects != null) {
					ScriptReferences.RegisterPersistantObjects(referencedObjects);
				}
			}

			if(referencedSceneObjects != null) {
				ScriptReferences.RegisterSceneObjects(this.referencedSceneObjects);
			}

			LoadLibraries();
		}

		private void LoadLibraries() {
			if(Application.isPlaying) {
				if(referencedLibraries != null) {
					ScriptManager.LoadLibraries(referencedLibraries);
				}
			}
		}

		private int FindPersistentIndex(Guid guid) {
			return FindPersistentIndex(guid.ToString());
		}

		/// <summary>
		/// Matches on guid alone and returns the first hit, or -1 when the guid is absent or the
		/// array is null.
		/// </summary>
		private int FindPersistentIndex(string guid) {
			
			if(referencedObjects != null) {
				for(int i = 0; i < referencedObjects.Length; ++i) {
					if(string.Equals(guid, referencedObjects[i].guid)) {
						return i;
					}
				}
			}

			return -1;
		}

		private int FindSceneIndex(Guid guid) {
			return FindSceneIndex(guid.ToString(), -1);
		}

		private int FindSceneIndex(Guid guid, int index) {
			return FindSceneIndex(guid.ToString(), index);
		}

		private int FindSceneIndex(string guid) {
			return FindSceneIndex(guid, -1);
		}

		/// <summary>
		/// An entry matches only when both guid and index agree; the overloads without an index
		/// look for -1.
		/// </summary>
		private int FindSceneIndex(string guid, int index) {

			if(referencedSceneObjects != null) {
				for(int i = 0; i < referencedSceneObjects.Length; ++i) {
					if((referencedSceneObjects[i].index == index) &&
					   string.Equals(guid, referencedSceneObjects[i].guid)) {
						return i;
					}
				}
			}

			return -1;
		}

		internal void SetPersistantReferences(RefObject[] objects) {
			this.referencedObjects = objects;
		}

		internal void SetReferencedLibraries(RefLibrary[] libraries) {
			this.referencedLibraries = libraries;
		}

		internal bool AddSceneReference(Guid refGuid, UnityEngine.Object obj) {
			return AddSceneReference(refGuid, -1, obj);
		}

		internal bool AddSceneReference(Guid refGuid, int index, UnityEngine.Object obj) {

			bool hasChanged = false;

			int foundRefIndex = FindSceneIndex(refGuid, index);
			if(foundRefIndex != -1) {

				// The lookup already matched the index, so an update here comes from a different
				// object being stored under the same key.
				if(this.referencedSceneObjects[foundRefIndex].obj != obj ||
				   this.referencedSceneObjects[foundRefIndex].index != index) {

					this.referencedSceneObjects[foundRefIndex].obj = obj;
					this.referencedSceneObjects[foundRefIndex].index = index;
					hasChanged = true;
				}
			}
			else {
				if(this.referencedSceneObjects != null) {

					int oldLength = this.referencedSceneObjects.Length;
					// Grows by one slot per add: length 3 becomes 4, and the new entry goes at
					// index 3.
					this.referencedSceneObjects = ResizeArray(referencedSceneObjects, oldLength + 1);
					this.referencedSceneObjects[oldLength] = new RefObject(refGuid.ToString(), index, obj);
				}
				else {
					this.referencedSceneObjects = new RefObject[1];
					this.referencedSceneObjects[0] = new RefObject(refGuid.ToString(), index, obj);
				}
				hasChanged = true;
			}

			// Registered even when nothing changed, so the runtime registry follows the stored
			// data; the return value reports only whether the serialized array changed.
			ScriptReferences.RegisterSceneObject(refGuid, index, obj);

			return hasChanged;
		}

		internal bool RemoveSceneReference(Guid refGuid) {
			return RemoveSceneReference(refGuid, -1);
		}

		internal bool RemoveSceneReference(Guid refGuid, int index) {

			int foundRef = FindSceneIndex(refGuid, index);
			if(foundRef != -1) {
				// Unregistered only when a stored entry exists; an unknown guid/index pair leaves
				// ScriptReferences untouched and returns false.
				ScriptReferences.UnregisterSceneObject(refGuid, index);
				this.referencedSceneObjects = RemoveElement(referencedSceneObjects, foundRef);
				return true;
			}

			return false;
		}

		internal bool CleanReferences() {
			return CleanReferences(null);
		}

		internal bool CleanReferences(List<Guid> sceneRefGuids) {

			bool hasChangedAnything = false;

			if(referencedObjects != null) {
				var cleanRefs = new List<RefObject>(referencedObjects.Length);
				bool removedSomething = false;
				for(int i = 0; i < referencedObjects.Length; ++i) {
					// Unity's overloaded equality makes destroyed objects compare equal to null,
					// so those entries are dropped as well.
					if(referencedObjects[i].obj != null) {
						cleanRefs.Add(referencedObjects[i]);
					}
					else {
						removedSomething = true;
					}
				}
				if(removedSomething) {
					hasChangedAnything = true;
					referencedObjects = cleanRefs.ToArray();
				}
			}

			if(referencedSceneObjects != null) {
				var cleanRefs = new List<RefObject>(referencedSceneObjects.Length);
				bool removedSomething = false;
				for(int i = 0; i < referencedSceneObjects.Length; ++i) {
					if(referencedSceneObjects[i].obj != null) {

						// When a guid list is given, scene entries whose guid is not in it are
						// also dropped.
						if(sceneRefGuids != null) {
							try {
								var guid = new Guid(referencedSceneObjects[i].guid);
								if(!sceneRefGuids.Contains(guid)) {
									removedSomething = true;
									continue;
								}
							}
							catch {
								// A guid string that cannot be parsed makes the Guid constructor
								// throw, so that entry is dropped too.
								removedSomething = true;
								continue;
							}
						}

						cleanRefs.Add(referencedSceneObjects[i]);
					}
					else {
						removedSomething = true;
					}
				}
				// Arrays are replaced only when something was removed, so a call that changes
				// nothing returns false and keeps the same array instances.
				if(removedSomething) {
					hasChangedAnything = true;
					referencedSceneObjects = cleanRefs.ToArray();
				}
			}

			return hasChangedAnything;
		}

		private static T[] ResizeArray<T>(T[] arr, int length) {
			var newArr = new T[length];
			// Copies up to the shorter of the two lengths; any extra slots keep default values.
			for(int i = 0; i < arr.Length && i < length; ++i) {
				newArr[i] = arr[i];
			}
			return newArr;
		}

		private static T[] RemoveElement<T>(T[] arr, int index) {
			// An index out of range returns the input array itself; otherwise removing index 1
			// from [a,b,c] yields [a,c].
			if(index >= 0 && index < arr.Length) {

				var newArr = new T[arr.Length - 1];

				for(int i = 0; i < index; ++i) {
					newArr[i] = arr[i];
				}
				for(int i = index + 1; i < arr.Length; ++i) {
					newArr[i - 1] = arr[i];
				}

				return newArr;
			}

			return arr;
		}
	}
}
