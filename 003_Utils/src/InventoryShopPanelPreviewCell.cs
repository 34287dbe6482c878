/*
 * Shows the preview of a selected inventory or shop item: a title, an image, optional info text,
 * and main and secondary buttons with titles. ConfigureCell first resets the image to transparent
 * and then sets the new sprite. It then tints the image black as a silhouette when the item is not
 * found. The protected helpers tolerate an unassigned itemImage and report through their bool
 * results whether anything was done, so subclasses can reuse them.
 */
using TMPro;
using UnityEngine;

public class InventoryShopPanelPreviewCell : MonoBehaviour
{
	[SerializeField]
	protected TextMeshProUGUI previewTitle;
	[SerializeField]
	protected TextMeshProUGUI mainButtonTitle;
	[SerializeField]
	protected TextMeshProUGUI infoText;
	[SerializeField]
	protected KittyTextButton mainButton;
	[SerializeField]
	protected TextMeshProUGUI secondaryButtonTitle;
	[SerializeField]
	protected KittyTextButton secondaryButton;
	[SerializeField]
	protected ManagedImage itemImage;

	public KittyTextButton MainButton
	{
		get
		{
			return mainButton;
		}
	}

	public KittyTextButton SecondaryButton
	{
		get
		{
			return secondaryButton;
		}
	}

	public void ConfigureCell(ManagedSprite.ParameterWrapper managedSpriteWrapper, string previewTitleText, string mainButtonText, string secondaryButtonText, string infoTextTitle = "", bool found = true)
	{
		ClearItemImage();
		if (mainButton != null)
		{
			mainButton.gameObject.SetActive(true);
		}
		if (infoText != null)
		{
			infoText.text = infoTextTitle;
			// The info line is only shown when infoTextTitle has text.
			infoText.gameObject.SetActive(!string.IsNullOrEmpty(infoTextTitle));
		}
		SetItemImage(managedSpriteWrapper);
		if (previewTitle != null)
		{
			previewTitle.gameObject.SetActive(true);
			previewTitle.text = previewTitleText;
		}
		// Unlike the other fields, the button titles are used without a null check, so both must
		// be assigned in the inspector.
		mainButtonTitle.text = mainButtonText;
		mainButtonTitle.gameObject.SetActive(!string.IsNullOrEmpty(mainButtonText));
		secondaryButtonTitle.text = secondaryButtonText;
		secondaryButtonTitle.gameObject.SetActive(!string.IsNullOrEmpty(secondaryButtonText));
		// found=false passes true and paints the sprite black. found=true sets it back to white,
		// so a reused cell loses an earlier silhouette.
		SetItemImageColour(!found);
	}

	protected bool ClearItemImage()
	{
		if (itemImage != null)
		{
			return itemImage.SetSpriteAsTransparent();
		}
		return false;
	}

	protected void SetItemImageColour(bool useSilhouette = false)
	{
		if (itemImage != null)
		{
			// Image colour multiplies the sprite, so black gives a solid silhouette and white
			// shows the sprite unchanged.
			itemImage.color = (useSilhouette ? Color.black : Color.white);
		}
	}

	protected bool SetItemImage(ManagedSprite.ParameterWrapper spriteParamterWrapper, bool preserveAspect = true, bool enableImage = true)
	{
		bool result = false;
		if (itemImage != null)
		{
			// The SetSprite result is returned, while preserveAspect and the active state are
			// applied whatever that result is.
			result = itemImage.SetSprite(spriteParamterWrapper);
			itemImage.preserveAspect = preserveAspect;
			SetItemImageEnabled(enableImage);
		}
		return result;
	}

	protected bool SetItemImageEnabled(bool enabled)
	{
		if (itemImage != null)
		{
			itemImage.gameObject.SetActive(enabled);
			return true;
		}
		return false;
	}

}
