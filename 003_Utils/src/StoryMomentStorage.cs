/*
 * A storage story moment. It plays the first two dialogue entries, then opens the map on the
 * mystery island. It subscribes to the map's return-to-house delegate and completes 0.5 s after
 * that delegate fires, reporting to the current group and unsubscribing.
 */
using MKClassLibrary;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TorvaRa;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentStorage", fileName = "New StoryMomentStorage.asset")]
public class StoryMomentStorage : StoryMoment
{
    public DialogueComponent[] dialogueComponents;

    private DialoguePanel DialoguePanel
    {
        get
        {
            return PanelManager.Instance.GetPanel<DialoguePanel>();
        }
    }

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(false);

        // Removing before adding keeps a single handler; `TriggerComplete` removes it.
        MapManager.Instance.returnToHouseDelegate -= OnReturnToMap;
        MapManager.Instance.returnToHouseDelegate += OnReturnToMap;

        // Only entries 0 and 1 are played, so the array needs at least two items.
        DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.FiskLofoten, new DialogueComponent[] { dialogueComponents[0], dialogueComponents[1] }, () =>
		{
            KittyCard? card = null;
            List<KittyCard> list = KittyCardManager.Instance.GetCardList(KittyCardManager.KittyCardSort.None, KittyCard.Owned);
            if (list.Count > 0)
                card = list[0];

            // Go to map
            MapPanel mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
            // The moment stays open after this; it completes only once the return-to-house
            // delegate fires.
            mapPanel.Show();
            mapPanel.OnMysteryIsland();

        });
    }

    /// <summary>
    /// Completion is delayed 0.5 s in real time, with the coroutine hosted on `HouseController`.
    /// </summary>
    private void OnReturnToMap()
    {
        HouseController.Instance.StartCoroutine(DelayTriggerComplete(0.5f));
    }

    IEnumerator DelayTriggerComplete(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        TriggerComplete();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        // Unsubscribes first so later returns to the house do not complete this moment again.
        MapManager.Instance.returnToHouseDelegate -= OnReturnToMap;

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
        base.TriggerComplete();
    }

    public override void SetReminder()
    {
	}
}
