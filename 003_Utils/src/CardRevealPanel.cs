/*
 * Shows the cards won from a chest, plays the chest-opening animation and adds the cards to the
 * player's collection. ShowWithChestType picks the rewards and fills the cells before calling
 * Show. OnShow passes the chest type to the animator and, in the first-time flow, points a
 * tutorial hand at the chest. Tapping while the chest is idle starts the open animation and, after
 * a real-time delay, the optional callback; tapping after that closes the panel. Closing marks the
 * chest reward claimed and, once no found chest is locked, opens the card inventory.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardRevealPanel : Panel
{

    [SerializeField]
    private KittyButton revealButton = null;
    [SerializeField]
    private KittyCardCell[] cells = null;
    [SerializeField]
    private RectTransform chestTransform = null;

    /// <summary>
    /// Set by ConfigureForFTU and cleared by ReturnToNormal. It must be set before
    /// ShowWithChestType, which reads it to choose where the rewards come from.
    /// </summary>
    public bool FtuRewards { get; set; }
    private List<KittyCard> cardRewards;
    private KittyChestsManager.KittyChestType kittyChestType;

    public delegate void CardRevealDelegate ();
    public CardRevealDelegate cardRevealDelegate = null;
    private TutorialHand tutorialHand = null;
    /// <summary>
    /// True while CardRevealDialogue is waiting, so taps in that window neither reopen the chest
    /// nor close the panel.
    /// </summary>
    private bool revealing = false;

    public void ShowWithChestType (KittyChestsManager.KittyChestType kittyChestType)
    {
        this.kittyChestType = kittyChestType;
        DetermineCardUnlocks (FtuRewards);
        Show ();
    }

    public void ConfigureForFTU (CardRevealDelegate cardRevealDelegate = null)
    {
        this.cardRevealDelegate = cardRevealDelegate;
        FtuRewards = true;
    }

    public void ReturnToNormal()
    {
        FtuRewards = false;
        cardRevealDelegate = null;
    }

    protected override void OnShow ()
    {
        base.OnShow ();
        if (panelAnimator != null)
        {
            // The animator receives the chest type as its enum integer value.
            panelAnimator.SetInteger ("cardsInt", (int) kittyChestType);
        }
        if (FtuRewards)
        {
            if (chestTransform != null)
            {
                tutorialHand = PawManager.Instance.PlayTapHandOnUI (chestTransform);
                if (tutorialHand != null)
                {
                    tutorialHand.LoopDelay = 1.5f;
                }
            }
            else
            {
                Debug.Log ("chestTransform not assigned a value");
            }
        }
    }

    private void KillHand ()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand (tutorialHand, true);
            tutorialHand = null;
        }
    }

    private void PlayChestSound ()
    {
        switch (kittyChestType)
        {
            case KittyChestsManager.KittyChestType.Small:
                TorvaRa.MKAudioManager.Play ("SmallChest", "Sounds");
                break;
            case KittyChestsManager.KittyChestType.Medium:
                TorvaRa.MKAudioManager.Play ("MediumChest", "Sounds");
                break;
            case KittyChestsManager.KittyChestType.Large:
                TorvaRa.MKAudioManager.Play ("LargeChest", "Sounds");
                break;
        }
    }

    private void PlayRattle ()
    {
        TorvaRa.MKAudioManager.Play ("ChestRattle", "Sounds");
    }

    private void PlayChestOpen ()
    {
        TorvaRa.MKAudioManager.Play ("ChestOpen", "Sounds");
    }

    private void PlayChestLand ()
    {
        TorvaRa.MKAudioManager.Play ("ChestLand", "Sounds");
    }

    private void PlayCardsToStorage ()
    {
        TorvaRa.MKAudioManager.Play ("CardsToStorage", "Sounds");
    }

    private void PlaySpin ()
    {
        // Integer Random.Range excludes the upper bound, so one of the three slide clips is picked
        // with equal odds.
        switch (Random.Range (0, 3))
        {
            case 0:
                TorvaRa.MKAudioManager.Play ("CardSlide1", "Sounds", false, 0.1f);
                break;
            case 1:
                TorvaRa.MKAudioManager.Play ("CardSlide2", "Sounds", false, 0.1f);
                break;
            case 2:
                TorvaRa.MKAudioManager.Play ("CardSlide3", "Sounds", false, 0.1f);
                break;
        }
    }

    protected override void OnHide ()
    {
        BetterSingleton<KittyAdventuresManager>.Instance.IsChestRewardClaimed = true;

        cardRewards.Clear ();
        cardRewards = null;

        base.OnHide ();

        // Check if all chests found - go to CardsInventory if all have been collected
        foreach (KittyChestsManager.KittyChestItem chest in KittyChestsManager.Instance.FoundChests)
        {
            // Any chest still Locked ends the method here, so the inventory opens only after every
            // found chest is past that state.
            if (chest.foundState == KittyChestsManager.ChestFoundStates.Locked)
            {
                return;
            }
        }
        Singleton<PanelManager>.Instance.GetPanel<InventoryPanel> ().ShowWithCategory (3);
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.MI5_AssignCards, true);
    }

    public override void OnBackPressed()
    {
        base.OnBackPressed();
    }

    private bool IsCardChestIdleState
    {
        get
        {
            return (panelAnimator != null && panelAnimator.GetCurrentAnimatorStateInfo (0).IsName ("KittyCardChestIdle"));
        }
    }

    private bool IsCardsIdleState
    {
        get
        {
            return (panelAnimator != null
                && (panelAnimator.GetCurrentAnimatorStateInfo (0).IsName ("KittyCardsIdle1")
                || panelAnimator.GetCurrentAnimatorStateInfo (0).IsName ("KittyCardsIdle2")
                || panelAnimator.GetCurrentAnimatorStateInfo (0).IsName ("KittyCardsIdle13")));
        }
    }

    private void Update ()
    {
        // Checked every frame, so the reveal button is visible only while the animator is in one
        // of the card idle states.
        revealButton.gameObject.SetActive (IsCardsIdleState);
    }

    public void OnReveal ()
    {
        KillHand ();
        if (IsCardChestIdleState)
        {
            panelAnimator.SetTrigger ("tapChest");

            // The 3.5 seconds are measured in real time, so the callback fires regardless of
            // Time.timeScale.
            StartCoroutine (CardRevealDialogue (3.5f));
        }
        else if (!revealing)
        {
            Hide ();
        }
    }

    private IEnumerator CardRevealDialogue (float delay)
    {
        revealing = true;
        yield return new WaitForSecondsRealtime (delay);
        if (cardRevealDelegate != null)
        {
            cardRevealDelegate ();
        }
        revealing = false;
    }

    private void DetermineCardUnlocks(bool ftuRewards = false)
    {
        if (ftuRewards)
        {
            cardRewards = KittyChestsManager.Instance.GetCardsThatMatchJude(kittyChestType);
        }
        else
        {
            cardRewards = KittyChestsManager.Instance.GetCardsForGivenChestType (kittyChestType);
        }

        int i = 0;
        List<KittyCard> tempRewards = new List<KittyCard>();
        // The loop walks this copy because it appends to cardRewards, and adding to a list inside
        // its own foreach would throw.
        tempRewards.AddRange(cardRewards);

        foreach (KittyCard reward in tempRewards)
        {
            int count = 1;
            if (!ftuRewards)
            {
                // Outside the first-time flow each distinct card gets one to three extra copies,
                // so its cell shows 2 to 4. Example: two cards rolling 3 and 1 leave six entries
                // in the list and cells showing 4 and 2.
                int extraRand = Random.Range(1, 4);
                for (int c = 0; c < extraRand; c++)
                {
                    cardRewards.Add(reward);
                }
                count += extraRand;
            }
            // One cell per distinct card, so cells needs at least as many entries as the chest
            // yields.
            cells[i].Configure(reward, 0, false, null, false, count);
            ++i;
        }
        // The whole list goes to the card manager, duplicates included.
        KittyCardManager.Instance.AddCards (cardRewards);
    }
}
