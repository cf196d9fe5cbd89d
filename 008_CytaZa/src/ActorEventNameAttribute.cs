using System;
using UnityEngine;


namespace CytaZa
{
    /// <summary>
    /// A string field will be converted to a drop down control with all the available action names.
    /// </summary>
    /// <remarks>
    /// String fields with no value will be assigned the first action name in the list of actors.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActorEventNameAttribute : Attribute
    {
        /// <summary>
        /// Attribute with no settings; the editor shows a drop-down of action names, and an empty
        /// field takes the first name.
        /// </summary>
        public ActorEventNameAttribute()
        {
        }
    }
}
