/*
 * Reacts to collisions on a Nemie. Each collision plays a random bounce clip at a volume scaled by
 * impact speed. In the Flying, Walking, Climbing or Behaviour states, a hit of at least
 * minImpactVelocity on a collider tagged NemieBounce switches the Nemie to Tossed, with the impact
 * velocity and a random spin. If a behaviour control component is present, its OnCollided decides
 * whether that bounce happens. Colliders passed to IgnoreCollision are skipped until CollideWith
 * removes them, and FakeCollision sends a given velocity down the same path without a physics
 * contact.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(NemieControl), typeof(NemieResetor))]
public class NemieHitDetector : NemieStateBehaviour
{
    [SerializeField]
    private AudioClip[] bounceSounds;
    [SerializeField][Range(0.0f, 1.0f)]
    private float bounceVolume = 1.0f;

    [SerializeField]
    private bool detectCollisions = true;

    [SerializeField]
    private float minImpactVelocity = 5f;
    [SerializeField]
    private float impactRotationForce = 40f;

    private List<Collider> ignoreCollisionWith = new List<Collider>();

    private NemieResetor resetor;
    private NemieBehaviourControl behaviourControl;

    public bool DetectCollisions
    {
        get { return detectCollisions; }
        set { detectCollisions = value; }
    }

    private void Start()
    {
        resetor = GetComponent<NemieResetor>();
        behaviourControl = GetComponent<NemieBehaviourControl>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        OnCollision(collision.collider, collision.relativeVelocity);
    }

    protected override void OnStateChanged(NemieStates newState, NemieStates oldState)
    {
    }

    private void OnCollision(Collider collider, Vector3 relativeVelocity)
    {
        float magnitude = relativeVelocity.magnitude;

        // Volume reaches full at an impact speed of 15 and scales linearly below that: speed 6
        // gives 0.4, which is then multiplied by bounceVolume.
        float volume = Mathf.Clamp01(magnitude / 15f);
        PlayBounceSound(volume);

        switch (NemieState)
        {
            case NemieStates.Flying:
            case NemieStates.Walking:
            case NemieStates.Climbing:
            case NemieStates.Behaviour:
                {
                    // A null collider, which FakeCollision passes when no Nemie is given, never
                    // bounces, though the sound above has already played.
                    if (collider != null && detectCollisions && magnitude >= minImpactVelocity && collider.CompareTag("NemieBounce"))
                    {
                        // Ignore Nemie collisions
                        if (ignoreCollisionWith.Count <= 0 || !ignoreCollisionWith.Contains(collider))
                        {
                            if (behaviourControl != null)
                            {
                                bool bounce;
                                // The behaviour control can refuse the bounce through the out
                                // flag.
                                behaviourControl.OnCollided(collider.gameObject, relativeVelocity, out bounce);
                                if (bounce)
                                {
                                    EnterBouncing(relativeVelocity);
                                }
                            }
                            else
                            {
                                EnterBouncing(relativeVelocity);
                            }
                        }
                    }
                }
                break;
        }
    }

    private void PlayBounceSound(float volume)
    {
        if (bounceSounds != null && bounceSounds.Length > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so every index from 0 to
            // Length-1 can be picked.
            AudioClip bounceSound = bounceSounds.Length > 1 ? bounceSounds[Random.Range(0, bounceSounds.Length)] : bounceSounds[0];
            AudioSource.PlayClipAtPoint(bounceSound, rigidbody.position, bounceVolume * volume);
        }
    }

    private void EnterBouncing(Vector3 velocity)
    {
        // The reset target is stored before the state change, recording where the Nemie was when
        // the hit came, unless the parent reports busy.
        if (!Parent.IsBusy)
            resetor.SetReset(transform);

        Parent.SetState(NemieStates.Tossed);
        // The velocity is replaced by the impact velocity, not added to it.
        rigidbody.velocity = velocity;
        rigidbody.angularVelocity = Random.insideUnitSphere * impactRotationForce;
    }

    public void IgnoreCollision(Collider collider)
    {
        // Duplicates are never added, so one CollideWith call undoes any number of IgnoreCollision
        // calls for the same collider.
        if (!ignoreCollisionWith.Contains(collider))
        {
            ignoreCollisionWith.Add(collider);
        }
    }
    public void CollideWith(Collider collider)
    {
        ignoreCollisionWith.Remove(collider);
    }

    public void FakeCollision(NemieControl nemie, Vector3 force)
    {
        // The force is used as the relative velocity, so its magnitude sets both the sound volume
        // and whether minImpactVelocity is met.
        OnCollision(nemie != null ? nemie.collider : null, force);
    }
}
