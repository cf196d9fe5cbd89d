using System;

namespace CalmCentral
{
    /// <summary>
    /// Used on a build-in static class that initializes a communication.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class CommunicationInitializerAttribute : Attribute {
    }
}
