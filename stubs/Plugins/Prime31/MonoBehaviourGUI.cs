// Stand-in for Prime31's MonoBehaviourGUI, the base of the in-tree iCloudGUIManager: no registry serves Prime31.
using UnityEngine;

namespace Prime31
{
	public partial class MonoBehaviourGUI : MonoBehaviour
	{
	}
}
