/*
 * When an animator state exits while the cat collection panel is assigning cards with a cat
 * selected, this plays the level bar fill and, once it finishes, consumes cards and picks the next
 * card to show. A single assignment adds one point and keeps the same card selected if copies
 * remain. "Assign all" spends as many copies as fit before the next level. When the player has no
 * cards left, the selection is cleared and the panel hidden.
 */
using UnityEngine;

public class AssignCardCompleteBehaviour : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Set inside the single-assign callback when a remaining card with the same name is found,
        // so the random fallback is skipped.
        bool trigger = false;
        InventoryCatCollectionPanel panel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
        if (panel.Type != InventoryCatCollectionPanel.CollectionType.AssignCard)
        {
            return;
        }
        if (panel.SelectedKitty != null)
        {
            if (!panel.AssigningAll)
            {
                panel.LevelProgress.GetComponent<Animator>().SetTrigger("Animate");
                // Animates one point on top of the current XP; e.g. XP 3 with 4 needed reaches 4
                // and counts as a level-up. The card is removed only in the callback, after the
                // bar finishes.
                panel.LevelProgress.Animate(panel.SelectedKitty.levelXP, 1, delegate
                {
                    Singleton<KittyCardManager>.Instance.RemoveCard(panel.SelectedKittyCard.Value);
                    var list = Singleton<KittyCardManager>.Instance.GetCardList(KittyCardManager.KittyCardSort.None, KittyCard.Owned);
                    if (Singleton<KittyCardManager>.Instance.PlayerHasCards)
                    {
                        // Cells stay unrefreshed while the same card stays selected; this is set
                        // back to false below when a different random card is chosen.
                        panel.CurrentInventoryCategoryContainer.NoRefreshCells = true;
                        foreach (var item in list)
                        {
                            // Matching is by name against the refreshed owned list, so the
                            // selection points at the list's current entry for that card.
                            if (panel.SelectedKittyCard.Value.name == item.name)
                            {
                                panel.SelectedKittyCard = item;
                                trigger = true;
                                break;
                            }
                        }
                        if (!trigger)
                        {
                            panel.CurrentInventoryCategoryContainer.NoRefreshCells = false;
                            panel.SelectedKittyCard = Singleton<KittyCardManager>.Instance.GetRandomPlayerCard();
                        }
                    }
                    else
                    {
                        panel.SelectedKittyCard = null;
                        panel.Hide();
                    }
                });
                panel.AssignAllButton.gameObject.SetActive(true);
                panel.Particles.gameObject.SetActive(true);
            }
            else
            {
                // Spends owned copies, capped at the XP still missing for this level; e.g. 5
                // copies with 10 needed and 7 held gives 10-7=3 cards removed.
                var count = Singleton<KittyCardManager>.Instance.GetOwnedCardCount(panel.SelectedKittyCard.Value);
                int xpNeededToLevel = panel.LevelProgress.PointsForCurrentLevel - panel.SelectedKitty.levelXP;
                if (xpNeededToLevel <= count)
                {
                    count = xpNeededToLevel;
                }

                panel.LevelProgress.GetComponent<Animator>().SetTrigger("Animate");
                panel.LevelProgress.Animate(panel.SelectedKitty.levelXP, Singleton<KittyCardManager>.Instance.GetOwnedCardCount(panel.SelectedKittyCard.Value), delegate
                {
                    for (int i = 0; i < count; i++)
                    {
                        Singleton<KittyCardManager>.Instance.RemoveCard(panel.SelectedKittyCard.Value);
                    }
                    if (Singleton<KittyCardManager>.Instance.PlayerHasCards)
                    {
                        panel.CurrentInventoryCategoryContainer.NoRefreshCells = false;
                        panel.SelectedKittyCard = Singleton<KittyCardManager>.Instance.GetRandomPlayerCard();
                    }
                    else
                    {
                        panel.SelectedKittyCard = null;
                        panel.Hide();
                    }
                });
                panel.Particles.gameObject.SetActive(true);
                // Reset so the next state exit uses single assignment unless the flag is set
                // again.
                panel.AssigningAll = false;
            }
        }
    }
}
