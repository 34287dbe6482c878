/*
 * A story moment asset that opens the ObjectPopupPanel for itself, with TriggerComplete as the
 * callback. The direct cast requires GetPanel to return an ObjectPopupPanel.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Object.asset", menuName = "KittyKeeper/StoryMoments/MomentObject")]
public class StoryMomentObject : StoryMoment
{
    
    public override bool IsUIMoment()
    {
        return true;
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        ((ObjectPopupPanel)Singleton<PanelManager>.Instance.GetPanel(typeof(ObjectPopupPanel))).ShowObjectPopup(this, TriggerComplete);
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
