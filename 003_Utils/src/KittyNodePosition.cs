/*
 * Moves this object toward a target's position and eases its rotation back to identity every
 * frame.
 */
using UnityEngine;

public class KittyNodePosition : MonoBehaviour {

	[SerializeField]
	private Transform followTarget;
	private float yOffset;
	private float lerpSpeed = 30f;
	// Use this for initialization
	void Start () {
		yOffset = transform.position.y;
	}

	// Update is called once per frame
	void Update () {
		// At 30 × deltaTime, 60 fps gives a fraction of 0.5; below about 30 fps it passes 1, Lerp
		// clamps it, and the object snaps to the target.
		gameObject.transform.position = Vector3.Lerp (gameObject.transform.position, followTarget.position, lerpSpeed * Time.deltaTime);
		gameObject.transform.rotation = Quaternion.Lerp (gameObject.transform.rotation, Quaternion.identity, lerpSpeed * Time.deltaTime);

	}
}
