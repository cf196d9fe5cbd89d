using System;
using System.Collections.Generic;
using System.Reflection;

namespace CytaZa
{
    /// <summary>
    /// Extension methods to help with reflection.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Per target type cache: canCastTo lists source types known to convert into it, cantCastTo
        /// lists known failures.
        /// </summary>
        private class TypeInfo
        {
            public List<Type> canCastTo;
            public List<Type> cantCastTo;

            public TypeInfo()
            {
                canCastTo = new List<Type>();
                cantCastTo = new List<Type>();
            }

            public TypeInfo(IEnumerable<Type> canCastTo)
            {
                this.canCastTo = new List<Type>(canCastTo);
                this.cantCastTo = new List<Type>();
            }
        }

        /// <summary>
        /// Keyed by the target type; it starts seeded with primitive widening and grows with every
        /// lookup, and nothing guards it against use from several threads.
        /// </summary>
        private static Dictionary<Type, TypeInfo> typeInfos;

        static TypeExtensions()
        {
            //Add generic casting methods for primitives.
            //These are needed due to the fact .NET apparently doesn't have a way
            //to search for implicit conversions for primitive types.
            typeInfos = new Dictionary<Type, TypeInfo>()
            {
                { typeof(Decimal), new TypeInfo(new Type[] { typeof(SByte), typeof(Byte), typeof(Int16), typeof(UInt16), typeof(Int32), typeof(UInt32), typeof(Int64), typeof(UInt64), typeof(Char) }) },
                { typeof(Double), new TypeInfo(new Type[] { typeof(SByte), typeof(Byte), typeof(Int16), typeof(UInt16), typeof(Int32), typeof(UInt32), typeof(Int64), typeof(UInt64), typeof(Char), typeof(Single) }) },
                { typeof(Single), new TypeInfo(new Type[] { typeof(SByte), typeof(Byte), typeof(Int16), typeof(UInt16), typeof(Int32), typeof(UInt32), typeof(Int64), typeof(UInt64), typeof(Char), typeof(Single) }) },
                { typeof(UInt64), new TypeInfo(new Type[] { typeof(Byte), typeof(UInt16), typeof(UInt32), typeof(Char) }) },
                { typeof(Int64), new TypeInfo(new Type[] { typeof(SByte), typeof(Byte), typeof(Int16), typeof(UInt16), typeof(Int32), typeof(UInt32), typeof(Char) }) },
                { typeof(UInt32), new TypeInfo(new Type[] { typeof(Byte), typeof(UInt16), typeof(Char) }) },
                { typeof(Int32), new TypeInfo(new Type[] { typeof(SByte), typeof(Byte), typeof(Int16), typeof(UInt16), typeof(Char) }) },
                { typeof(UInt16), new TypeInfo(new Type[] { typeof(Byte), typeof(Char) }) },
                { typeof(Int16), new TypeInfo(new Type[] { typeof(Byte) }) },
            };
        }

        /// <summary>
        /// Returns whether the type is castable to another.
        /// A naive version of this method might just use .IsAssignableFrom,
        /// but this will fail in the cases where implict/explicit casting by
        /// conversion operators.
        /// </summary>
        public static bool IsCastableTo(this Type from, Type to)
        {
            TypeInfo typeInfo;

            // A cached answer is returned before any reflection; the first lookup for a new target
            // adds an empty entry.
            if (typeInfos.TryGetValue(to, out typeInfo))
            {
                if (typeInfo.canCastTo.Contains(from))
                    return true;
                if (typeInfo.cantCastTo.Contains(from))
                    return false;
            }
            else
            {
                typeInfo = new TypeInfo();
                typeInfos.Add(to, typeInfo);
            }

            if (to.IsAssignableFrom(from))
            {
                typeInfo.canCastTo.Add(from);
                return true;
            }

            // Conversion operators can be declared on either the source or the target type, so
            // both are scanned for op_Implicit or op_Explicit that return 'to' and take exactly
            // 'from'.
            foreach (MethodInfo method in from.GetMethods(BindingFlags.Static | BindingFlags.Public))
            {
                if (method.ReturnType.TypeHandle.Equals(to.TypeHandle))
                {
                    if (method.Name == "op_Implicit" || method.Name == "op_Explicit")
                    {
                        ParameterInfo[] parameters = method.GetParameters();
                        if (parameters.Length != 1)
                            break; //Should never happen, but for the sake of being reliable
                        if (!parameters[0].ParameterType.TypeHandle.Equals(from.TypeHandle))
                            continue;
                        typeInfo.canCastTo.Add(from);
                        return true;
                    }
                }
            }

            foreach (MethodInfo method in to.GetMethods(BindingFlags.Static | BindingFlags.Public))
            {
                if (method.ReturnType.TypeHandle.Equals(to.TypeHandle))
                {
                    if (method.Name == "op_Implicit" || method.Name == "op_Explicit")
                    {
                        ParameterInfo[] parameters = method.GetParameters();
                        if (parameters.Length != 1)
                            break; //Should never happen
                        if (!parameters[0].ParameterType.TypeHandle.Equals(from.TypeHandle))
                            continue;
                        typeInfo.canCastTo.Add(from);
                        return true;
                    }
                }
            }

            // The negative result is cached too, so repeated failing lookups skip the reflection
            // scan.
            typeInfo.cantCastTo.Add(from);
            return false;
        }

        /// <summary>
        /// Returns a default value if the type is a value type, otherwise it just provides null.
        /// Strings (still a reference type) in this case will be null.
        /// </summary>
        public static object GetDefaultValue(this Type type)
        {
            // For value types this gives the zeroed instance, e.g. 0 for int; a null type gives
            // null.
            if (type != null && type.IsValueType)
                return Activator.CreateInstance(type);
            else
                return null; //Reference type, act like default(T)
        }
    }
}
