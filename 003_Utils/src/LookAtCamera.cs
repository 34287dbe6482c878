/*
 * Keeps the object turned toward the main camera every frame, with its local -Z axis facing the
 * camera.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
    private Camera mainCamera;

    private void Start()
    {
        // Camera.main is read only once here, so a later change of main camera is not followed.
        mainCamera = Camera.main;
        LookAt();
    }

    private void Update()
    {
        LookAt();
    }

    private void LookAt()
    {
        var direction = mainCamera.transform.position - transform.position;
        var rotation = Quaternion.LookRotation(direction);
        transform.rotation = rotation;
        transform.Rotate(0, 180, 0);
    }
}
