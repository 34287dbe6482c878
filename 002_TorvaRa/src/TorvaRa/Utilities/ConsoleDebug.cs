using UnityEngine;

namespace TorvaRa
{
	/// <summary>
	/// The in-game console under the debug menu's canvas; hidden until shown.
	/// </summary>
	public class ConsoleDebug : MonoBehaviour
	{
		public void Show()
		{
			gameObject.SetActive(true);
		}
	}
}
