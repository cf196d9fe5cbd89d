/*
 * A bubble that is launched forward in Start, nudged each frame by a random force, and popped
 * (destroyed, with an optional sound and particle effect) in three cases: on interaction, on a
 * collision after popFromCollisionTime, or once automaticallyPopTime has passed.
 */
using UnityEngine;

public class FishBubble : InteractableObject
{
    public float initialForwardVelocity = 10.0f;
    public float popFromCollisionTime = 1.0f;
    public float automaticallyPopTime = 15.0f;
    public float randomForceAmount = 0.5f;
    public AudioClip popSound;
    public GameObject popParticleEffect;

    private float aliveTimer;

    public override bool OnBeginInteraction(Vector3 interactPos)
    {
        // Interaction always pops the bubble and reports the interaction as handled.
        Pop();

        return true;
    }

    protected void Start()
    {
        aliveTimer = 0.0f;

        // VelocityChange ignores mass, so the bubble starts at initialForwardVelocity along its
        // forward axis.
        rigidbody.AddForce(transform.forward * initialForwardVelocity, ForceMode.VelocityChange);
    }

    protected void Update()
    {
        aliveTimer += Time.deltaTime;

        if (aliveTimer >= automaticallyPopTime)
        {
            Pop();
        }

        Vector3 randomForce = Random.onUnitSphere * randomForceAmount;
        rigidbody.AddForce(randomForce, ForceMode.Force);
    }

    void OnCollisionEnter(Collision collision)
    {
        // Early collisions are ignored: with popFromCollisionTime 1.0, a bubble touching something
        // at 0.2 seconds survives.
        if (aliveTimer >= popFromCollisionTime)
        {
            Pop();
        }
    }

    private void Pop()
    {
        // Destroy takes effect after the current update loop, so transform.position below still
        // holds the bubble's position.
        Destroy(gameObject);

        if (popSound != null)
        {
            AudioSource.PlayClipAtPoint(popSound, transform.position);
        }

        if (popParticleEffect != null)
        {
            // The effect keeps the prefab's own rotation and takes only its position from the
            // bubble.
            Instantiate(popParticleEffect, transform.position, popParticleEffect.transform.rotation);
        }
    }
}
