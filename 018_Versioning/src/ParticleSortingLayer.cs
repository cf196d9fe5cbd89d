/*
 * At start, sets the particle renderer's sorting layer and order from the configured values, and
 * uses this object's own ParticleSystem if none is assigned.
 */
using UnityEngine;

public class ParticleSortingLayer : MonoBehaviour {
	
	public ParticleSystem ps;
	public string sortingLayerName = "Particles";
	public int sortingLayerOrder = 1;
	
	// Use this for initialization
	void Start () {
	
	if( ps == null)
	{
		ps = GetComponent<ParticleSystem>();
	}
	
	ps.renderer.sortingLayerName = sortingLayerName;
	ps.renderer.sortingOrder = sortingLayerOrder;

	}
}
