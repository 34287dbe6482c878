/*
 * An empty Unity component class that adds no members to MonoBehaviour.
 */
using UnityEngine;


namespace Prime31
{
	public class iCloudEventListener : MonoBehaviour
	{
	}
}
