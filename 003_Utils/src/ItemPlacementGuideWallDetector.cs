/*
 * Counts the wall-layer colliders overlapping this trigger, so TouchingWall stays true until every
 * one of them has exited; each detector covers one configured side.
 */
using UnityEngine;

public class ItemPlacementGuideWallDetector : MonoBehaviour
{
    public enum DetectionDirections
    {
        Front,
        Back,
        Left,
        Right
    }
    [SerializeField] private DetectionDirections detectionDirection;

    public DetectionDirections DetectionDirection { get { return detectionDirection; } }

    /// <summary>
    /// A count rather than a flag, because the trigger can overlap several wall colliders at once.
    /// </summary>
    private int collisionCount = 0;
    public bool TouchingWall { get { return collisionCount > 0; } }
    
    private void OnTriggerEnter(Collider collider)
    {
            if(collider.gameObject.layer == LayerMask.NameToLayer(Utils.LayerMasks.Wall))
            {
                TorvaRa.MKLog.Log("Touching Wall on the " + detectionDirection.ToString());

                collisionCount++;
            }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer(Utils.LayerMasks.Wall))
        {
            collisionCount--;
        }
    }
}
