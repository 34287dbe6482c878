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

		/// <summary>
		/// Coin and gem packs and bundles: used up when bought, so they can be bought again and are not restored.
		/// </summary>
		[SerializeField]
		private bool consumable;

		public string Description { get { return description; } }

		private void OnEnable()
		{
			if (consumable)
				MKIAPManager.RegisterConsumable(friendlyID);
		}
	}
}
