/*
 * Shows a level-up panel for one cat. `ShowWithKitty` fills in the title, the old and new levels
 * and their bonus percentages, the unlock cells and the rarity frame, then calls `Show`. `OnShow`
 * then starts a delayed celebration on the cat's in-room object, with a short-lived particle
 * effect. The `kitty` field is set before `Show` because that coroutine reads it later. Hiding the
 * panel destroys the cells, and `OnDone` may open the card-assignment collection afterwards.
 */
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class CatLevelUpPanel : Panel
{
    [SerializeField] private Image frame;
    [SerializeField] private TextMeshProUGUI title;

    [SerializeField] private Transform contentParent;

    [SerializeField] private CatLevelUpCell cellPrefab;
    [SerializeField] private ParticleSystem particles;

    [SerializeField] private TextMeshProUGUI previousLevel;
    [SerializeField] private TextMeshProUGUI previousMultipliers;
    [SerializeField] private TextMeshProUGUI currentLevel;
    [SerializeField] private TextMeshProUGUI currentMultipliers;

    /// <summary>
    /// Set by `ShowWithKitty` and read later by `PopulateItems` (tier filtering) and by the delayed
    /// `ParticleEffects` coroutine.
    /// </summary>
    private CustomKittyAttributes kitty;
    /// <summary>
    /// Unlocks for the cat's new level; `PopulateItems` reads its tiers and is only called when it
    /// is non-null.
    /// </summary>
    private UnlockLevel unlockLevel;
    private const string MultiplierFormat = "+{0}%";

    #region Show/Hide
    public void ShowWithKitty(CustomKittyAttributes kitty)
    {
        this.kitty = kitty;
        title.text = string.Format(Translation.Get("Panels/CatLevelUpPanel/LevelUpDescription"), kitty.Name);

        // The previous level is simply one below the current level, so a cat reaching level 3
        // shows 2 and 3.
        previousLevel.text = string.Format("{0}", kitty.level - 1);
        currentLevel.text = string.Format("{0}", kitty.level);
        // At level 1 the previous level is 0, which `MultiplierAmount` maps to 0 and shows as
        // "+0%".
        previousMultipliers.text = string.Format(MultiplierFormat, MultiplierAmount(kitty.level - 1));       
        currentMultipliers.text = string.Format(MultiplierFormat, MultiplierAmount(kitty.level));

        unlockLevel = CatLevelManager.Instance.GetUnlocksForLevel(kitty.level);

        // With no unlock data no cells are built, and the content stays as `OnHide` last cleared
        // it.
        if(unlockLevel != null)
        {
            PopulateItems();
        }
        
        frame.material = Utils.Colours.LoadRarityMaterial(kitty.rarity);

        // Must come after `kitty` is assigned, because `Show` leads to `OnShow` and the coroutine
        // that looks the cat up by `catId`.
        Show();
    }

    /// <summary>
    /// Waits in real time, so it is unaffected by `Time.timeScale`. It parents a particle copy to
    /// the given transform after 0.5 s and destroys it 1 s later.
    /// </summary>
    IEnumerator ShowParticles(Transform transform)
    {
        yield return new WaitForSecondsRealtime(0.5f);
        GameObject particle = Instantiate(particles.gameObject, transform.position, transform.rotation, transform);
        yield return new WaitForSecondsRealtime(1f);
        Destroy(particle);
    }
    #endregion

    /// <summary>
    /// Converts the level's fractional xp/coin bonus to a percent. For example, 0.15 becomes 15 and
    /// is shown as "+15%". Level 0 short-circuits to 0 without querying the level table.
    /// </summary>
    float MultiplierAmount(int level)
    {
        if (level == 0)
            return 0;

        return CatLevelManager.Instance.GetCatLevel(level).Value.xpAndCoinBonus * 100;
    }

    #region Items
    void ClearItems()
    {
        // `Destroy` is deferred to the end of the frame, so destroying children while enumerating
        // them does not disturb the loop.
        foreach (Transform item in contentParent)
            Destroy(item.gameObject);
    }

    void PopulateItems()
    {
        ClearItems();

        // A tier gets a cell only if it has an item, the item is not findable furniture, and the
        // tier is either not tied to a cat or tied to this cat.
        foreach (UnlockTier unlockTier in unlockLevel.unlockTiers)
        {
            if (unlockTier.unlockItem == null)
                continue;

            // Don't show find me furniture
            ShopFurnitureItem shopFurnitureItem = unlockTier.unlockItem as ShopFurnitureItem;
            if (shopFurnitureItem != null)
            {
                if (shopFurnitureItem.IsFindable)
                    continue;
            }

            // Check for kitty
            if (unlockTier.kitty != null)
            {
                if (unlockTier.kitty.Attributes.catId != kitty.catId)
                    continue;
            }

            CatLevelUpCell cell = Instantiate(cellPrefab, contentParent);
            if (cell == null)
                continue;

            cell.ConfigureCell(unlockTier.unlockItem, GetReward(unlockTier));
        }
    }

    /// <summary>
    /// Picks the sprite request by item type: furniture and keepsakes pass `true`, locations pass
    /// `false`. Any other type gets a preloaded fallback wrapper with the transparent sprite.
    /// </summary>
    ManagedSprite.ParameterWrapper GetReward(UnlockTier unlockTier)
    {
        Sprite rewardSprite = ManagedSprite.GetSafeFallback();

        if (unlockTier.unlockItem is ShopFurnitureItem)
            return ManagedSprite.GetParameterWrapper(unlockTier.unlockItem as ShopFurnitureItem, true, rewardSprite);

        if (unlockTier.unlockItem is LocationItem)
            return ManagedSprite.GetParameterWrapper(unlockTier.unlockItem as LocationItem, false, rewardSprite);

        if (unlockTier.unlockItem is KeepsakeItem)
            return ManagedSprite.GetParameterWrapper(unlockTier.unlockItem as KeepsakeItem, true, rewardSprite);

        return new ManagedSprite.ParameterWrapper(rewardSprite, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }
    #endregion

    #region Buttons
    public void OnDone()
    {
        Hide();

        // After hiding, the player is routed straight into assigning a randomly chosen card they
        // own, but only if they have any.
        if (KittyCardManager.Instance.PlayerHasCards)
            PanelManager.Instance.GetPanel<InventoryCatCollectionPanel>().ConfigureWithType(InventoryCatCollectionPanel.CollectionType.AssignCard, KittyCardManager.Instance.GetRandomPlayerCard(), null);
    }
    #endregion

    protected override void OnShow()
    {
        base.OnShow();

        StartCoroutine(ParticleEffects(1.0f));
    }

    /// <summary>
    /// Runs after the given delay. If the cat is not currently placed in a room, no celebration or
    /// particles are shown.
    /// </summary>
    IEnumerator ParticleEffects(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        GameObject catGO = HouseController.Instance.FindCatInRooms(kitty.catId);
        if (catGO != null)
        {
            KittyController kittyController = catGO.GetComponent<KittyController>();
            kittyController.StartCelebration(ref catGO, false);
            StartCoroutine(ShowParticles(kittyController.transform));
        }
    }

    protected override void OnHide()
    {
        // Cells are destroyed before the base hide logic runs, so the next show starts from an
        // empty list.
        ClearItems();

        base.OnHide();
    }

    /// <summary>
    /// Left empty so the back button cannot close the panel; `OnDone` is the way out.
    /// </summary>
    public override void OnBackPressed()
    {
    }
}
