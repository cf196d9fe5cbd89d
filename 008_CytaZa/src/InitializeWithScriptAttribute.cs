/*
 * Class-level marker attribute with no data; any effect comes from code that checks for it.
 */
using System;


namespace CytaZa
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InitializeWithScriptAttribute : Attribute
    {
        public InitializeWithScriptAttribute()
        {
        }
    }
}
