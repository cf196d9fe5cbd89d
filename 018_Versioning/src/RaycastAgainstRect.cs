/*
 * A UI Graphic that adds no vertices and whose Raycast always returns true.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class RaycastAgainstRect : Graphic {
    public override bool Raycast(Vector2 sp, Camera eventCamera)
    {
        return true;
    }

    protected override void OnFillVBO(List<UIVertex> vbo)
    {
    }
}
