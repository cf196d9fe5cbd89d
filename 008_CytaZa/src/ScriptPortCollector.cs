/*
 * Builds, for each node type, the list of fields that act as ports: fields marked ScriptPort or
 * ScriptProperty, and public fields of InputPort, OutputPort or TriggerPort type. Base classes are
 * collected first by recursion, so their ports lead the result, and each type's array is stored in
 * a static cache keyed by type handle.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Reflection;

namespace CytaZa
{
    /// <summary>
    /// 脚本端口收集器，新收集器
    /// </summary>
    public static class ScriptPortCollector
    {
        /// <summary>
        /// Entries are only ever added, and callers receive the cached array instances themselves.
        /// </summary>
        private static Dictionary<RuntimeTypeHandle, FieldInfo[]> cachedFields = new Dictionary<RuntimeTypeHandle, FieldInfo[]>();

        /// <summary>
        /// 搜集端口Field
        /// </summary>
        public static FieldInfo[] CollectPorts(Type nodeType)
        {
            FieldInfo[] ret;
            if (cachedFields.TryGetValue(nodeType.TypeHandle, out ret))
            {
                return ret;
            }

            List<FieldInfo> fields = new List<FieldInfo>();

            Type baseType = nodeType.BaseType;
            bool hasBaseType = false;
            // Recursion stops below object. A base with no ports leaves hasBaseType false, which
            // skips the duplicate check below.
            if (baseType != typeof(object))
            {
                FieldInfo[] baseFields = CollectPorts(baseType);
                if (baseFields != null && baseFields.Length > 0)
                {
                    fields.AddRange(baseFields);
                    hasBaseType = true;
                }
            }

            // GetFields on the derived type also returns public fields declared in base classes,
            // but not their private ones, so the check below drops repeats already taken from the
            // base. Example: base B declares public InputPort a and derived D adds OutputPort b; D
            // starts with B's [a], meets a again with DeclaringType B, skips it, and ends with [a,
            // b].
            ret = nodeType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            for (int i = 0; i < ret.Length; i++)
            {
                FieldInfo field = ret[i];

                object[] attributes = field.GetCustomAttributes(typeof(ScriptPortAttribute), true);
                object[] propertyAttr = field.GetCustomAttributes(typeof(ScriptPropertyAttribute), true);
                if (attributes.Length > 0 || propertyAttr.Length > 0 || IsUnmarkedPort(field))
                {
                    bool isDuplicated = false;

                    if (hasBaseType)
                    {
                        for (int j = 0; j < fields.Count; j++)
                        {
                            FieldInfo baseField = fields[j];
                            if (baseField.DeclaringType == field.DeclaringType && baseField.Name == field.Name)
                            {
                                isDuplicated = true;
                                break;
                            }
                        }
                    }

                    if (!isDuplicated)
                    {
                        fields.Add(field);
                    }
                }
            }

            ret = fields.ToArray();
            cachedFields.Add(nodeType.TypeHandle, ret);

            return ret;
        }

        /// <summary>
        /// A public port field without ScriptPort is a port too, named after its field.
        /// </summary>
        internal static bool IsUnmarkedPort(FieldInfo field)
        {
            return field.IsPublic && (typeof(InputPort).IsAssignableFrom(field.FieldType) ||
                typeof(OutputPort).IsAssignableFrom(field.FieldType) || typeof(TriggerPort).IsAssignableFrom(field.FieldType));
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ScriptPropertyAttribute : Attribute
    {
        public ScriptPropertyAttribute()
        { }
    }
}
#pragma warning restore 1591
