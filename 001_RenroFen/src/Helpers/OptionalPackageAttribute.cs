using System;

namespace RenroFen.Helpers
{
    /// <summary>
    /// Optional package attribute: apply to platform class implementations which depend on an optional package.
    /// This attribute may be repeated.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public sealed class OptionalPackageAttribute : Attribute
    {
        /// <summary>
        /// The name is only stored here; whatever reads this attribute decides what a missing
        /// package means.
        /// </summary>
        readonly string packageName;

        public OptionalPackageAttribute(string packageName)
        {
            this.packageName = packageName;
        }

        public string PackageName
        {
            get { return packageName; }
        }
    }
}
