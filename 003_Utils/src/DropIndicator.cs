/*
 * Switches a single UI image between an Inspector-assigned drop sprite and a no-drop sprite on
 * request.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropIndicator : MonoBehaviour
{
    [SerializeField]
    private Image image = null;

    [SerializeField]
    private Sprite dropSprite = null;

    [SerializeField]
    private Sprite noDropSprite = null;

    public void ShowDrop ()
    {
        image.sprite = dropSprite;
    }

    public void ShowNoDrop ()
    {
        image.sprite = noDropSprite;
    }
}
