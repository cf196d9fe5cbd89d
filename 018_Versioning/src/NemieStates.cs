/*
 * Enumerates the states of a Nemie; Invalid is -1, so Flying is zero.
 */
using UnityEngine;
using RenroFen;

public enum NemieStates
{
    Invalid = -1,
    Flying,
    Holding,
    Dragged,
    Tossed,
    Walking,
    Climbing,
    Collecting,
    Behaviour,//Following behaviour
    Reseting,
    Despawning,
}
