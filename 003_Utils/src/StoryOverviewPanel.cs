/*
 * Shows a story chain with its title, its stage progress, one checklist cell per stage, a reward
 * image, and an action button that reads Claim or Go. Stages before the current one count as done,
 * the current one is done when quest 1 is complete, and later stages are not done. The button can
 * claim only when every stage is done. Showing without a chain loads the controller's active
 * chain, and hiding forgets the chain and destroys the cells.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorvaRa;

public class StoryOverviewPanel : Panel
{
    [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField]
    private StoryOverviewCell cellPrefab;

    [SerializeField]
    private TextMeshProUGUI questTitle;

    [SerializeField]
    private TextMeshProUGUI progress;

    [SerializeField]
    private ManagedImage rewardImage;

    [SerializeField]
    private Sprite nonFurnitureSprite;

    [SerializeField]
    private TextMeshProUGUI actionText;

    private StoryChain      chain;
    private bool            canClaim;

    public void ConfigureAndShow(StoryChain chain)
    {
        this.chain = chain;

        // The chain is set before Show, so OnShow finds it non-null and does not call back into
        // ConfigureAndShow.
        Show();

        if (questTitle != null)
        {
            questTitle.text = chain.DisplayName;
        }

        if (progress != null)
        {
            // The stage index is zero-based, so stage 2 of a 5-link chain displays as "3 / 5".
            progress.text = string.Format("{0} / {1}", StoryChainController.Instance.CurrentStage + 1, chain.ChainLength);
        }

        ClearCells();

        canClaim = true;

        //Completed on end of chain?
        for (int i = 0; i < chain.ChainLength; i++)
        {
            bool itemComplete = false;

            // The null-conditional with == true counts a missing quest 1 as not complete.
            if (i == StoryChainController.Instance.CurrentStage)
                itemComplete = KittyQuestManager.Instance.Quests.GetQuest(1L)?.IsComplete == true;
            else
                itemComplete = StoryChainController.Instance.CurrentStage > i;

            var cell = Instantiate(cellPrefab, scrollRect.content);
            if (cell != null)
            {
                cell.Configure(itemComplete, chain.GetBulletPointString(i));
            }

            if (!itemComplete)
            {
                canClaim = false;
            }
        }

        if (actionText != null)
        {
            // "Claim" or "Go" fills the {0} of the translation key.
            actionText.text = Translation.Get("Panels/Common/Term/{0}", (canClaim) ? "Claim" : "Go");
        }

        if (rewardImage != null)
        {
            // Image priority: the override display first, then the furniture reward, otherwise the
            // preloaded fallback sprite.
            if (chain.OverrideFurnitureDisplay != null)
            {
                rewardImage.SetSprite(ManagedSprite.GetParameterWrapper(chain.OverrideFurnitureDisplay, false, null));
            }
            else if (chain.Reward.furniture != null)
            {
                rewardImage.SetSprite(ManagedSprite.GetParameterWrapper(chain.Reward.furniture, false, null));
            }
            else
            {
                rewardImage.SetSprite(nonFurnitureSprite, ManagedSprite.LoadOrigins.Preloaded);
            }
        }
    }

    private void ClearCells()
    {
        // Destroy is deferred to the end of the frame, so old cells stay under the content while
        // new ones are added in the same call.
        foreach(Transform t in scrollRect.content)
        {
            if (t != null)
                Destroy(t.gameObject);
        }
    }

    protected override void OnShow()
    {
        base.OnShow();

        if (chain == null)
            ConfigureAndShow(StoryChainController.Instance.ActiveChain);
    }

    protected override void OnHide()
    {
        base.OnHide();

        chain = null;
        ClearCells();
    }

    public void OnActionButtonPressed()
    {
        // The claim uses canClaim as it was computed at configuration time; otherwise the button
        // only closes the panel. The action text's position is passed as the claim location, or
        // the origin if there is no action text.
        if (canClaim)
        {
            var trayLocation = (actionText != null) ? actionText.transform.position : Vector3.zero;
            KittyQuestManager.Instance.ClaimQuest(1L, trayLocation);
        }

        Hide();
    }
}
