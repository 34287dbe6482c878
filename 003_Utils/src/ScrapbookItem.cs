/*
 * Scrapbook entry asset that locates its images under Scrapbook/ and its thumbnails under
 * Scrapbook/Thumbs/, and takes its title from the translation term Scrapbook/id/Title. Its
 * unlocked state is kept in the ScrapbookInventory singleton rather than in the asset.
 */
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "New Scrapbook Item.asset", menuName = "KittyKeeper/Scrapbook Item/scrap")]
public class ScrapbookItem : CollectableItem
{
    public override string ResourceLocation
    {
        get
        {
            return "Scrapbook/";
        }
    }

    public override string ResourceThumbsLocation
    {
        get
        {
            return "Scrapbook/Thumbs/";
        }
    }

    protected override string TranslationTerm
    {
        get
        {
            return string.Format("Scrapbook/{0}", id);
        }
    }

    public override string DisplayName
    {
        get
        {
            return Translation.Get(TranslationTerm + "/Title");
        }
    }

    /// <summary>
    /// Reading gives false when there is no inventory instance, and true for every item while the
    /// controller's DebugUnlockAll is set; setting adds or removes the id in the inventory.
    /// </summary>
    public override bool Unlocked
    {
        get
        {
            if (ScrapbookInventory.Instance != null)
            {
                return ScrapbookController.Instance.DebugUnlockAll || ScrapbookInventory.Instance.GetItems().Contains(id);
            }
            return false;
        }
        set
        {
            if (value)
            {
                ScrapbookInventory.Instance.AddItem(id);  
            }
            else
            {
                ScrapbookInventory.Instance.RemoveItem(id);
            }
        }
    }
}
