using System;


namespace CytaZa
{
    /// <summary>
    /// Allows only numbers (int and float) above zero in a script port.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class AllowOnlyPositiveAttribute : Attribute
    {
        public readonly bool allowZero;


        /// <summary>
        /// Zero is allowed unless the other constructor is given false.
        /// </summary>
        public AllowOnlyPositiveAttribute()
        {
            allowZero = true;
        }

        public AllowOnlyPositiveAttribute(bool allowZero)
        {
            this.allowZero = allowZero;
        }
    }
}
