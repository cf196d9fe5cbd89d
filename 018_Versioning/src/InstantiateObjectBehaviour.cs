/*
 * A nemie behaviour that spawns instantiateCount copies of a prefab in front of its nemie, one
 * every instantiateCooldown seconds, with an optional sound, particles, animator trigger and push
 * on the spawner. The group Initialize overload sets the active time to instantiateCount *
 * instantiateCooldown and delegates to the pair overload, which resets the counters.
 * UpdateBehaviour then does the spawning as its timer runs down.
 */
using UnityEngine;

public class InstantiateObjectBehaviour : NemieBehaviour
{
    public GameObject instantiatePrefab;
    public int instantiateCount;
    public float instantiateCooldown;
    public AudioClip instantiateSound;
    public ParticleSystem instantiateParticles;
    public string instantiateAnimationTriggerName;
    public bool applyForceToSpawner;
    public float forwardOffset = 0.5f;

    private int instantiatedCount;
    private float instantiateTimer;
    private Animator animator;

    /// <summary>
    /// No second nemie is needed, so the group overload passes null as the other nemie.
    /// </summary>
    protected override bool RequireOtherNemie
    {
        get { return false; }
    }

    public override void Initialize(NemieControl nemie, NemieControl[] nemies)
    {
        // For example, 3 spawns with a cooldown of 0.5 give 1.5 seconds of active time, with
        // spawns at 0, 0.5 and 1.0 seconds.
        Initialize(nemie, null, instantiateCount * instantiateCooldown);
    }
    
    public override void Initialize(NemieControl me, NemieControl other, float activeTime)
    {
        base.Initialize(me, other, activeTime);
        
        animator = me.GetComponentInChildren<Animator>();
        // Starting the timer at zero makes the first spawn happen on the first update.
        instantiateTimer = 0.0f;
        instantiatedCount = 0;
    }

    protected override void UpdateBehaviour(float dt)
    {
        instantiateTimer -= dt;
        if (instantiatedCount < instantiateCount && instantiateTimer <= 0.0f)
        {
            // Adding the cooldown instead of assigning it keeps the spacing steady when a frame
            // overshoots.
            instantiateTimer += instantiateCooldown;

            InstantiateObject();
            DoInstantiateSound();
            DoInstantiateParticles();

            if (applyForceToSpawner)
            {
                // An explosion of force 5 and radius 1.5, centred forwardOffset in front, pushes
                // the nemie's rigidbody away from the spawn point.
                me.rigidbody.AddExplosionForce(5.0f, transform.position + transform.forward * forwardOffset, 1.5f);
            }

            // An empty trigger name skips the animator trigger.
            if (animator != null && instantiateAnimationTriggerName.Length > 0)
            {
                animator.SetTrigger(instantiateAnimationTriggerName);
            }

            ++instantiatedCount;
        }
    }

    public override void Abort()
    {
        base.Abort();
    }

    private void InstantiateObject()
    {
        // The position is the nemie's position offset along this component's forward axis, and the
        // rotation is the nemie's.
        Instantiate(instantiatePrefab, me.transform.position + transform.forward * forwardOffset, me.transform.rotation);
    }

    private void DoInstantiateSound()
    {
        if (instantiateSound != null)
        {
            AudioSource.PlayClipAtPoint(instantiateSound, me.transform.position);
        }
    }

    private void DoInstantiateParticles()
    {
        if (instantiateParticles != null)
        {
            instantiateParticles.Play(true);
        }
    }
}
