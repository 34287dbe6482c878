using UnityEngine;

/// <summary>
/// Panel that shows a 3D object through the story moment camera and reports back when the player
/// closes it.
/// </summary>
public class ObjectPopupPanel : Panel
{
    public delegate void ObjectPopupCompleteDelegate();

    private ObjectPopupCompleteDelegate objectPopupComplete;

    public ObjectPopupPanel() : base()
    {
    }

    public void ShowObjectPopup(StoryMomentObject objectMoment, ObjectPopupCompleteDelegate objectPopupComplete = null)
    {
        // The prefab is loaded and instanced before Show, so the object is already in place when
        // the panel appears.
        StoryMomentManager.Instance.ObjectMomentCamera.ShowObject(GetPrefabForObjectPopup(objectMoment));

        this.objectPopupComplete = objectPopupComplete;

        Show();
    }

    private GameObject GetPrefabForObjectPopup(StoryMomentObject objectMoment)
    {
        string prefabId = objectMoment.MomentId;

        // Loads from Resources under StoryMomentObjects, named by the moment id; a missing prefab
        // makes Resources.Load return null.
        return Resources.Load<GameObject>("StoryMomentObjects/" + prefabId);
    }

    public void CloseDialogue()
    {
        // The panel and its object are hidden before the callback runs, so a callback that opens
        // another panel or object is not covered or hidden by this one.
        Hide();
        StoryMomentManager.Instance.ObjectMomentCamera.HideObject();

        if (objectPopupComplete != null) {
            objectPopupComplete();
        }
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    /// <summary>
    /// Back is ignored so the popup can only be left through CloseDialogue.
    /// </summary>
    public override void OnBackPressed()
    {
        // do nothing
    }
}
