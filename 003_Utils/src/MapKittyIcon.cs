/*
 * Drives a map marker for exploring cats, in one of two modes. In pile mode it shows the first cat
 * and a count. In single-cat mode it shows a countdown, a progress bar, gem rush and ad buttons,
 * and a story badge when a tracked exploration quest's character is involved. Once the single-cat
 * SetIcon stores the kitty, Update recomputes progress and the rush price every frame, completes
 * the exploration when time runs out, and toggles the watch button. PulseRush records a target for
 * the tutorial hand, which TryShowHand shows now or on the next enable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Data;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Utils;

/// <summary>
/// Speical kitty icon that is placed when cats are exploring
/// </summary>
public class MapKittyIcon : MonoBehaviour {
    [SerializeField] private ManagedImage kittyImage;
    [SerializeField] private TextMeshProUGUI countText;
    [SerializeField] private Slider progressSlider;

    [SerializeField] private TextMeshProUGUI timer;
    [SerializeField] private KittyButton rushButton;
    [SerializeField] private TextMeshProUGUI gemCost;
    [SerializeField] private KittyButton watchButton;
    [SerializeField] private GameObject storyIcon;
    [SerializeField] private ManagedImage storyCharacter;
    [SerializeField] private QuestTypeSprite barBackground;

    /// <summary>
    /// Set only by the single-cat SetIcon; while it is null the icon is in pile mode, and Update
    /// and OnRush skip all timer and rush work.
    /// </summary>
    private CustomKittyAttributes kitty;
    private TutorialHand tutorialHand;
    /// <summary>
    /// Pending target for the tutorial hand; it is cleared once the hand is shown, so each
    /// PulseRush request plays the hand once.
    /// </summary>
    private RectTransform showHandTarget;
    /// <summary>
    /// Recomputed every frame while a kitty is set, and never below 1.
    /// </summary>
    private int rushGemRequirement;
    private bool showAdButtons;

    private const int GemCost = 30;

    /// <summary>
    /// Set by CheckForQuest when a story character tracks this cat; OnQuestPressed does nothing
    /// while it is null.
    /// </summary>
    private CharacterItem questCharacter;
    
    public int RushGemRequirement => rushGemRequirement;

    private void OnEnable()
    {
        // Shows a hand requested by PulseRush while this object was inactive, since TryShowHand
        // needs activeInHierarchy.
        TryShowHand();
    }

    /// <summary>
    /// Sets the icon to show a pile of cats
    /// </summary>
    /// <param name="kitties">List of kitties exploring</param>
    public void SetIcon(List<CustomKittyAttributes> kitties)
    {
        // A null or empty list hides the whole marker.
        if (kitties == null || kitties.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        
        gameObject.SetActive(true);
        // Only the first kitty's sprite stands for the pile, and the count label is optional.
        kittyImage.SetSprite(ManagedSprite.GetParameterWrapper(kitties[0], true, SpriteManager.TransparentSprite));
        if (countText != null)
            countText.text = kitties.Count.ToString();
    }

    /// <summary>
    /// Sets the icon to show a single kitty
    /// </summary>
    /// <param name="kitty">Kitty</param>
    public void SetIcon(CustomKittyAttributes kitty)
    {
        // Storing the kitty switches on the per-frame timer, rush price and ad checks in Update.
        this.kitty = kitty;
        
        gameObject.SetActive(true);
        kittyImage.gameObject.SetActive(true);
        if (countText != null)
            countText.gameObject.SetActive(false);
        
        kittyImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite));
        
        // The price is computed at once so the gem label is right before the first Update.
        RushGemDisplay();
        
        CheckForQuest();
    }

    public void OnRush()
    {
        // Pile icons have no kitty, so rushing them does nothing.
        if (kitty == null) return;
        
        StartCoroutine(DelayRushIE());
    }

    private IEnumerator DelayRushIE()
    {
        // The check runs at end of frame using rushGemRequirement as Update left it in that frame.
        yield return new WaitForEndOfFrame();
        if (PlayerCurrency.Instance.CanSpendGems(rushGemRequirement))
        {
            PlayerCurrency.Instance.SpendGems(rushGemRequirement, string.Empty, "hurryExploringKitty");
            // The exploration completes only after the gems are spent; otherwise the cannot-afford
            // prompt gets the same price.
            ExplorationManager.Instance.CompleteCatExploration(kitty);
        }
        else
        {
            Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Gem, rushGemRequirement);
        }
    }

    private void RushGemDisplay()
    {
        // Remaining time is converted to hours; for example, 90 minutes left passes 1.5 to
        // CalculateGemCost.
        var remaining = kitty.explorationReturn - DateTime.Now;
        rushGemRequirement = Utils.Currency.CalculateGemCost((float) remaining.TotalSeconds / 3600);
        // A zero price is raised to 1, so a rush always costs at least one gem.
        if (rushGemRequirement == 0)
            rushGemRequirement = 1;
        gemCost.text = rushGemRequirement.ToString();
    }

    public void OnWatch()
    {
        TorvaRa.MKAdManager.ShowAd(
            AdPlacementIds.Default,
            () =>
            {
                // A finished ad moves the return 30 minutes earlier; for example, a return due in
                // 20 minutes becomes 10 minutes overdue. The cats are then saved and the price
                // refreshed. The watch time is also stamped, which starts the 15-minute cooldown
                // in CheckAdAvailability.
                kitty.explorationReturn = (JsonDateTime)((DateTime)kitty.explorationReturn).AddMinutes(-30);
                PlayerKitties.Instance.SaveCats(false);
                RushGemDisplay();
                DataController.Instance.lastWatchAdMapDate.Value = DateTime.Now;
            },
            (obj) =>
            {
                // On failure nothing changes except an error log and a message to the player.
                Debug.LogError(string.Format("[MapKittyIcon] OnWatch(): Ad failed: {0}", obj));
                MessagePanel.ShowMessage(MessagePanel.MessageType.Generic, Translation.Get("Panels/MapPanel/MapKittyIcon/AdWatchIncomplete"));
            }
        );
    }
    
    private void Update()
    {
        // Only single-cat icons run the timer and the price.
        if (kitty != null)
        {
            UpdateProgress();
            RushGemDisplay();
        }

        // The watch button is managed only after all tutorial groups are done; until then its
        // state is left alone.
        if (kitty != null && StoryMomentManager.Instance.AllTutorialGroupsCompleted() && watchButton != null)
        {
            CheckAdAvailability(TorvaRa.MKAdManager.AdsEnabled && TorvaRa.MKAdManager.AdAvailable());
        }

        // The map lock overrides CheckAdAvailability and hides the button even if it was shown
        // earlier in this frame.
        if (MapManager.Instance.LockWatchAd && watchButton != null)
        {
            watchButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the watch button when an ad may be watched for this kitty
    /// </summary>
    /// <param name="available">Whether an ad is ready to be shown</param>
    private void CheckAdAvailability(bool available)
    {
        // The cooldown passes once 15 minutes have gone by since the last ad watched on the map.
        showAdButtons = (DateTime.Now - DataController.Instance.lastWatchAdMapDate).TotalMinutes >= 15;
        // The button shows only with 30 minutes or less left and the cooldown over. For example,
        // with 25 minutes left and the last ad 20 minutes ago, it shows. One watch then moves the
        // return to now or earlier, so the next UpdateProgress completes the exploration.
        if ((kitty.explorationReturn - DateTime.Now).TotalMinutes <= 30 && showAdButtons)
        {

            watchButton.gameObject.SetActive(true);
        }
        else
        {
            watchButton.gameObject.SetActive(false);
        }

        // Interactable state follows ad readiness only once the cooldown has passed.
        if (showAdButtons)
        {
            watchButton.Interactable = available;
        }
    }
    
    private void UpdateProgress()
    {
        if (kitty == null) return;

        // The slider shows the fraction of time remaining, so it drains toward 0; for example, a
        // 2-hour exploration with 30 minutes left gives 0.25.
        var total = (DateTime)kitty.explorationReturn - kitty.explorationStart;
        var remaining = kitty.explorationReturn - DateTime.Now;
        
        // When the return time passes, the exploration completes here from Update without any gem
        // cost.
        if (remaining.TotalSeconds < 0)
        {
            ExplorationManager.Instance.CompleteCatExploration(kitty);
            return;
        }
        
        timer.text = Date.TimeFormat(remaining);
        progressSlider.value = (float) remaining.TotalSeconds / (float) total.TotalSeconds;
    }
    
    public void PulseRush(bool pulse = true)
    {
        // Turning pulse off stops the pulsing but does not remove a hand already shown.
        rushButton.Pulsing = pulse;

        if (pulse)
        {
            // The target is kept if the object is inactive, and OnEnable shows the hand later.
            showHandTarget = (RectTransform) rushButton.transform;
            TryShowHand();
        }
    }

    /// <summary>
    /// Checks to see if this is a quest cat
    /// </summary>
    public void CheckForQuest()
    {
        bool normal = true;
        
        // The badge is considered only while a story chain runs.
        if (Singleton<StoryChainController>.Instance.StoryChainActive)
        {
            var quest = Singleton<KittyQuestManager>.Instance.Quests.GetQuest(1);
            // The quest from GetQuest(1) counts only if it is an exploration quest, its giver is a
            // character, and it tracks this cat.
            if(quest is ExplorationQuestFactory.ExplorationQuest exQ)
            {
                if (exQ.QuestGiver.type == KittyQuest.QuestGiverItem.QuestGiverType.Character && exQ.IsCatTracked(kitty.catId))
                {
                    questCharacter = CharacterManager.GetCharacter(exQ.QuestGiver.identifier);
                    if (questCharacter != null)
                    {
                        storyIcon.SetActive(true);
                        barBackground.SetType(QuestTypeSensitive.Type.Story);
                        normal = false;
                        storyCharacter.SetSprite(ManagedSprite.GetParameterWrapper(questCharacter, true, SpriteManager.TransparentSprite));
                    }
                }
            }
        }

        // If any condition failed, the badge is hidden and the bar goes back to the normal look.
        if (normal)
        {
            storyIcon.SetActive(false);
            barBackground.SetType(QuestTypeSensitive.Type.Normal);
        }
    }

    public void OnQuestPressed()
    {
        if (questCharacter != null)
        {
            // The description is filled with the kitty's name first and the character's name
            // second.
            CharacterMessagePanel.ShowMessage(ManagedSprite.GetParameterWrapper(questCharacter, false, null), 
                Translation.Get("Panels/MapPanel/MapKittyIcon/CharacterOnAQuest/Title"),
                string.Format(Translation.Get("Panels/MapPanel/MapKittyIcon/CharacterOnAQuest/Description"), kitty.Name, questCharacter.Name),
                Translation.Get("Panels/Common/Term/Okay"));
        }
    }
    #region TutorialHand

    private void KillHand()
    {
        if (tutorialHand != null)
        {
            // The existing hand is cleaned up before the reference is dropped, so at most one hand
            // is tracked at a time.
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    private void TryShowHand()
    {
        if (showHandTarget != null && gameObject.activeInHierarchy)
        {
            // Any current hand is replaced rather than stacked.
            KillHand();
            tutorialHand = PawManager.Instance.PlayTapHandOnUI(showHandTarget, 0.3f, 1f);
            tutorialHand.LoopDelay = 1.5f;
            showHandTarget = null;
        }
    }
    #endregion
}
