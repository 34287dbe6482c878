/*
 * Turns this object to face the target after Update, then adds offset to its rotation as Euler
 * degrees.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{
    [SerializeField]
    public Transform target;
    public Vector3 offset;

    void LateUpdate()
    {
        if (target == null)
        {
            return;
        }

        transform.LookAt(target);
        transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles + offset);
    }
}
