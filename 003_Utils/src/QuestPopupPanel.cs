/*
 * Keeps a row of quest cells in sync with the quest collection of the KittyQuestManager singleton,
 * and shows one details popup at a time for a pressed cell. Quest start and end events set
 * forceRefresh, and Update turns that, or a cell count that differs from TargetCellCount, into a
 * PopulateQuestsIE pass. That pass reuses, creates or destroys cells, and can auto-open the
 * details of a quest that just started. Details open through OnCellPressed and a two-frame
 * DelayedDetailsShow. HideDetails tears the popup down and may bring back the story moment
 * reminder that opening it hid. Lock flags gate presses and dismissal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorvaRa.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

/// <summary>
/// Panel for handling the KittyQuest
/// </summary>
public class QuestPopupPanel : Panel
{
    [Header("Prefabs")]
    [SerializeField, FormerlySerializedAs("cell")]
    private QuestPopupCell cellPrefab;
    [SerializeField, FormerlySerializedAs("popup")]
    private QuestDetailsPopup popupPrefab;

    [Header("Misc")]
    [SerializeField]
    private Transform questContainer;
    [SerializeField]
    private Transform questDetailsParent;
    [SerializeField]
    private GameObject dismissButton;

    [Header("FTU Reminder")]
    [SerializeField]
    private StoryMomentReminder storyMomementReminder;

    List<QuestPopupCell> cellsToDestroy;
    /// <summary>
    /// Created by PopulateQuestsIE, so it stays null until the first populate pass; several methods
    /// check for null before using it.
    /// </summary>
    List<QuestPopupCell> cells;

    /// <summary>
    /// Handle of the running populate pass; PopulateQuests stops it before starting another, so
    /// only one pass edits cells at a time.
    /// </summary>
    Coroutine populateRoutine;
    /// <summary>
    /// Set when SetDismissButtonActive schedules a delayed disable, and cleared when that disable
    /// runs.
    /// </summary>
    Coroutine dismissButtonRoutine;
    /// <summary>
    /// Pending DelayedDetailsShow; a newer press stops it and takes its place.
    /// </summary>
    Coroutine delayRoutine;

    /// <summary>
    /// Set when opening details finds the story reminder showing, so that HideDetails or
    /// SetQuestUIVisible show it again later.
    /// </summary>
    bool needToRestoreReminder;
    /// <summary>
    /// While true, cell presses and the dismiss button are ignored, so an open popup cannot be
    /// closed by the player.
    /// </summary>
    bool lockDetails;
    /// <summary>
    /// An armed lock that the next accepted cell press turns into lockDetails.
    /// </summary>
    bool lockDetailsPending;
    /// <summary>
    /// Mirrors the interactable state pushed onto the cell buttons; OnCellPressed also ignores
    /// presses while it is set.
    /// </summary>
    bool cellsLocked;
    /// <summary>
    /// Set by quest start and end events; cleared only when a populate pass finishes.
    /// </summary>
    bool forceRefresh;
    bool ignoreNextRestoreReminderText;

    /// <summary>
    /// Real-time seconds that auto-opened details stay up; zero or less turns auto-opening off.
    /// </summary>
    [SerializeField] private float autoShowDuration = 3f;

    /// <summary>
    /// -1 means no auto-open is pending; OnQuestStarted stores the new quest's id, and the next
    /// populate pass consumes it.
    /// </summary>
    long justStartedId = -1;

    TutorialHand tutorialHand = null;
    /// <summary>
    /// True only while ReplaceOrCreateCell runs; OnCellPressed then records the reminder state but
    /// does not hide the reminder.
    /// </summary>
    private bool AutoShownNewQuestDetails = false;

    public StoryMomentReminder StoryMomentReminder => storyMomementReminder;
    public List<QuestPopupCell> QuestPopupCells { get { return cells; } }

    public QuestDetailsPopup ActiveQuestDetailsPopup { get; private set; }

    public bool IgnoreNextRestoreReminderText
    {
        get { return ignoreNextRestoreReminderText; }
        set { ignoreNextRestoreReminderText = value; }
    }

    public delegate void DetailsDelegate(TorvaRa.Quests.IQuest quest);
    public event DetailsDelegate onDetailsShown;
    public event DetailsDelegate onDetailsHidden;

    /// <summary>
    /// Two when post-FTU quests are enabled, otherwise the collection's CurrentActive value; Update
    /// repopulates while the cell count differs, e.g. 1 cell against a target of 2.
    /// </summary>
    int TargetCellCount
    {
        get
        {
            return Singleton<KittyQuestManager>.Instance.PostFtuQuestsEnabled ? 2 : Singleton<KittyQuestManager>.Instance.Quests.CurrentActive;
        }
    }

    /// <summary>
    /// Subscriptions are made here and removed in OnDestroy, so the handlers stay attached while
    /// the panel is disabled.
    /// </summary>
    void Start()
    {
        if (Singleton<KittyQuestManager>.Instance != null)
        {
            Singleton<KittyQuestManager>.Instance.Quests.onQuestEnded += OnQuestEnded;
            Singleton<KittyQuestManager>.Instance.Quests.onQuestStarted += OnQuestStarted;
        }
            
        SetDismissButtonActive(false);
    }

    /// <summary>
    /// Rebuilds the cells every time the panel becomes enabled.
    /// </summary>
    void OnEnable()
    {
        PopulateQuests();
    }

    void OnDestroy()
    {
        if (Singleton<KittyQuestManager>.Instance != null)
        {
            Singleton<KittyQuestManager>.Instance.Quests.onQuestEnded -= OnQuestEnded;
            Singleton<KittyQuestManager>.Instance.Quests.onQuestStarted -= OnQuestStarted;
        }
            
    }

    private Image dismissButtonImage;
    /// <summary>
    /// Fetched from dismissButton on first use and cached.
    /// </summary>
    public Image DismissButtonImage
    {
        get
        {
            if (dismissButtonImage == null)
                dismissButtonImage = dismissButton.GetComponent<Image>();
            return dismissButtonImage;
        }
    }

    /// <summary>
    /// Checked every frame; while the condition holds, each call restarts any pass already in
    /// flight.
    /// </summary>
    void Update()
    {
        if (forceRefresh || cells != null && cells.Count != TargetCellCount)
        {
            PopulateQuests();
        }

        UpdateRaycastTarget();
    }

    // The generic fullscreen clicker needs to ignore clicks when the quest details are shown, so we need to toggle this using the presence of the QuestDetailsPopup elsewhere
    private void UpdateRaycastTarget()
    {
        if (DismissButtonImage == null || questDetailsParent == null)
            return;

        // Inactive children are searched too, so an inactive popup still makes the button catch
        // clicks.
        DismissButtonImage.raycastTarget = (questDetailsParent.gameObject.GetComponentInChildren<QuestDetailsPopup>(true) != null);
    }

    /// <summary>
    /// Destroys every child of the container, not only the tracked cells, then empties the list and
    /// schedules the dismiss button to turn off.
    /// </summary>
    void ClearCells()
    {
        HideDetails(false);

        foreach (Transform child in questContainer)
        {
            if (child != null)
            {
                Destroy(child.gameObject);
            }
        }

        cells.Clear();

        SetDismissButtonActive(false);
    }

    public void PopulateQuests()
    {
        if (populateRoutine != null)
        {
            StopCoroutine(populateRoutine);
        }

        populateRoutine = StartCoroutine(PopulateQuestsIE());
    }

    public void RefreshProgress()
    {
        foreach (QuestPopupCell cell in cells)
        {
            if (cell != null)
                cell.SetProgress();
        }

        if (ActiveQuestDetailsPopup != null)
        {
            ActiveQuestDetailsPopup.SetProgress();
        }
    }

    /// <summary>
    /// Reconciles the cells with the quest collection. Each key/value pair goes to
    /// ReplaceOrCreateCell, and the cells it returns are kept. Any other tracked cell is destroyed,
    /// with its details closed first.
    /// </summary>
    public IEnumerator PopulateQuestsIE()
    {
        if (cells == null)
        {
            cells = new List<QuestPopupCell>();
        }

        // Runs the rest of the pass after the current frame has rendered.
        yield return new WaitForEndOfFrame();

        List<QuestPopupCell> touchedCells = new List<QuestPopupCell>();

        foreach (var quest in Singleton<KittyQuestManager>.Instance.Quests)
        {
            QuestPopupCell cell = ReplaceOrCreateCell(quest.Key, quest.Value);

            if (cell != null)
            {
                touchedCells.Add(cell);
            }
        }

        // Walks backwards so that RemoveAt does not shift indices that are still to be visited.
        for (int i = cells.Count - 1; i >= 0; i--)
        {
            if (cells[i] == null)
                continue;

            if (touchedCells.Contains(cells[i]) == false)
            {
                if (cells[i].GetQuestDetailsActive())
                {
                    HideDetails(false);
                }

                Destroy(cells[i].gameObject);

                cells.RemoveAt(i);
            }
        }

        // A quest started since the last pass gets its details opened and then closed again after
        // autoShowDuration. The id is reset even if no cell matched or auto-show is off.
        if (justStartedId != -1)
        {
            if (autoShowDuration > 0)
            {
                QuestPopupCell cell = GetQuestCell(justStartedId);
                if (cell != null)
                {
                    OnCellPressed(cell);
                    StartCoroutine(AutoHideDetails());
                }
            }

            justStartedId = -1;
        }

        // Cleared only at the end, so a pass that is stopped midway leaves forceRefresh set, and
        // Update starts another.
        populateRoutine = null;
        forceRefresh = false;

        RefreshProgress();
    }

    /// <summary>
    /// Lifts any details lock and closes the ended quest's details with ended true, so the reminder
    /// is not restored. It then asks for a repopulate.
    /// </summary>
    void OnQuestEnded(long questID, TorvaRa.Quests.IQuest quest, bool wasComplete)
    {
        UnlockDetails();

        QuestPopupCell cell = GetQuestCell(questID);

        if (cell != null && cell.GetQuestDetailsActive())
        {
            HideDetails(true);
        }

        forceRefresh = true;
    }

    void OnQuestStarted(long questID, TorvaRa.Quests.IQuest quest)
    {
        // Lifts any details lock and records the id so the next pass auto-opens this quest's
        // details.
        UnlockDetails();

        forceRefresh = true;
        justStartedId = questID;
    }

    //Finds the cell for this Quest or creates a new one
    //the cell is then configured
    //if the cell is new or its quest changed, it is set up again and revealed
    QuestPopupCell ReplaceOrCreateCell(long questID, TorvaRa.Quests.IQuest quest)
    {
        // Returns null while the list is unset.
        if(cells != null){
            AutoShownNewQuestDetails = true;

            // did we do anything to this cell?
            bool touched = false;

            // does this Quest exist?
            QuestPopupCell cell = GetQuestCell (questID);

            // create new cell if not exists
            if (cell == null) {
                // create new cell
                cell = Instantiate<QuestPopupCell>(cellPrefab, questContainer);
                if (cell != null) {
                    cells.Add(cell);
                    touched = true;
                }
            }
            else
            {
                // Reusing an existing cell clears the details of all cells and closes any open
                // popup, with ended true so the reminder is not restored.
                HideDetails(true);
            }

            // set interactable property for this cell
            cell.Button.Interactable = !cellsLocked;

            // generate name and sort by name
            cell.name = "QuestCell_" + questID;
            // Cells are named after their id, and the container is re-sorted so that sibling order
            // follows those names.
            questContainer.SortChildrenAlphabetically();

            // configure cell
            cell.Configure(OnCellPressed);

            // the cell is also touched if its Quest changed
            touched = touched || cell.Quest != quest;

            // reconfigure if modified
            if (touched) {
                // With no quest object, the cell is set up through SetTimer; GetQuestCell can
                // later find it by TimerID.
                if (quest == null) {
                    cell.SetTimer(questID);
                }
                else {
                    cell.SetQuest(quest as KittyQuest, questID);
                }

                // The reveal plays only for new cells or for cells whose quest changed.
                cell.TriggerReveal();
            }

            AutoShownNewQuestDetails = false;

            return cell;
        }

        return null;
    }

    /// <summary>
    /// With no popup open, waits for the cell with id 0 and then shows the tutorial hand; with a
    /// popup open, the popup shows its own hand.
    /// </summary>
    public void ShowFTUHand()
    {
        if(cells != null){
            if (ActiveQuestDetailsPopup == null)
            {
                StartCoroutine(ShowFTUHandIE());
            }
            else
            {
                ActiveQuestDetailsPopup.ShowFTUHandNow();
            }
        }
        else
        {
            Debug.LogError("ShowFTUHand called but QuestPopupPanel has no cells!!");
        }
    }

    IEnumerator ShowFTUHandIE()
    {
        do
        {
            yield return new WaitForEndOfFrame();
        }
        while (GetQuestCell(0) == null);

        // The hand repeats with a 1.5 second loop delay until the first cell is pressed, which
        // cleans it up in OnCellPressed.
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(cells[0].transform as RectTransform, 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;
    }

    /// <summary>
    /// Returns the first cell whose QuestID or TimerID equals the id, or null if none does.
    /// </summary>
    public QuestPopupCell GetQuestCell(long id)
    {
        if (cells != null)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].QuestID == id || cells[i].TimerID == id)
                {
                    return cells[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A press on the first cell removes the tutorial hand even if the press is then ignored
    /// because the cells are locked.
    /// </summary>
    public void OnCellPressed(QuestPopupCell questCell)
    {
        if (tutorialHand != null && questCell != null && questCell == cells[0])
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }

        if (questCell == null || cellsLocked)
        {
            return;
        }

        // While details are locked, the press does nothing. A pending lock becomes a real lock on
        // this press, so the details it opens stay up until UnlockDetails.
        if (!lockDetails)
        {
            if (lockDetailsPending)
            {
                lockDetails = true;
                lockDetailsPending = false;
            }

            // Read before HideDetails clears every cell's flag, so pressing the cell whose details
            // are already open just closes them.
            bool shouldOpenDetails = !questCell.GetQuestDetailsActive();

            HideDetails(ended: false);

            if (!shouldOpenDetails)
                return;

            if (delayRoutine != null)
            {
                StopCoroutine(delayRoutine);
                delayRoutine = null;
            }

            // The popup is built two frames later by DelayedDetailsShow.
            delayRoutine = StartCoroutine(DelayedDetailsShow(questCell));

            // HideDetails shows the reminder again when this flag is true and the details were not
            // closed because the quest ended.
            needToRestoreReminder = storyMomementReminder.Showing;

            if (needToRestoreReminder && !AutoShownNewQuestDetails)
            {
                storyMomementReminder.Hide();
            }   
        }
    }

    public void StoryMomentReminderVisibility(bool show)
    {
        if (show)
        {
            storyMomementReminder.Show();
        }
        else
        {
            storyMomementReminder.Hide();
        }
    }

    /// <summary>
    /// ended true means the quest itself finished, so the reminder stays hidden; false restores it
    /// if opening the details hid it. Listeners get onDetailsHidden before the popup is destroyed.
    /// </summary>
    public void HideDetails(bool ended = true)
    {
        foreach (QuestPopupCell cell in cells)
        {
            if (cell != null)
            {
                cell.SetQuestDetailsActive(false);
            }
        }

        if (ActiveQuestDetailsPopup != null)
        {
            if (onDetailsHidden != null)
                onDetailsHidden(ActiveQuestDetailsPopup.Quest);

            Destroy(ActiveQuestDetailsPopup.gameObject);

            SetDismissButtonActive(false);

            if (needToRestoreReminder && !ended)
            {
                storyMomementReminder.Show();
            }
        }
    }

    /// <summary>
    /// Locks at once when a popup is open; otherwise it arms a pending lock that the next accepted
    /// cell press applies.
    /// </summary>
    public void LockDetails()
    {
        if (ActiveQuestDetailsPopup != null)
        {
            lockDetails = true;
            lockDetailsPending = false;
        }
        else
        {
            lockDetails = false;
            lockDetailsPending = true;
        }
    }

    public void UnlockDetails()
    {
        lockDetailsPending = false;
        lockDetails = false;
    }

    /// <summary>
    /// Keeps cellsLocked and the cell buttons in step; ReplaceOrCreateCell applies the same flag to
    /// cells it configures later.
    /// </summary>
    public void LockCells()
    {
        cellsLocked = true;

        if (cells != null)
        {
            foreach (QuestPopupCell cell in cells)
            {
                if (cell != null)
                {
                    cell.Button.Interactable = false;
                }
            }
        }
    }

    public void UnlockCells()
    {
        cellsLocked = false;

        if (cells != null)
        {
            foreach (QuestPopupCell cell in cells)
            {
                if (cell != null)
                {
                    cell.Button.Interactable = true;
                }
            }
        }
    }

    /// <summary>
    /// Showing takes effect at once. Hiding waits one frame in DelayedDisable, run on
    /// CoroutineHelper's instance, so it still runs if this panel is disabled in the meantime.
    /// </summary>
    void SetDismissButtonActive(bool active)
    {
        if (dismissButtonRoutine != null)
        {
            StopCoroutine(dismissButtonRoutine);
        }

        if (active)
        {
            dismissButton.gameObject.SetActive(active);
        }
        else
        {
            dismissButtonRoutine = CoroutineHelper.Instance.StartCoroutine(DelayedDisable());
        }
    }

    IEnumerator DelayedDisable()
    {
        yield return null;
        dismissButton.gameObject.SetActive(false);
        dismissButtonRoutine = null;
    }

    /// <summary>
    /// Ignored while details are locked.
    /// </summary>
    public void OnDismissButtonPressed()
    {
        if (!lockDetails)
            HideDetails(false);
    }

    /// <summary>
    /// Unless the skip flag is set, the reminder is marked for restoring when a popup is open (and
    /// hidden then) or when its object is inactive in the hierarchy. A set skip flag is cleared by
    /// this call instead.
    /// </summary>
    public void SetStoryMomentReminder(string reminderText)
    {
        storyMomementReminder.SetReminderText(reminderText, true);

        if (!ignoreNextRestoreReminderText)
        {
            if (ActiveQuestDetailsPopup != null) {
                needToRestoreReminder = true;
                storyMomementReminder.Hide();
            }

            if (!storyMomementReminder.gameObject.activeInHierarchy){
                needToRestoreReminder = true;
            }
        }
        else if(ignoreNextRestoreReminderText)
        {
            ignoreNextRestoreReminderText = false;
        }
    }

    public void SetStoryMomentReminderTick(bool ticked)
    {
        if(storyMomementReminder != null)
        {
            storyMomementReminder.SetTick(ticked);
        }
    }

    public void ClearReminderFlag()
    {
        needToRestoreReminder = false;
    }

    /// <summary>
    /// Waits two frames and closes any popup again before building a new one under
    /// questDetailsParent, or under the panel itself.
    /// </summary>
    IEnumerator DelayedDetailsShow(QuestPopupCell questCell)
    {
        yield return null;

        yield return null;

        HideDetails(false);

        Transform parent = questDetailsParent ?? this.transform;
        ActiveQuestDetailsPopup = Instantiate<QuestDetailsPopup>(popupPrefab, parent);

        if (ActiveQuestDetailsPopup != null)
        {
            // Placed 7 world units left of the pressed cell; e.g. a cell at x = 10 puts the popup
            // at x = 3.
            ActiveQuestDetailsPopup.transform.position = questCell.gameObject.transform.position - new Vector3(7f, 0, 0);

            ActiveQuestDetailsPopup.Configure(questCell.Quest);

            SetDismissButtonActive(true);

            questCell.SetQuestDetailsActive(true);

            // Called after the popup exists, so that its progress is filled in as well.
            RefreshProgress();

            if (onDetailsShown != null)
                onDetailsShown(questCell.Quest);
        }
    }

    /// <summary>
    /// After visibility is applied, a reminder that is owed a restore is shown and its flag is
    /// cleared.
    /// </summary>
    public void SetQuestUIVisible(bool questVisible, bool reminderVisible)
    {
        if (questContainer != null)
        {
            questContainer.gameObject.SetActive(questVisible);
        }

        if (storyMomementReminder != null)
        {
            storyMomementReminder.gameObject.SetActive(reminderVisible);
        }

        if (needToRestoreReminder)
        {
            needToRestoreReminder = false;
            StoryMomentReminder.Show();
        }
    }

    /// <summary>
    /// The wait uses real time, so it ignores Time.timeScale. It closes whichever popup is open
    /// when the wait ends.
    /// </summary>
    IEnumerator AutoHideDetails()
    {
        yield return new WaitForSecondsRealtime(autoShowDuration);

        if (ActiveQuestDetailsPopup != null)
        {
            HideDetails(false);
        }
    }
}
