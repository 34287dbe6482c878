/*
 * Acts as a sub-category tab. It swaps its background between normal and selected sprites, loads
 * its icon by name from a container path, and reports itself to the active panel when pressed. It
 * can also carry a kitty rarity taken from the icon name.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Sprite))]
public class InventoryShopPanelSubCategoryButton : KittyButton
{
	[SerializeField]
	protected ManagedImage image;
	[SerializeField]
	protected Image backgroundImage;
	[SerializeField]
	protected Sprite normalSprite;
	[SerializeField]
	protected Sprite selectedSprite;

	private KittyController.Rarity rarity;

	public KittyController.Rarity Rarity
	{
		get
		{
			return rarity;
		}
		set
		{
			rarity = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	public virtual void Select(bool selected)
	{
		if (selected)
		{
			backgroundImage.sprite = selectedSprite;
		}
		else
		{
			backgroundImage.sprite = normalSprite;
		}
	}

	public void Configure(string spriteName, string containerName = "InventorySubCategoryIcons/Icon_", bool showSpecialCat = false)
	{
		string text = containerName + spriteName;
		if (showSpecialCat)
		{
			// spriteName must map to a rarity, because reading Value from an empty nullable
			// throws.
			rarity = KittyController.GetRarity(spriteName).Value;
		}
		if (!string.IsNullOrEmpty(text))
		{
			image.SetSprite(ManagedSprite.GetParameterWrapper(text, SpriteManager.TransparentSprite));
		}
	}

	/// <summary>
	/// The active panel must be an InventoryShopBasePanel; otherwise the as-cast yields null and
	/// the call throws.
	/// </summary>
	public void ButtonPressed()
	{
		(Singleton<PanelManager>.Instance.GetActivePanel() as InventoryShopBasePanel).SubCategoryButtonPressed(this);
	}
}
