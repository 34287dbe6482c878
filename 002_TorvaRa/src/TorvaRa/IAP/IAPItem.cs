using UnityEngine;

namespace TorvaRa
{
	/// <summary>
	/// A product sold through MKIAPManager; friendlyID is its id in the store.
	/// </summary>
	public class IAPItem : ScriptableObject
	{
		public string friendlyID;

		[SerializeField]
		private string description;

		public string Description { get { return description; } }
	}
}
