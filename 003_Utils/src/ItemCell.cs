using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is a generic item cell that goes in the gift boxes and cat stars for the daily button rewards.
/// It only has an image to configure and a 'found' graphic.
/// </summary>
public class ItemCell : MonoBehaviour
{
    [SerializeField]
    private Image lightRays;

    [SerializeField]
    private ManagedImage item;

    [SerializeField]
    private Image found;

    public ManagedImage Item => item;

    public void Configure(IReward<PlayerReward> reward)
    {
        if (reward is CatReward catReward)
        {
            // The found mark shows when any collected cat has this catId.
            string catId = catReward.KittyItem.Attributes.catId;
            item.SetSprite(ManagedSprite.GetParameterWrapper(catReward.KittyItem, false));

            found.gameObject.SetActive(PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == catId) == null ? false : true);
        }
        else if (reward is FurnitureReward furnitureReward)
        {
            item.SetSprite(ManagedSprite.GetParameterWrapper(furnitureReward.ShopItem, false));
            found.gameObject.SetActive(ItemManager.Instance.GetItemOwned(furnitureReward.ShopItem));
        }
        else
        {
            // Any reward other than a cat or furniture shows a transparent sprite and leaves the
            // found mark as it was.
            item.SetSpriteAsTransparent();
        }
    }

    private void Update()
    {
        if (lightRays != null)
        {
            // Uses unscaled time so the rays keep turning while the game is paused.
            lightRays.transform.Rotate(0f, 0f, -50f * Time.unscaledDeltaTime);
        }
    }

}
