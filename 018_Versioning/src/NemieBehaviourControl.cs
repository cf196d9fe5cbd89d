/*
 * Manages the behaviours running on a nemie: one current behaviour, set through SetBehaviour
 * (which also switches the nemie to the Behaviour state), plus any number of passive behaviours
 * registered separately. Leaving the Behaviour state aborts all of them and turns gravity off
 * unless the new state is Tossed. Collisions are passed to the current behaviour, whose answers
 * decide whether everything is aborted. Interactions are forwarded to a NemieSpecialInteraction
 * found in this object or its children.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NemieBehaviourControl : NemieStateBehaviour
{
    private NemieSpecialInteraction specialInteraction;
    private NemieBehaviour currentBehaviour;

    /// <summary>
    /// Passive behaviours can only be removed one at a time or all together through
    /// AbortBehaviours; duplicates are rejected when added.
    /// </summary>
    private List<NemieBehaviour> passiveBehaviours = new List<NemieBehaviour>();

    public NemieBehaviour CurrentBehaviour
    {
        get { return currentBehaviour; }
    }

    public bool IsWalkingBehaviour
    {
        // False when no behaviour is set.
        get { return (currentBehaviour != null ? currentBehaviour.IsOnGround : false); }
    }

    private NemieResetor resetor;

    void Start()
    {
        specialInteraction = GetComponentInChildren<NemieSpecialInteraction>();
        resetor = GetComponent<NemieResetor>();
    }

    protected override void OnStateChanged(NemieStates newState, NemieStates oldState)
    {
        // if we're not busy anymore, abort current behaviour (if any)
        if (oldState == NemieStates.Behaviour)
        {
            // Skips AbortBehaviours when nothing is running.
            if (currentBehaviour != null || (passiveBehaviours != null && passiveBehaviours.Count > 0))
            {
                AbortBehaviours();
            }

            // Going from Behaviour to Tossed leaves gravity as it is; every other exit from
            // Behaviour turns it off.
            if (newState != NemieStates.Tossed)
            {
                Parent.UseGravity = false;
            }
        }
    }

    public bool OnInteract()
    {
        // forward the interaction to the special interaction script, if available
        if (specialInteraction != null && specialInteraction.OnInteraction())
        {
            return true;
        }

        return false;
    }

    public bool OnCollided(GameObject other, Vector3 relativeVelocity, out bool enterBouncing)
    {
        // With no current behaviour the caller is told to bounce.
        enterBouncing = true;

        // forward the collision to any current behaviours
        if (currentBehaviour != null)
        {
            // A behaviour not aborted by collisions keeps running, and enterBouncing becomes
            // false. Otherwise nemie hits go to OnCollidedWith and other hits to OnCollided, and a
            // true answer aborts both current and passive behaviours. The method itself always
            // returns false; the result travels in enterBouncing.
            enterBouncing = currentBehaviour.AbortedByCollision;
            if (enterBouncing)
            {
                NemieControl nemie = other.GetComponent<NemieControl>();
                if (nemie != null)
                {
                    enterBouncing = currentBehaviour.OnCollidedWith(nemie, relativeVelocity);
                }
                else
                {
                    enterBouncing = currentBehaviour.OnCollided(other, relativeVelocity);
                }

                if (enterBouncing)
                {
                    AbortBehaviours();
                }
            }
        }

        return false;
    }

    public void AddPassiveBehaviour(NemieBehaviour behaviour)
    {
        if (!passiveBehaviours.Contains(behaviour))
        {
            passiveBehaviours.Add(behaviour);
        }
    }

    public void RemovePassiveBehaviour(NemieBehaviour behaviour)
    {
        passiveBehaviours.Remove(behaviour);
    }

    public void SetBehaviour(NemieBehaviour behaviour)
    {
        // A busy nemie rejects the new behaviour and aborts it, except when the nemie is in the
        // Holding state.
        if (Parent.IsBusyWithoutBehaviour && Parent.NemieState != NemieStates.Holding)
        {
            behaviour.Abort();
            Debug.LogWarning("Unable to set behaviour on busy nemie.");
            return;
        }

        if (currentBehaviour != null)
        {
            // The replaced behaviour is dropped without Abort being called on it.
            Debug.LogWarning("Nemie already has a behaviour active, replacing with new one! [existing: " + currentBehaviour.GetType().Name + "  new: " + behaviour.GetType().Name + "]", this);
        }

        currentBehaviour = behaviour;

        if (resetor != null)
        {
            resetor.SetReset(transform);
        }

        Parent.SetState(NemieStates.Behaviour);
    }

    public void ResetBehaviour()
    {
        if (currentBehaviour != null)
        {
            // Cleared without calling Abort on it, unlike AbortBehaviours.
            currentBehaviour = null;

            Parent.SetStateIfState(NemieStates.Reseting, NemieStates.Behaviour);
        }
        else
        {
            Debug.LogWarning("Nemie behaviour failed to reset, as no behaviour is set!", this);
        }
    }

    public void AbortBehaviours()
    {
        AbortBehaviours(true, true);
    }

    public void AbortBehaviours(bool current, bool passive)
    {
        if (current && currentBehaviour != null)
        {
            currentBehaviour.Abort();
            currentBehaviour = null;
        }

        if (passive && passiveBehaviours != null)
        {
            // Looping over a copy lets an Abort call RemovePassiveBehaviour or AddPassiveBehaviour
            // without disturbing the loop.
            NemieBehaviour[] copy = passiveBehaviours.ToArray();
            for (int i = 0;i < copy.Length; i++)
            {
                copy[i].Abort();
            }

            if (passiveBehaviours != null)
            {
                // Clearing after the loop also drops any behaviour added during the aborts.
                passiveBehaviours.Clear();
            }
        }
    }
}
