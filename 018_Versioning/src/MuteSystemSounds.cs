/*
 * Mutes the system sound while this component exists and unmutes it when the component is
 * destroyed.
 */
using UnityEngine;
using Analytics;

public class MuteSystemSounds : MonoBehaviour {

	// Use this for initialization
	void Awake () 
	{
		VolumeControl.MuteSystemSound();
	}
	
	void OnDestroy()
	{	
		VolumeControl.UnmuteSystemSound();
	}
}
