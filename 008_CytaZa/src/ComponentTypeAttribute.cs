using System;
using UnityEngine;


namespace CytaZa
{
    /// <summary>
    /// A string field will be converted to a drop down control with all Types that inherits from UnityEngine.Component.
    /// </summary>
    /// <remarks>
    /// String fields with no value will be assigned the first class name of all available components.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ComponentTypeAttribute : Attribute
    {
        /// <summary>
        /// Attribute with no settings; the editor lists Component types, and an empty field takes
        /// the first class name.
        /// </summary>
        public ComponentTypeAttribute()
        {
        }
    }
}
