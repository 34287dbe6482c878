using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Laser pointer that moves in screen space
/// </summary>
public class ToyInteractionLaserPointer : ToyInteraction
{
    [SerializeField] private Transform laser;
    [SerializeField] private Transform kittySpawnPoint;
    [SerializeField] private float laserClampRadius;
    private NavMeshAgent kittyNavMeshAgent;

    /// <summary>
    /// Configures the object, adding the kitty and adjusting the laser position
    /// </summary>
    /// <param name="attributes">kitty attributes</param>
    public override void Configure(CustomKittyAttributes attributes)
    {
        // Moves the camera first, because Update casts screen rays from Camera.main.
        base.Configure(attributes);
        TorvaRa.MKLog.Log("CONFIGURING LASER POINTER", null);

        // A common cat is built from its parts; any other cat has its own rig (as in the house), played here without
        // the scripts that act in the house.
        var kittyGo = attributes.rarity == KittyController.Rarity.Common ? KittyGenerator.Instance.LoadKitty(attributes, true) : KittyGenerator.Instance.LoadKittyRig(attributes);
        Destroy(kittyGo.GetComponent<KittyController>());
        Destroy(kittyGo.GetComponent<DragKitty>());
        kittyGo.transform.position = kittySpawnPoint.position;
        kittyNavMeshAgent = kittyGo.GetComponent<NavMeshAgent>();
        kittyNavMeshAgent.angularSpeed = 500f;
        kittyNavMeshAgent.speed = 2;
        kittyNavMeshAgent.autoBraking = true;
        // Disabling and re-enabling the agent makes it re-attach to the NavMesh at the position
        // just set.
        kittyNavMeshAgent.enabled = false;
        kittyNavMeshAgent.enabled = true;

        // Set last so Update ignores input until the kitty and agent exist.
        configured = true;
    }

    void Update()
    {
        if (!configured)
            return;

        if (Input.GetMouseButton(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Only Floor-layer hits within 50 units move the laser.
            if (Physics.Raycast(ray, out RaycastHit hit, 50.0f,
                LayerMask.GetMask(Utils.LayerMasks.Floor)))
            {
                //clamp position of the top with a radius
                Vector3 newLaserPosition = new Vector3(hit.point.x, laser.transform.position.y, hit.point.z);
                float maxLaserRadius = laserClampRadius;
                Vector3 handleCenter =
                    transform.localPosition;

                float dist = Vector3.Distance(newLaserPosition, handleCenter);
                // Points beyond the radius are pulled back along the same direction. With radius
                // 2, a point 5 units away is scaled by 2/5 onto the circle.
                if (dist > maxLaserRadius)
                {
                    Vector3 delta = newLaserPosition - handleCenter;
                    delta = delta * (maxLaserRadius / dist);
                    newLaserPosition = handleCenter + delta;
                }

                TorvaRa.MKLog.Log("Hit: " + hit.point, null);
                // Easing by deltaTime*10 covers about a sixth of the gap per frame at 60 fps.
                laser.transform.position = Vector3.Lerp(laser.transform.position,
                    newLaserPosition,
                    Time.deltaTime * 10f);
                // The kitty chases the eased laser position, not the raw hit point.
                kittyNavMeshAgent.SetDestination(laser.transform.position);
            }
        }
    }
}
