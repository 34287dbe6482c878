/*
 * Sets this object's rotation to a fixed Euler value after each frame's updates, in local or world
 * space.
 */
using UnityEngine;

public class ForceRotation : MonoBehaviour {
	[SerializeField]
	private Vector3 forcedRotation;
	[SerializeField]
	private bool local = true;

	// Update is called once per frame
	void LateUpdate () {
		if(local) {
			this.transform.localEulerAngles = forcedRotation;
		} else {
			this.transform.eulerAngles = forcedRotation;
		}
	}
}
