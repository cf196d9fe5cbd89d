// Stand-in for the engine's Instantiate: copies an object, or a GameObject with its children and
// components, pointing references inside the copied hierarchy at their copies.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CopyAsset(original);
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map) CopyFields(pair.Key, pair.Value, map);
            if (copy.activeSelf) Lifecycle.ActiveChanged(copy, true);
            return original is GameObject ? copy : map[original];
        }

        static Object CopyAsset(Object original)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            bool rect = source.transform is RectTransform;
            GameObject copy = rect ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            copy.activeSelfValue = source.activeSelf;
            copy.tag = source.tag; copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            Transform t = source.transform, ct = copy.transform;
            // Local values go onto an unparented copy, so a copy of a child lands at its local
            // pose read as world, unlike Unity, which keeps the original's world position and
            // rotation.
            ct.localPosition = t.localPosition; ct.localRotation = t.localRotation; ct.localScale = t.localScale;
            foreach (Transform child in t.Children())
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(ct, false);
            }
            return copy;
        }

        /// <summary>
        /// Copies every instance field, private and unserialized ones too, where Unity's
        /// Instantiate copies only serialized fields and leaves the rest at their defaults.
        /// </summary>
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            if (from is GameObject || from is Transform) return;
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == "go" || f.Name == "awoken" || f.Name == "started" || f.IsInitOnly) continue;
                    object v = f.GetValue(from);
                    if (v is Object o && map.TryGetValue(o, out Object mapped)) v = mapped;
                    else if (v is Events.UnityEventBase e) v = e.CopyFor(t => !ReferenceEquals(t, null) && map.TryGetValue(t, out Object m) ? m : t);
                    f.SetValue(to, v);
                }
        }
    }
}
