/*
 * Also running in edit mode, this script resets the object's local transform to identity without
 * moving its children. Each child is moved to the grandparent, the transform is reset, the
 * children are reattached, and then the component removes itself.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ResetTransformZero : MonoBehaviour {

	// Use this for initialization
	void Start () 
    {
        List<Transform>     children = new List<Transform>();
        // Child 0 is taken each time because reparenting a child lowers childCount.
        while ( transform.childCount > 0 )
        {
            Transform child = transform.GetChild(0);
            children.Add(child);
            child.parent = transform.parent;
        }

        transform.localPosition   = Vector3.zero;
        transform.localRotation   = Quaternion.identity;
        transform.localScale      = Vector3.one;

        for ( int i = 0; i < children.Count; ++i )
        {
            children[i].parent = transform;
        }

        DestroyImmediate(this);
	}
}
