/*
 * Defines a collectable asset that loads its art from the Keepsakes folders and reads and writes
 * its unlocked state in the keepsake inventory, keyed by its id.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Keepsake Item.asset", menuName = "KittyKeeper/KeepsakeItems/Keepsake")]
public class KeepsakeItem : CollectableItem
{
	public override string ResourceLocation
	{
		get { return "Keepsakes/"; }
	}

	public override string ResourceThumbsLocation
	{
		get { return "Keepsakes/Thumbs/"; }
	}

	public override bool Unlocked
	{
		set
		{
			if ( value )
				KeepsakeInventory.Instance.AddItem( id );
			else
				KeepsakeInventory.Instance.RemoveItem( id );
		}

		get
		{
			// When a keepsakes manager exists, its debug flag unlocks every keepsake whatever the
			// inventory holds.
			if ( KeepsakesManager.Instance != null )
				return KeepsakesManager.Instance.DebugUnlockAll || KeepsakeInventory.Instance.GetItems().Contains( id );
			else
				return KeepsakeInventory.Instance.ContainsItem(id);
		}
	}
}
