/*
 * Keeps two static registries of Unity objects keyed by Guid: persistent objects, each under its
 * own Guid, and scene references, where one Guid holds a single object at index -1 and any number
 * of indexed objects. Objects arrive one by one or in bulk from ReferenceDB.RefObject arrays and
 * leave through the Unregister methods or Clear. The Find and TryFind overloads funnel into one
 * Guid-based method per kind; string forms parse the Guid first and throw on malformed text. A
 * missed persistent lookup falls back to ScriptUtility.GetObjectByGUID, but only in the editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZa
{
    /// <summary>
    /// 脚本引用缓存
    /// </summary>
    internal static class ScriptReferences
    {
        /// <summary>
        /// Objects behind one scene reference Guid. Index -1 uses singleObject; any other index
        /// goes into a dictionary that is created on first use and released once empty or cleared.
        /// </summary>
        private class SceneRef
        {
            private UnityEngine.Object singleObject;
            private Dictionary<int, UnityEngine.Object> objects;

            public void Clear()
            {
                singleObject = null;

                if (objects != null)
                {
                    objects.Clear();
                    objects = null;
                }
            }

            public void Register(int index, UnityEngine.Object obj)
            {
                // Index -1 never touches the dictionary, so one reference can hold a single object
                // and indexed ones at the same time.
                if (index == -1)
                {
                    singleObject = obj;
                    return;
                }

                if (objects == null)
                {
                    objects = new Dictionary<int, UnityEngine.Object>();
                }

                // Registering an index again replaces its object.
                objects[index] = obj;
            }

            public void Unregister(int index)
            {
                // Clearing the single slot leaves this SceneRef in sceneReferences; only
                // UnregisterSceneReference removes it.
                if (index == -1)
                {
                    singleObject = null;
                    return;
                }

                if (objects == null)
                {
                    return;
                }

                objects.Remove(index);

                // Dropping the empty dictionary returns the state to one that never had indexed
                // objects.
                if (objects.Count == 0)
                {
                    objects = null;
                }
            }

            public bool TryFindObject(int index, out UnityEngine.Object result)
            {
                // Index -1 reports success even when nothing was registered there and then yields
                // null, so the result must be checked, not just the return value.
                if (index == -1)
                {
                    result = singleObject;
                    return true;
                }

                if (objects != null)
                {
                    // Any other index succeeds only if registered; a registered null object still
                    // counts as found.
                    return objects.TryGetValue(index, out result);
                }

                result = null;
                return false;
            }
        }

        /// <summary>
        /// 资源对象字典
        /// </summary>
        private static Dictionary<Guid, UnityEngine.Object> persistentObjects = new Dictionary<Guid, UnityEngine.Object>();

        /// <summary>
        /// 场景对象字典
        /// </summary>
        private static Dictionary<Guid, SceneRef> sceneReferences = new Dictionary<Guid, SceneRef>();

        /// <summary>
        /// 清除注册
        /// </summary>
        internal static void Clear()
        {
            persistentObjects.Clear();
            foreach (var sceneRef in sceneReferences)
            {
                sceneRef.Value.Clear();
            }

            sceneReferences.Clear();
        }

        /// <summary>
        /// 注册所有资源对象
        /// </summary>
        internal static void RegisterPersistantObjects(ReferenceDB.RefObject[] objects)
        {
            // new Guid throws on null or malformed text, which stops the loop and leaves earlier
            // items registered.
            for (int i = 0; i < objects.Length; i++)
            {
                Guid guid = new Guid(objects[i].guid);
                RegisterPersistantObject(guid, objects[i].obj);
            }
        }

        /// <summary>
        /// 注册资源对象
        /// </summary>
        internal static void RegisterPersistantObject(Guid objectGuid, UnityEngine.Object obj)
        {
            // Registering a Guid again points it at the newest object.
            persistentObjects[objectGuid] = obj;
        }

        /// <summary>
        /// The GUID a persistent object is registered under (the reverse of FindPersistentObject).
        /// </summary>
        internal static bool TryFindPersistentGuid(UnityEngine.Object obj, out Guid guid)
        {
            // Linear scan comparing with UnityEngine.Object's == operator. When several Guids hold
            // the same object, the first in dictionary enumeration order is returned; a miss sets
            // Guid.Empty.
            foreach (var pair in persistentObjects)
            {
                if (pair.Value == obj)
                {
                    guid = pair.Key;
                    return true;
                }
            }
            guid = Guid.Empty;
            return false;
        }

        /// <summary>
        /// 注册所有场景引用
        /// </summary>
        internal static void RegisterSceneObjects(ReferenceDB.RefObject[] objects)
        {
            // Same parsing and stop-on-error as RegisterPersistantObjects; each item's index
            // selects the single slot (-1) or an indexed slot.
            for (int i = 0; i < objects.Length; i++)
            {
                Guid guid = new Guid(objects[i].guid);
                RegisterSceneObject(guid, objects[i].index, objects[i].obj);
            }
        }

        /// <summary>
        /// 注册场景引用
        /// </summary>
        internal static void RegisterSceneObject(Guid refGuid, int index, UnityEngine.Object obj)
        {
            SceneRef sceneRef;
            // The SceneRef is created on the first registration for its Guid and reused by later
            // ones.
            if (!sceneReferences.TryGetValue(refGuid, out sceneRef))
            {
                sceneRef = new SceneRef();
                sceneReferences.Add(refGuid, sceneRef);
            }

            sceneRef.Register(index, obj);
        }

        /// <summary>
        /// 销毁对应的场景引用
        /// </summary>
        internal static void UnregisterSceneReference(Guid refGuid)
        {
            SceneRef sceneRef;
            if (sceneReferences.TryGetValue(refGuid, out sceneRef))
            {
                // After removal, every lookup under this Guid fails, index -1 included.
                sceneRef.Clear();
                sceneReferences.Remove(refGuid);
            }
        }

        /// <summary>
        /// 销毁对应的场景对象
        /// </summary>
        internal static void UnregisterSceneObject(Guid refGuid, int index)
        {
            SceneRef sceneRef;
            if (sceneReferences.TryGetValue(refGuid, out sceneRef))
            {
                // An unknown Guid is ignored, and the SceneRef stays even if this call empties it.
                sceneRef.Unregister(index);
            }
        }

        /// <summary>
        /// 通过 GUID 来查找一个资源对象
        /// </summary>
        /// <param name="guid">GUID 字符串</param>
        public static UnityEngine.Object FindPersistentObject(string guid)
        {
            return FindPersistentObject(new Guid(guid));
        }

        /// <summary>
        /// 通过 GUID 来查找一个资源对象
        /// </summary>
        /// <param name="guid">GUID 字符串</param>
        /// <param name="type">对象类型</param>
        public static UnityEngine.Object FindPersistentObject(string guid, Type type)
        {
            return FindPersistentObject(new Guid(guid), type);
        }

        /// <summary>
        /// 通过 GUID 来查找一个资源对象
        /// </summary>
        /// <param name="guid">资源 GUID</param>
        public static UnityEngine.Object FindPersistentObject(Guid guid)
        {
            UnityEngine.Object result;
            // A registered entry wins even when its object is null; the editor fallback runs only
            // for Guids that are not registered.
            if (persistentObjects.TryGetValue(guid, out result))
            {
                return result;
            }

            if (Application.isEditor)
            {
                return ScriptUtility.GetObjectByGUID(guid);
            }

            return null;
        }

        /// <summary>
        /// 通过 GUID 来查找一个资源对象
        /// </summary>
        /// <param name="guid">资源 GUID</param>
        /// <param name="type">对象类型</param>
        public static UnityEngine.Object FindPersistentObject(Guid guid, Type type)
        {
            UnityEngine.Object result;
            // The type reaches only the editor fallback; a registered object is returned whatever
            // its type.
            if (persistentObjects.TryGetValue(guid, out result))
            {
                return result;
            }

            if (Application.isEditor)
            {
                return ScriptUtility.GetObjectByGUID(guid, type);
            }

            return null;
        }

        /// <summary>
        /// 通过 GUID 来查找一个场景对象
        /// </summary>
        /// <param name="refGuid">引用 GUID 字符串</param>
        public static UnityEngine.Object FindSceneObject(string refGuid)
        {
            // Overloads without an index target the single-object slot, index -1.
            return FindSceneObject(new Guid(refGuid), -1);
        }

        /// <summary>
        /// 通过 GUID 来查找一个场景对象
        /// </summary>
        /// <param name="refGuid">引用 GUID 字符串</param>
        /// <param name="index">引用索引</param>
        public static UnityEngine.Object FindSceneObject(string refGuid, int index)
        {
            return FindSceneObject(new Guid(refGuid), index);
        }

        /// <summary>
        /// 通过 GUID 来查找一个场景对象
        /// </summary>
        /// <param name="refGuid">场景引用 GUID</param>
        public static UnityEngine.Object FindSceneObject(Guid refGuid)
        {
            return FindSceneObject(refGuid, -1);
        }

        /// <summary>
        /// 通过 GUID 来查找一个场景对象
        /// </summary>
        /// <param name="refGuid">场景引用 GUID</param>
        /// <param name="index">引用索引</param>
        public static UnityEngine.Object FindSceneObject(Guid refGuid, int index)
        {
            UnityEngine.Object result;
            if (TryFindSceneObject(refGuid, index, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// 通过 GUID 来查找一个场景对象
        /// </summary>
        /// <param name="refGuid">引用 GUID 字符串</param>
        public static bool TryFindSceneObject(string refGuid, out UnityEngine.Object result)
        {
            return TryFindSceneObject(refGuid, -1, out result);
        }

        /// <summary>
        /// 通过 GUID 来查找一个场景对象
        /// </summary>
        /// <param name="refGuid">引用 GUID 字符串</param>
        /// <param name="index">引用索引</param>
        public static bool TryFindSceneObject(string refGuid, int index, out UnityEngine.Object result)
        {
            return TryFindSceneObject(new Guid(refGuid), index, out result);
        }

        /// <summary>
        /// 通过 GUID 来查找一个场景对象
        /// </summary>
        /// <param name="refGuid">场景引用 GUID</param>
        public static bool TryFindSceneObject(Guid refGuid, out UnityEngine.Object result)
        {
            return TryFindSceneObject(refGuid, -1, out result);
        }

        /// <summary>
        /// 通过 GUID 来查找一个场景对象
        /// </summary>
        /// <param name="refGuid">场景引用 GUID</param>
        /// <param name="index">引用索引</param>
        public static bool TryFindSceneObject(Guid refGuid, int index, out UnityEngine.Object result)
        {
            SceneRef sceneRef;
            // An unknown reference Guid fails with a null result; a known one defers to
            // SceneRef.TryFindObject and its index -1 rule.
            if (sceneReferences.TryGetValue(refGuid, out sceneRef))
            {
                return sceneRef.TryFindObject(index, out result);
            }

            result = null;
            return false;
        }

        /// <summary>
        /// 通过 GUID 来查找一个资源对象
        /// </summary>
        /// <param name="guid">资源 GUID</param>
        /// <param name="result">返回结果</param>
        public static bool TryFindPersistentObject(string guid, out UnityEngine.Object result)
        {
            return TryFindPersistentObject(new Guid(guid), out result);
        }

        /// <summary>
        /// 通过 GUID 来查找一个资源对象
        /// </summary>
        /// <param name="guid">资源 GUID</param>
        /// <param name="type">类型</param>
        /// <param name="result">返回结果</param>
        public static bool TryFindPersistentObject(string guid, Type type, out UnityEngine.Object result)
        {
            return TryFindPersistentObject(new Guid(guid), type, out result);
        }

        /// <summary>
        /// 通过 GUID 来查找一个资源对象
        /// </summary>
        /// <param name="guid">资源 GUID</param>
        /// <param name="result">返回结果</param>
        public static bool TryFindPersistentObject(Guid guid, out UnityEngine.Object result)
        {
            if (persistentObjects.TryGetValue(guid, out result))
            {
                // Returning result uses UnityEngine.Object's implicit bool conversion, so a
                // registered entry gives true only when its object is neither null nor destroyed.
                // Otherwise it gives false with result still set, and the editor fallback is not
                // tried.
                return result;
            }

            if (Application.isEditor)
            {
                UnityEngine.Object obj = ScriptUtility.GetObjectByGUID(guid);
                // TryGetValue left result null on the miss, so only a non-null fallback object
                // turns it into a success.
                if (obj != null)
                {
                    result = obj;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 通过 GUID 来查找一个资源对象
        /// </summary>
        /// <param name="guid">资源 GUID</param>
        /// <param name="type">类型</param>
        /// <param name="result">返回结果</param>
        public static bool TryFindPersistentObject(Guid guid, Type type, out UnityEngine.Object result)
        {
            if (persistentObjects.TryGetValue(guid, out result))
            {
                // Same rules as the overload without a type; the type is used only by the editor
                // fallback.
                return result;
            }

            if (Application.isEditor)
            {
                UnityEngine.Object obj = ScriptUtility.GetObjectByGUID(guid, type);
                if (obj != null)
                {
                    result = obj;
                    return true;
                }
            }

            return false;
        }
    }
}
