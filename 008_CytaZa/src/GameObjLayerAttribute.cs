using System;
using UnityEngine;


namespace CytaZa
{
    /// <summary>
    /// A string field will be converted to a drop down control for navigating and selecting GameObject layers.
    /// </summary>
    /// <remarks>
    /// String fields with no value will be assigned the "Default" layer name.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class GameObjLayerAttribute : Attribute
    {
        /// <summary>
        /// Attribute with no settings; the editor shows a layer drop-down, and an empty field takes
        /// "Default".
        /// </summary>
        public GameObjLayerAttribute()
        {
        }
    }
}
