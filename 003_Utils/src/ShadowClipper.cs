/*
 * Each frame raycasts up to 10 units along the projector's forward direction, skipping its ignored
 * layers. It then narrows the clip planes to 0.02 units either side of the hit.
 */
using UnityEngine;

public class ShadowClipper : MonoBehaviour
{
    [SerializeField]
    private Projector shadowProjector;
    private Ray ray;
    private RaycastHit hit;
    private float dist;
    private float shadowDistanceTolerance = 0.02f;


    void Start()
    {
        if (shadowProjector == null)
        {
            shadowProjector = transform.GetComponentInChildren<Projector>();
        }
    }

    void Update()
    {
        if(shadowProjector == null)
        {
            return;
        }
        ray = new Ray(shadowProjector.transform.position, shadowProjector.transform.forward);
        Debug.DrawRay(ray.origin, ray.direction);
        // With no hit, the clip planes keep their last values.
        if (Physics.Raycast(ray, out hit, 10f, ~shadowProjector.ignoreLayers))
        {
            dist = hit.distance;
            // A hit nearer than 0.02 holds the near plane at zero.
            shadowProjector.nearClipPlane = Mathf.Max(dist - shadowDistanceTolerance, 0);
            shadowProjector.farClipPlane = dist + shadowDistanceTolerance;
        }
    }
}
