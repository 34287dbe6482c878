/*
 * Applying this reward runs the base reward and then, only for chests found while exploring, shows
 * the card reveal panel for the stored chest type when that panel exists. The particle variant
 * ignores the screen position and just applies.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ChestReward : BaseReward
{
    [SerializeField]
    KittyChestsManager.KittyChestType chestType;

    public ChestReward(PlayerReward reward, KittyChestsManager.KittyChestType chestType, bool foundExploring = false) : base(reward)
    {
        this.chestType = chestType;
        this.foundExploring = foundExploring;
    }

    IslandLocationItem islandLocationItem;

    public KittyChestsManager.KittyChestType ChestType
    {
        get { return chestType; }
    }

    public IslandLocationItem IslandLocationItem
    {
        get { return islandLocationItem; }
    }

    public Transform Parent { get; set; }

    public bool foundExploring { get; set; }
    
    public override void ApplyReward()
    {
        base.ApplyReward();

        if (foundExploring)
        {
            CardRevealPanel cardRevealPanel = PanelManager.Instance.GetPanel<CardRevealPanel>();

            if (cardRevealPanel != null)
            {
                cardRevealPanel.ShowWithChestType(chestType);
            }
        }
    }

    public override void ApplyWithParticles(Vector3 originScreenPos)
    {
        ApplyReward();
        return;
    }
}
