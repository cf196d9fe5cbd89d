/*
 * A field attribute that narrows which Types a Type field offers, using optional rules for enums
 * only, arrays, and subclasses of one base type. The settings are plain properties, and TypeMatch
 * applies each rule as a rejection test.
 */
using System;
using UnityEngine;


namespace CytaZa
{
    /// <summary>
    /// A Type field will filter the available Types based on the specified flags.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TypeFilterAttribute : Attribute
    {
        private bool onlyEnums = false;
        private bool allowArrayTypes = true;

        /// <summary>
        /// When null, no subclass rule is applied.
        /// </summary>
        private Type subclassOfType = null;
        private bool includeSubclassType = false;


        public bool OnlyEnums               { get { return onlyEnums; } set { onlyEnums = value; } }
        public bool AllowArrayTypes         { get { return allowArrayTypes; } set { allowArrayTypes = value; } }
        public Type SubclassType            { get { return subclassOfType; } set { subclassOfType = value; } }
        public bool IncludeSubclassType     { get { return includeSubclassType; } set { includeSubclassType = value; } }


        public TypeFilterAttribute()
        {
        }

        /// <summary>
        /// A type passes unless a rule rejects it. With SubclassType set, only strict subclasses
        /// pass, plus the type itself when IncludeSubclassType is true. For example, with
        /// SubclassType Component, Transform passes, while Component itself needs
        /// IncludeSubclassType.
        /// </summary>
        public bool TypeMatch(Type type)
        {
            if (onlyEnums && !type.IsEnum)
                return false;

            if (!allowArrayTypes && type.IsArray)
                return false;

            if (subclassOfType != null)
            {
                if (!type.IsSubclassOf(subclassOfType))
                {
                    if (!includeSubclassType)
                    {
                        return false;
                    }

                    if (!type.TypeHandle.Equals(subclassOfType.TypeHandle))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
