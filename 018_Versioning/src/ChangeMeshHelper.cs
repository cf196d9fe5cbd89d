/*
 * Temporarily changes how an object looks. It either swaps the mesh and materials on a
 * SkinnedMeshRenderer in this object or its children (falling back to this object's MeshFilter and
 * renderer), or, with objectDrivenChange set, it toggles between two GameObjects. ChangeMesh
 * stores the originals and sets changed, and ResetMesh puts them back and clears it. When
 * autoReset is on, Update calls ResetMesh after autoResetTime. Because of the changed flag, a
 * second ChangeMesh before a reset does nothing, so the stored originals are never overwritten by
 * the replacement.
 */
using UnityEngine;

public class ChangeMeshHelper : MonoBehaviour
{
    private Mesh originalMesh;
    private Material[] originalMaterials;

    public Mesh replaceMesh;
    public Material[] replaceMaterials;
    public AudioClip changeSound;
    public bool autoReset;
    public float autoResetTime = 3.0f;

    public bool objectDrivenChange;
    public GameObject changedObject;
    public GameObject standardObject;

    private bool changed;
    private float resetTimer;

    public void ChangeMesh()
    {
        if (changed)
        {
            return;
        }

        if (!objectDrivenChange)
        {
            SkinnedMeshRenderer skinMesh = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
            MeshFilter meshFilter = null;

            // The skinned renderer is preferred, and the MeshFilter path is tried only when none
            // is found. With no renderer or MeshFilter the call returns early and changed stays
            // false.
            if (skinMesh == null)
            {
                if (renderer == null)
                {
                    return;
                }

                meshFilter = gameObject.GetComponent<MeshFilter>();
                if (meshFilter == null)
                {
                    return;
                }
            }

            // Restarts the auto-reset countdown for the mesh-swapping path.
            resetTimer = 0.0f;

            if (skinMesh != null)
            {
                originalMesh = skinMesh.sharedMesh;
                originalMaterials = skinMesh.sharedMaterials;

                skinMesh.sharedMesh = replaceMesh;
                skinMesh.sharedMaterials = replaceMaterials;
            }
            else
            {
                // Reading meshFilter.mesh and renderer.materials gives this object its own
                // instances, so the swap leaves other objects that share the same assets
                // untouched.
                originalMesh = meshFilter.mesh;
                originalMaterials = renderer.materials;

                meshFilter.mesh = replaceMesh;
                renderer.materials = replaceMaterials;
            }
        }
        else
        {
            // Object-driven mode only hides standardObject and shows changedObject, so both must
            // be assigned.
            standardObject.SetActive(false);
            changedObject.SetActive(true);
        }

        if (changeSound != null)
        {
            // PlayClipAtPoint plays the clip at a world position, independent of this object's own
            // audio.
            AudioSource.PlayClipAtPoint(changeSound, transform.position);
        }

        changed = true;
    }

    public void ResetMesh()
    {
        if (!changed)
        {
            return;
        }

        if (!objectDrivenChange)
        {
            // Looks the renderers up again with the same preference. If they are gone, the call
            // returns and changed stays true.
            SkinnedMeshRenderer skinMesh = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
            MeshFilter meshFilter = null;

            if (skinMesh == null)
            {
                if (renderer == null)
                {
                    return;
                }

                meshFilter = gameObject.GetComponent<MeshFilter>();
                if (meshFilter == null)
                {
                    return;
                }
            }

            if (skinMesh != null)
            {
                skinMesh.sharedMesh = originalMesh;
                skinMesh.sharedMaterials = originalMaterials;
            }
            else
            {
                meshFilter.mesh = originalMesh;
                renderer.materials = originalMaterials;
            }
        }
        else
        {
            standardObject.SetActive(true);
            changedObject.SetActive(false);
        }

        changed = false;
    }

    void Update()
    {
        if (autoReset && changed)
        {
            // Uses scaled time, so the auto reset does not advance while Time.timeScale is 0.
            resetTimer += Time.deltaTime;
            if (resetTimer >= autoResetTime)
            {
                // Subtracting keeps the overshoot: with autoResetTime 3 and a timer of 3.02, 0.02
                // remains.
                resetTimer -= autoResetTime;

                ResetMesh();
            }
        }
    }
}
