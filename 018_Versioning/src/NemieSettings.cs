/*
 * Serializable pair holding a rotation speed and a rotation force modifier.
 */
using System;

[Serializable]
public class NemieSettings
{
    public float rotationSpeed = 175.0f;
    public float rotationForceModifier = 3.0f;
}
