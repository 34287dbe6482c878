using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves with the camera and hides the walls in front of it: walls hit by rays cast forward up to
/// ProjectionDistance, from here and from SphereRadius to either side, have their renderers turned
/// off until no ray hits them.
/// </summary>
public class HideWalls : MonoBehaviour
{
    public float SphereRadius { get; set; }
    public float ProjectionDistance { get; set; }

    private List<Renderer> hiddenWalls = new List<Renderer>();

    void LateUpdate()
    {
        var walls = new List<Renderer>();
        int wallMask = LayerMask.GetMask(Utils.LayerMasks.Wall);
        for (int side = -1; side <= 1; side++)
        {
            Ray ray = new Ray(transform.position + transform.rotation * Vector3.left * (side * SphereRadius), transform.forward);
            foreach (RaycastHit hit in Physics.RaycastAll(ray, ProjectionDistance, wallMask))
            {
                walls.AddRange(hit.collider.GetComponentsInChildren<Renderer>());
            }
        }

        foreach (Renderer wall in hiddenWalls)
        {
            if (wall != null && !walls.Contains(wall))
                wall.enabled = true;
        }
        foreach (Renderer wall in walls)
        {
            wall.enabled = false;
        }
        hiddenWalls = walls;
    }
}
