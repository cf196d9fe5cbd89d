using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace CalmCentral.Components
{
    /// <summary>
    /// Initializes the communication system from the Unity editor's point of view, allowing for GameObject
    /// communication within an object hierarchy or within one or more prefabs.
    /// </summary>
    [AddComponentMenu("Initializers/CalmCentral Communication Initializer")]
    public sealed class CommunicationInitializer : MonoBehaviour {
        /// <summary>
        /// Called upon when the object is awoken; initializes all communication objects that way via the 
        /// <see cref="Communicator"/> static class and subsequently destroys the given object.
        /// </summary>
        void Awake()
        {
            // Forces the Communicator static constructor at scene load, so initializer classes run
            // before any messaging. The runtime runs a class constructor at most once.
            try {
                // Call class initializer for Communicator
                RuntimeHelpers.RunClassConstructor(typeof(Communicator).TypeHandle);
            } catch (Exception exp) {
                Debug.LogException(exp);
            }

            // Removes only this component, not its GameObject.
            Destroy(this);
        }
    }
}
