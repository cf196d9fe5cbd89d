/*
 * Holds the offsets NemieOffset reads. Move offsets shift the visual transform, collision offsets
 * shift the sphere collider center, and bouncedOn supplies the radius and center used while a
 * bounce override is on.
 */
using UnityEngine;

public class NemieOffsetSettings : MonoBehaviour
{
    public Transform offsetTransform;
    public float groundMoveOffset = 1.0f;
    public float groundCollisionOffset = 0.5f;
    public float climbMoveOffset = 1.0f;
    public float climbCollisionOffset = 0.5f;

    public float draggedMoveOffset = 0.0f;
    public float tossedMoveOffset = 0.0f;

    public BouncedOnSettings bouncedOn;
    [System.Serializable]
    public class BouncedOnSettings
    {
        public bool enabled;
        public Vector3 collisionOffset;
        public float collisionRadius;
    }
}
