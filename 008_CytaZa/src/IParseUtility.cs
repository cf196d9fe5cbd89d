using System;
using UnityEngine;

namespace CytaZa
{
    /// <summary>
    /// Implement this on a class to enable serialize / deserialization to function with a custom retrieval system.
    /// The main example of this is scene references, that need the UnityEditor to find, since during the game this would
    /// don't work until we find a good polyfill implementation for this method.
    /// </summary>
    public interface IParseUtility
    {
        /// <summary>
        /// Finds an object that is in the scene/prefab based on the 'index'. Index is saved in the .json file.
        /// We did it this way to prevent O(n) complexity in logical steps.
        /// If we have to do O(n^2) once it's not a big deal since we are caching the values in RuntimeParser.
        /// Assigning raw .json variable GUIDS gives us this structure.
        /// </summary>
        UnityEngine.Object FindObjectByIndex(int index);
    }
}
