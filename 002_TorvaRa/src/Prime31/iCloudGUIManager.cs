/*
 * Declares an empty subclass of MonoBehaviourGUI that adds no members.
 */
namespace Prime31
{
	public class iCloudGUIManager : MonoBehaviourGUI
	{
	}
}
