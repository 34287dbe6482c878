/*
 * An invisible UI Graphic that builds an empty mesh but reports every raycast reaching it as a
 * hit.
 */
using UnityEngine;
using UnityEngine.UI;

public class RectGraphic : Graphic
{
    public override bool Raycast(Vector2 sp, Camera eventCamera)
    {
        return true;
    }
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
