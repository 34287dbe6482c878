/*
 * Holds one node's camera settings for a kind from CameraNodeTypes, and turns an optional box
 * collider into plain pan bounds on Awake.
 */
using UnityEngine;

public class CameraNode : MonoBehaviour {
	public enum CameraNodeTypes
	{
		Pan,
		Room,
		Placement,
		Kitty,
		Exploration,
		Tutorial
	}
	public CameraNodeTypes cameraType;
	public Transform cameraPosition;
	public float cameraAngle;
	public float cameraHeight;
	public float cameraDistance;
	public float rotationLimit;
	public float initialRotation;
	public float rotationSpeed;
	public float zoomMin;
	public float zoomMax;
	public float zoomSpeed;
	public float initialZoom;
	public Vector2 panSpeed;
	[SerializeField]
	private BoxCollider panBoundsCollider;
	private Bounds panBounds;

	public float wallHideDepth = 8f;
	public float wallHideWidth = 3f;
	
	public Bounds Bounds
	{
		get 
		{
			return panBounds;
		}
	}

	void Awake ()
	{
		if (panBoundsCollider != null)
		{
			// The bounds are centred on the collider object's position and use the collider's
			// size; the collider is then destroyed, so only this value is left.
			panBounds = new Bounds (panBoundsCollider.transform.position, panBoundsCollider.size);
			Destroy (panBoundsCollider);
		}
	}
}
