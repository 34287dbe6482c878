/*
 * Eases this object's position and rotation toward a target after each frame's updates, at a
 * switchable speed of 5 or 10.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {

	[SerializeField]
	private Transform followTarget;
	private float followSpeed = 10;

	public float Followspeed 
	{
		get
		{
			return followSpeed;
		}
		set
		{
			followSpeed = value;
		}
	}
		

	// Update is called once per frame
	void LateUpdate () {
		// The lerp fraction is deltaTime times speed, so 0.016 × 10 = 0.16 closes about 16% of the
		// gap each frame.
		gameObject.transform.position = Vector3.Lerp (gameObject.transform.position, followTarget.transform.position, Time.deltaTime * followSpeed);
		gameObject.transform.rotation = Quaternion.Lerp (gameObject.transform.rotation, followTarget.rotation, Time.deltaTime * followSpeed);
	}

	public void SetSlowFollow ()
	{
		followSpeed = 5;
	}

	public void SetStandardFollow ()
	{
		followSpeed = 10f;
	}
}
