/*
 * Declares twenty-six enum values named by single letters, A through Z.
 */
using UnityEngine;

public enum NemieTypes
{
    A,
    B,
    C,
    D,
    E,
    F,
    G,
    H,
    I,
    J,
    K,
    L,
    M,
    N,
    O,
    P,
    Q,
    R,
    S,
    T,
    U,
    V,
    W,
    X,
    Y,
    Z,
}
