using System;
using UnityEngine;


namespace CytaZa
{
    /// <summary>
    /// An Enum field will be shows as mask of flags instead of a drop down selection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EnumMaskAttribute : Attribute
    {
        /// <summary>
        /// Attribute with no settings; the editor shows a flags mask instead of a single choice.
        /// </summary>
        public EnumMaskAttribute()
        {
        }
    }
}
