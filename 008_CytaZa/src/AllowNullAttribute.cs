using System;


namespace CytaZa
{
    /// <summary>
    /// Allow UnityEngine.Object fields to be left empty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class AllowNullAttribute : Attribute
    {
        /// <summary>
        /// Attribute with no settings; the editor lets a marked field stay empty.
        /// </summary>
        public AllowNullAttribute()
        {
        }
    }
}
