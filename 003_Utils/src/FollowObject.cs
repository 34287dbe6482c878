/*
 * Each frame after Update, eases this object toward the target's position plus a fixed offset, and
 * toward a rotation built once at Start from Euler angles.
 */
using UnityEngine;

public class FollowObject : MonoBehaviour
{
    public Transform target;
    public Vector3 offset = new Vector3(0.0f, 7.5f, 0.0f);
    
    public Vector3 initialRotation;
    private Quaternion rotationAsQuaternion;

    [SerializeField] private float lerpSpeed = 20.0f;
    [SerializeField] private bool ignoreTimeScale = false;





    private void Start()
    {
        rotationAsQuaternion = Quaternion.Euler(initialRotation);
    }

    private void LateUpdate()
    {
        float deltaTime = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        
        // The lerp factor is deltaTime times lerpSpeed, which gives exponential easing. At 60 fps
        // with speed 20 the factor is about 0.33, and Lerp clamps any factor above 1 to an
        // immediate snap.
        transform.position = Vector3.Lerp(transform.position, target.position + offset, deltaTime * lerpSpeed);
        transform.rotation = Quaternion.Lerp(transform.rotation, rotationAsQuaternion, deltaTime * lerpSpeed);
    }
}
