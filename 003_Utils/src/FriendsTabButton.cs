/*
 * A friends-panel tab that starts deselected and swaps sprites on Select and Deselect. On press it
 * asks the FriendsPanel held by PanelManager to select it, and the panel first deselects every
 * tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendsTabButton : KittyButton
{
    [SerializeField]
    private Image tabIcon;
    [SerializeField] private Sprite selectedSprite;
    [SerializeField] private Sprite deselectedSprite;
    private Image buttonImage;

    protected override void Awake()
    {
        buttonImage = GetComponentInChildren<Image>();
        Deselect();
    }

    public void Select()
    {
        if (buttonImage != null)
        {
            buttonImage.sprite = selectedSprite;
        }
        // Locking the selected tab stops it from being pressed again.
        Interactable = false;
    }

    public void Deselect()
    {
        if (buttonImage != null)
        {
            buttonImage.sprite = deselectedSprite;
        }
        Interactable = true;
    }

    public void TabPressed()
    {
        Singleton<PanelManager>.Instance.GetPanel<FriendsPanel>().TabSelected(this);
    }
}
