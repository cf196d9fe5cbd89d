/*
 * Mirrors the nemie's state onto four animator bools. Dragged and Collecting set IsDragged, Tossed
 * sets IsTossed, Walking sets WalkOnGround, Climbing sets CustomBool, and Flying, Behaviour and
 * Reseting clear all four. OnStateChanged is the hook for real state changes. FakeState lets other
 * code show a state's animation without changing the nemie's real state. Both paths record the
 * state they applied in usedState.
 */
using UnityEngine;

public class NemieAnimator : NemieStateBehaviour
{
    private const string DraggedAnimParam = "IsDragged";
    private const string TossedAnimParam = "IsTossed";

    private const string WalkGroundAnimParam = "WalkOnGround";

    private const string CustomBoolAnimParam = "CustomBool";
    private const string CustomTriggerAnimParam = "CustomTrigger";

    private Animator animator;
    /// <summary>
    /// The last state applied to the animator, real or faked. FakeState compares against it to skip
    /// repeats.
    /// </summary>
    private NemieStates usedState;

    void Start()
    {
        animator = GetComponentInChildren<Animator>();
    }

    protected override void OnStateChanged(NemieStates newState, NemieStates oldState)
    {
        // Recorded even when no Animator was found, so FakeState still compares correctly.
        usedState = newState;

        if (animator != null)
        {
            // Each listed case sets all four bools, so no flag from the previous state lingers.
            // States not listed leave the bools as they were.
            switch (newState)
            {
                case NemieStates.Climbing:
                    animator.SetBool(DraggedAnimParam, false);
                    animator.SetBool(TossedAnimParam, false);
                    animator.SetBool(WalkGroundAnimParam, false);
                    animator.SetBool(CustomBoolAnimParam, true);
                    break;

                // Collecting reuses the dragged pose.
                case NemieStates.Dragged:
                case NemieStates.Collecting:
                    animator.SetBool(DraggedAnimParam, true);
                    animator.SetBool(TossedAnimParam, false);
                    animator.SetBool(WalkGroundAnimParam, false);
                    animator.SetBool(CustomBoolAnimParam, false);
                    break;

                case NemieStates.Flying:
                case NemieStates.Behaviour:
                case NemieStates.Reseting:
                    animator.SetBool(DraggedAnimParam, false);
                    animator.SetBool(TossedAnimParam, false);
                    animator.SetBool(WalkGroundAnimParam, false);
                    animator.SetBool(CustomBoolAnimParam, false);
                    break;

                case NemieStates.Tossed:
                    animator.SetBool(DraggedAnimParam, false);
                    animator.SetBool(TossedAnimParam, true);
                    animator.SetBool(WalkGroundAnimParam, false);
                    animator.SetBool(CustomBoolAnimParam, false);
                    break;

                case NemieStates.Walking:
                    animator.SetBool(DraggedAnimParam, false);
                    animator.SetBool(TossedAnimParam, false);
                    animator.SetBool(WalkGroundAnimParam, true);
                    animator.SetBool(CustomBoolAnimParam, false);
                    break;
            }
        }
    }

    /// <summary>
    /// A faked state lasts until the next real or faked change. The oldState passed along is the
    /// last applied state, which can differ from the nemie's real state; for example, after
    /// FakeState(Tossed) while Walking, a real change reports Tossed as the old state.
    /// </summary>
    public void FakeState(NemieStates nemieState)
    {
        if (nemieState != usedState)
        {
            OnStateChanged(nemieState, usedState);
        }
    }
}
