/*
 * A tutorial step that guides the player through three dialogues about exploring a location from
 * the map. PrepareMoment picks the first non-hero kitty in the target room, builds keyword-filled
 * copies of the three dialogue arrays, and sets up the map and lures panels. On a restart it
 * re-enters kitty cam and reopens the map for that kitty. Each dialogue's finish callback drives
 * the next stage. The first forces a location tap and waits for the zoomed view. The second zooms
 * to the location and queues the third. The third zooms again and forces a visit. TriggerMoment
 * completes straight away and returns the lures panel to normal.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentExploreFromMap", fileName = "New Moment.asset")]
public class StoryMomentExploreFromMap : StoryMoment
{
    private RoomManager targetRoom;
    private KittyController targetCat;

    [SerializeField] private DialogueComponent[] firstDialogueComponents;
    /// <summary>
    /// Each filled array holds what GetFilledDialogue returned for the matching serialized array,
    /// and is what the dialogue panel is given.
    /// </summary>
    private DialogueComponent[] firstDialogueComponentsFilled;

    [SerializeField] private DialogueComponent[] secondDialogueComponents;
    private DialogueComponent[] secondDialogueComponentsFilled;

    [SerializeField] private DialogueComponent[] thirdDialogueComponents;
    private DialogueComponent[] thirdDialogueComponentsFilled;

    [SerializeField] private LocationItem location;
    [SerializeField] private string targetRoomName;

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }

        base.PrepareMoment();

        targetRoom = HouseController.Instance.GetRoom(targetRoomName);

        foreach (var t in targetRoom.RoomKitties.KittiesInRoom)
        {
            if (!t.IsHeroCat)
            {
                targetCat = t;
                break;
            }
        }

        // Filling must come after targetCat is chosen, because the replacements read its name and
        // gender pronoun.
        firstDialogueComponentsFilled = GetFilledDialogue(firstDialogueComponents);
        secondDialogueComponentsFilled = GetFilledDialogue(secondDialogueComponents);
        thirdDialogueComponentsFilled = GetFilledDialogue(thirdDialogueComponents);

        var map = PanelManager.Instance.GetPanel<MapPanel>();
        map.LockAll(false);

        var lures = PanelManager.Instance.GetPanel<LuresPanel>();
        lures.ForceVisit();

        if (firstMomentAfterRestart)
        {
            MasterCamera.Instance.EnterKittyCam(targetCat);

            // FirstOrDefault yields null when no collected cat shares the target kitty's catId.
            MapManager.Instance.CurrentExplorerKitty = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId.Equals(targetCat.Attributes.catId));
            map.Show();
        }

        StoryMomentManager.Instance.StartCoroutine(ShowFirstDialogue());
    }

    private DialogueComponent[] GetFilledDialogue(DialogueComponent[] original)
    {
        // ToArray gives a new array of the same length. Each entry then gets replacements for
        // [CatName], [CatGender] and [SuburbName] from the target cat and the location's NameText,
        // and an empty source gives an empty result.
        var withValues = original.ToArray();
        for (var i = 0; i < withValues.Length; i++)
        {
            withValues[i].AddKeywords(new[]
            {
                new Translation.KeyWordReplacement()
                {
                    key= "[CatName]",
                    value = targetCat.Attributes.Name
                },
                new Translation.KeyWordReplacement()
                {
                    key= "[CatGender]",
                    value = targetCat.Attributes.GenderPronoun
                },
                new Translation.KeyWordReplacement()
                {
                    key= "[SuburbName]",
                    value = location.NameText
                }

            });
            
        }

        return withValues;
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        // The trigger ends the moment immediately; the dialogue chain started in PrepareMoment is
        // not stopped here.
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();

        var lures = PanelManager.Instance.GetPanel<LuresPanel>();
        lures.ReturnToNormal();
    }

    private IEnumerator ShowFirstDialogue()
    {
        yield return new WaitForSecondsRealtime(2f);
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude,
            firstDialogueComponentsFilled, FirstDialogueComplete, true);
    }

    private void FirstDialogueComplete()
    {
        // ZoomedViewShown is registered before the forced tap, so the zoomed view opening leads on
        // to the second dialogue.
        MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(ZoomedViewShown);
        var map = PanelManager.Instance.GetPanel<MapPanel>();
        
        map.ForceTapLocation(null);
    }

    private void ZoomedViewShown(bool shown)
    {
        // A false value is ignored. On true, the delegate is cleared after queuing the second
        // dialogue, so further zoom changes do not start it again.
        if (shown)
        {
            var map = PanelManager.Instance.GetPanel<MapPanel>();
            map.LockAll(false);
            StoryMomentManager.Instance.StartCoroutine(ShowSecondDialogue());

            MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(null);
        }
    }

    private IEnumerator ShowSecondDialogue()
    {
        yield return new WaitForSecondsRealtime(1f);
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude,
            secondDialogueComponentsFilled, SecondDialogueComplete, true);
    }

    private void SecondDialogueComplete()
    {
        // Zooms to the map location matched to the LocationItem before the third dialogue starts
        // two real-time seconds later.
        MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(location));

        var map = PanelManager.Instance.GetPanel<MapPanel>();
        map.LockAll(false);

        StoryMomentManager.Instance.StartCoroutine(ShowThirdDialogue());
    }

    private IEnumerator ShowThirdDialogue()
    {
        yield return new WaitForSecondsRealtime(2f);
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude,
            thirdDialogueComponentsFilled, ThirdDialogueComplete, true);
    }

    private void ThirdDialogueComplete()
    {
        // The zoom is repeated after the last dialogue before the map forces the visit.
        MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(location));

        var map = PanelManager.Instance.GetPanel<MapPanel>();
        map.ForceVisit();
    }
}
