/*
 * Field attribute recording which kind of reflected member a port targets, the BindingFlags used
 * to look it up, and whether the port may read and write that member. All four values are fixed at
 * construction and exposed through read-only properties.
 */
using System;
using System.Reflection;


namespace CytaZa
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReflectionPortAttribute : Attribute
    {
        private readonly ReflectionPortTypes portType;
        private readonly BindingFlags bindingFlags;
        private readonly bool readAccess;
        private readonly bool writeAccess;


        public ReflectionPortTypes PortType => portType;
        public BindingFlags BindingFlags => bindingFlags;
        public bool ReadAccess => readAccess;
        public bool WriteAccess => writeAccess;


        /// <summary>
        /// This shorter form defaults to read-only access: read is true and write is false.
        /// </summary>
        public ReflectionPortAttribute(ReflectionPortTypes portType, BindingFlags bindingFlags)
        {
            this.portType = portType;
            this.bindingFlags = bindingFlags;
            this.readAccess = true;
            this.writeAccess = false;
        }

        public ReflectionPortAttribute(ReflectionPortTypes portType, BindingFlags bindingFlags, bool readAccess, bool writeAccess)
        {
            this.portType = portType;
            this.bindingFlags = bindingFlags;
            this.readAccess = readAccess;
            this.writeAccess = writeAccess;
        }
    }
}
