using System;
using UnityEngine;


namespace CytaZa
{
    /// <summary>
    /// A ScriptVariable field will only allow variables that are "writeable", where read-only variables will be unavailable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WriteableVarOnlyAttribute : Attribute
    {
        /// <summary>
        /// Attribute with no settings; the editor leaves read-only variables, such as most globals,
        /// off the choices.
        /// </summary>
        public WriteableVarOnlyAttribute()
        {
        }
    }
}
