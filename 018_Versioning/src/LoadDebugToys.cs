/*
 * At start, registers each serialized toy code as a debug toy of its ToyType and logs a warning
 * whenever DebugAPI.RegisterDebugToy returns false.
 */
using UnityEngine;
using Toys;

public class LoadDebugToys : MonoBehaviour {

    [System.Serializable]
    private class   ToyEntry
    {
        public ToyType  toyType;
        public int      toyCode;
    }

    [SerializeField]
    private ToyEntry[] toyEntries;

	// Use this for initialization
	void Start () 
    {   
        if ( toyEntries != null )
		{
			for ( int i = 0; i < toyEntries.Length; ++i )
			{
				// A negative toyCode wraps when cast to uint, e.g. -1 becomes 4294967295.
				if ( !DebugAPI.RegisterDebugToy(toyEntries[i].toyType, (uint)toyEntries[i].toyCode) )
				{
	                Debug.LogWarning( string.Format("Unable to register toy code [{0}] as a [{1}].", (uint)toyEntries[i].toyCode, toyEntries[i].toyType) );
				}
			}
		}
	}
}
