/*
 * Opening dialogue moment that chains three panels through callbacks. Preparing shows the dialogue
 * with TriggerMoment as its callback, and TriggerMoment opens the cat chooser. The chooser's
 * callback opens the adopted-kitty panel for the selected cat, whose callback reports an analytics
 * event and completes the moment. If any of the panels is missing, the chain stops without
 * completing.
 */
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentIntroInheritedMansion")]
public class StoryMomentIntroInheritedMansion : StoryMomentDialogue
{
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

        base.PrepareMoment(firstMomentAfterRestart);

        DialoguePanel dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();

        if (dialoguePanel != null)
        {
            // TriggerMoment runs through the dialogue panel's callback, not directly from here.
            dialoguePanel.ShowDialogue(dialogueCharacter, dialogue, TriggerMoment);
        }
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        MKLog.Log("Trigger dialogue moment: ("+Time.frameCount+")" + name);

        //Show choose cat panel
        ShowAdoptionPanel();
    }

    void ShowAdoptionPanel()
    {
        ChooseCatPanel chooseCatPanel = Singleton<PanelManager>.Instance.GetPanel<ChooseCatPanel>();
        if (chooseCatPanel == null)
        {
            return;
        }

        chooseCatPanel.ConfigureWithCats(PlayerDataManager.Instance.ChooseCats.Kitties, delegate
        {

            // The selection is read from PlayerKitties.Instance.SelectedKitty when the chooser's
            // callback runs, then looked up as a KittyItem.
            KittyItem selecteKitty = KittyManager.Instance.GetKittyItem(PlayerKitties.Instance.SelectedKitty.catId);

            //Show adopted kitty panel
            AdoptedKittyPanel adoptedKittyPanel = Singleton<PanelManager>.Instance.GetPanel<AdoptedKittyPanel>();
            if (adoptedKittyPanel != null)
            {
                adoptedKittyPanel.ShowWithKitty(selecteKitty, delegate
                {
                    var customAnalyticsData = new Dictionary<string, object>();
                    // The analytics payload holds one entry: the cat's generated or user-defined
                    // name.
                    customAnalyticsData.Add("name", selecteKitty.Attributes.GeneratedOrUserDefinedName);
                    MKAnalytics.ReportKittyEvent("ftu_cat_adopted", customAnalyticsData);

                    TriggerComplete();
                });
            }

        });
    }

    protected override void TriggerComplete()
    {
        Debug.LogFormat("StoryMomentDialogue TriggerComplete called {0} ", Time.frameCount);
        base.TriggerComplete();
    }

    public override void SetReminder()
    {
        // An empty override, so no reminder is set for this moment.
        return;
    }
}
