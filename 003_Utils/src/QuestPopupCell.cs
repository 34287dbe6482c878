/*
 * Drives one cell of a quest popup list, which shows either a quest (giver sprite, progress bar,
 * completion tick, new badge) or a countdown to the next quest. SetQuest stores the quest and sets
 * timerID back to -1, and SetProgress then fills the slider and labels. SetTimer switches the cell
 * to timer mode and clears the quest. A timerID of -1 means quest mode: only then does OnSelect
 * call the selection delegate, while Update refreshes the countdown text only when it is not -1. A
 * transparent giver sprite can be retried by a coroutine that runs on the shared CoroutineHelper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class QuestPopupCell : MonoBehaviour {
    /// <summary>
    /// Arguments for DOPunchScale in Punch; scale multiplies Vector3.one, so 0.1 punches every axis
    /// by 0.1.
    /// </summary>
    [Serializable]
    private struct PunchSettings {
        public float scale;
        public float duration;
        public int vibration;
        [Range(0, 1)]
        public float elasticity;
    }

    [SerializeField]
    Slider progressSlider;
    [SerializeField]
    TextMeshProUGUI progressBack;
    [SerializeField]
    TextMeshProUGUI progress;

    [SerializeField]
    Image background;
    [SerializeField]
    Image tick;
    [SerializeField]
    ManagedImage questGiver;
    [SerializeField]
    TextMeshProUGUI timerText;
    [SerializeField]
    GameObject completeExtras;

    [SerializeField]
    KittyButton button;
    [SerializeField]
    PunchSettings progressBounce;
    [SerializeField]
    GameObject newBadge;

    bool canDestroyTexture;
    KittyQuest quest;
    long questID;
    /// <summary>
    /// -1 means quest mode; any other value is a timer id, cast to int when Update asks for the
    /// remaining time.
    /// </summary>
    long timerID = -1;
    public SelectionDelegate selectionDelegate;
    /// <summary>
    /// Only stored and returned by SetQuestDetailsActive and GetQuestDetailsActive; nothing else
    /// here reads it.
    /// </summary>
    bool activeDetailsPopup;
    /// <summary>
    /// The coroutine runs on CoroutineHelper.Instance, not on this component, so disabling this
    /// cell does not stop it; AssignQuestGiver and DisableQuestGiver stop it explicitly.
    /// </summary>
    Coroutine questGiverLoader;

    public KittyButton Button { get { return button; } }
    public KittyQuest Quest { get { return quest; } }
    public long QuestID { get { return questID; } }
    public long TimerID { get { return timerID; } }
    private static readonly Color fadedWhite = new Color(1f, 1f, 1f, 0.5f);

    public delegate void SelectionDelegate(QuestPopupCell cell);

    public void Configure(SelectionDelegate selectionDelegate = null) {
        this.selectionDelegate = selectionDelegate;
    }

    /// <summary>
    /// Hides the new badge even when no quest is set.
    /// </summary>
    public void Clicked() {
        if (Quest != null) {
            Quest.Seen = true;
        }
        newBadge.SetActive(false);
    }

    public void SetQuestDetailsActive(bool active) {
        activeDetailsPopup = active;
    }

    public bool GetQuestDetailsActive() {
        return activeDetailsPopup;
    }

    /// <summary>
    /// True only for Character-class quests while a StoryChainController exists and its chain is
    /// active.
    /// </summary>
    bool IsStoryChain(KittyQuest quest) {
        if (quest == null || quest.QuestClass != KittyQuest.QuestClasses.Character) {
            return false;
        }
        return StoryChainController.Instance != null && StoryChainController.Instance.StoryChainActive;
    }

    public void SetQuest(KittyQuest quest, long questID) {
        this.quest = quest;
        this.questID = questID;
        timerID = -1;
        // A null quest is stored and the method returns, leaving the previous visuals as they
        // were.
        if (quest == null) {
            return;
        }
        newBadge.SetActive(!quest.Seen);
        AssignQuestGiver();
        timerText.gameObject.SetActive(false);
        background.color = Color.white;

        bool isStoryChainQuest = IsStoryChain(quest);

        // Passing true also reaches inactive children, so hidden elements get the right type
        // before they are shown.
        var questSensitives = GetComponentsInChildren<QuestTypeSensitive>(true);
        if (questSensitives != null) {
            foreach (var sens in questSensitives) {
                if (sens != null) {
                    sens.SetType(isStoryChainQuest ? QuestTypeSensitive.Type.Story : QuestTypeSensitive.Type.Normal);
                }
            }
        }
    }

    public void SetTimer(long timerId) {
        timerID = timerId;
        completeExtras.SetActive(false);
        // Stops any reload coroutine before quest is cleared below, because that coroutine keeps
        // reading quest.
        DisableQuestGiver();
        timerText.gameObject.SetActive(true);
        tick.gameObject.SetActive(false);
        Button.Pulsing = false;
        SetProgressVisible(false);
        background.color = fadedWhite;
        quest = null;
        questID = -1;
    }

    public void TriggerReveal() {
        if (Button != null) {
            // Turning the button off and on again fires its OnDisable and OnEnable callbacks once
            // more.
            Button.gameObject.SetActive(false);
            Button.gameObject.SetActive(true);
        }
    }

    private void AssignQuestGiver() {
        // Stopping the previous loader first keeps two coroutines from writing to the same image.
        if (questGiverLoader != null) {
            CoroutineHelper.Instance.StopCoroutine(questGiverLoader);
            questGiverLoader = null;
        }
        if (questGiver == null) {
            return;
        }
        questGiver.gameObject.SetActive(true);
        questGiver.preserveAspect = true;
        questGiver.SetSprite(ManagedSprite.GetParameterWrapper(quest, true));
        // A retry starts only when the sprite just set is transparent and the quest's giver needs
        // a reload.
        if (ShouldAttemptSpriteReload()) {
            questGiverLoader = CoroutineHelper.Instance.StartCoroutine(AttemptSpriteReloadIE());
        }
    }

    private void DisableQuestGiver() {
        questGiver.gameObject.SetActive(false);
        if (questGiverLoader != null) {
            CoroutineHelper.Instance.StopCoroutine(questGiverLoader);
            questGiverLoader = null;
        }
    }

    bool ShouldAttemptSpriteReload(bool hasFallback = false, bool reloadResourceSprite = false) {
        if (quest == null || questGiver == null) {
            return false;
        }
        return QuestRequiresSpriteReload(quest, hasFallback, reloadResourceSprite)
            && SpriteManager.IsTransparent(questGiver.sprite);
    }

    /// <summary>
    /// With the default false flags, the only path that returns true is a non-Quick quest with a
    /// Cat giver whose custom attributes exist and produce a texture-created sprite while
    /// PlayerKitties is present. Every other path returns reloadResourceSprites (false) or false.
    /// AssignQuestGiver uses these defaults.
    /// </summary>
    bool QuestRequiresSpriteReload(KittyQuest quest, bool hasFallback = false, bool reloadResourceSprites = false) {
        if (quest != null) {
            if (quest.QuestClass == KittyQuest.QuestClasses.Quick) {
                if (PlayerKitties.Instance != null) {
                    return reloadResourceSprites;
                }
            }
            else if (quest.QuestClass == KittyQuest.QuestClasses.Daily) {
                return reloadResourceSprites;
            }
            switch (quest.QuestGiver.type) {
                case KittyQuest.QuestGiverItem.QuestGiverType.Character: {
                    var gametypeCharacters = CharacterManager.GetCharacter(quest.QuestGiver.identifier);
                    if (gametypeCharacters != null) {
                        return reloadResourceSprites;
                    }
                    break;
                }
                case KittyQuest.QuestGiverItem.QuestGiverType.Cat: {
                    if (PlayerKitties.Instance != null) {
                        if (quest.QuestClass != KittyQuest.QuestClasses.Quick) {
                            var attributes = PlayerKitties.GetCustomKittyAttributes(quest.QuestGiver.identifier);
                            if (attributes != null) {
                                if (KittyManager.IsSpriteCreatedFromTexture(attributes)) {
                                    return true;
                                }
                                return reloadResourceSprites;
                            }
                        }
                    }
                    break;
                }
            }
        }
        // This is reached when no earlier case returned, including a Quick quest with no
        // PlayerKitties instance.
        if (!hasFallback && PlayerKitties.Instance != null) {
            return reloadResourceSprites;
        }
        return false;
    }

    /// <summary>
    /// Checks first and then waits delay seconds of real time, which ignores timeScale. The loop
    /// ends once the sprite is no longer transparent, the reload is no longer needed, or questGiver
    /// is gone.
    /// </summary>
    IEnumerator AttemptSpriteReloadIE(bool hasFallback = false, bool reloadResourceSprite = false, float delay = 0.3f) {
        while (questGiver != null && ShouldAttemptSpriteReload(hasFallback, reloadResourceSprite)) {
            yield return new WaitForSecondsRealtime(delay);
            questGiver.SetSprite(ManagedSprite.GetParameterWrapper(quest, true));
        }
    }

    public void SetProgress() {
        if (timerID == -1 && quest != null) {
            // The bounce plays only when the progress differs from the value the slider shows now,
            // so repeat calls with no change stay still.
            if (quest.Progress != progressSlider.value) {
                Punch();
            }
            SetProgressVisible(true);
            var pg = progressBack;
            // The {0:0} format rounds to a whole number: a progress of 0.456 becomes 45.6 and
            // shows as "46%".
            string text = quest.IsComplete ? Translation.Get("Panels/Common/Term/Completed") : string.Format("{0:0}%", quest.Progress * 100);
            progress.text = text;
            pg.text = text;
            progressSlider.value = quest.Progress;
            tick.gameObject.SetActive(quest.IsComplete);
            Button.Pulsing = quest.IsComplete;
            completeExtras.SetActive(quest.IsComplete);
        }
        else {
            // Timer mode, or no quest, never pulses.
            Button.Pulsing = false;
        }
    }

    [ContextMenu("Punch")]
    void Punch() {
        if (progressSlider == null) {
            return;
        }
        // Resetting to one first gives the punch a base scale of one even if an earlier punch was
        // cut off mid-tween.
        progressSlider.transform.localScale = Vector3.one;
        progressSlider.transform.DOPunchScale(Vector3.one * progressBounce.scale, progressBounce.duration, progressBounce.vibration, progressBounce.elasticity);
    }

    public void OnSelect() {
        if (timerID == -1 && selectionDelegate != null) {
            selectionDelegate(this);
        }
    }

    void SetProgressVisible(bool visible) {
        if (progressSlider != null) {
            progressSlider.gameObject.SetActive(visible);
        }
        if (progressBack != null) {
            progressBack.gameObject.SetActive(visible);
        }
        if (progress != null) {
            progress.gameObject.SetActive(visible);
        }
        // Hiding the bar also stops the button pulse, while showing it leaves the pulse to the
        // caller.
        if (!visible) {
            Button.Pulsing = false;
        }
    }

    void Update() {
        if (timerID != -1 && timerText != null) {
            // Runs every frame in timer mode and needs KittyQuestManager.Instance to exist.
            timerText.text = KittyQuestManager.Instance.TimeUntilNextQuest((int)timerID);
        }
    }

    public void UpdateCatNameInQuest(CustomKittyAttributes attributes, string oldName = null) {
        if (quest == null || attributes == null) {
            return;
        }
        // The quest rewrites its own text tags for this cat; oldName is passed on as given, null
        // by default.
        quest.ReplaceCountAndCharacterTags(attributes, true, oldName);
    }

    void OnDestroy() {
        timerID = -1;
    }

    void OnDisable() {
        if (progressSlider == null) {
            return;
        }
        DOTween.Kill(progressSlider, false);
        // After the tweens are stopped, the slider is put back to normal scale so an interrupted
        // punch does not leave it stretched.
        progressSlider.transform.localScale = Vector3.one;
    }
}
