/*
 * Lists a single cat with its name, image and an exploring marker. The find button either opens
 * the map at the location the cat is exploring or moves the camera to the cat in the house. An
 * optional extra callback set through SetFindDelegate runs first.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CatListCell : MonoBehaviour
{
    [SerializeField]
    private ManagedImage catImage;
    [SerializeField]
    private TMPro.TextMeshProUGUI catName;
    [SerializeField]
    private KittyButton findButton;
    [SerializeField]
    private Image exploreImage;

    private CustomKittyAttributes attributes;
    public Action findDelegate;

    #region Public Methods

    public void Configure(CustomKittyAttributes attributes)
    {
        this.attributes = attributes;
        catName.text = attributes.Name;
        catImage.SetSprite(ManagedSprite.GetParameterWrapper(attributes, true, SpriteManager.TransparentSprite));
        exploreImage.gameObject.SetActive(attributes.exploring);
        // Find applies only to cats that are in a room or out exploring, so the button is hidden
        // otherwise.
        findButton.gameObject.SetActive(attributes.placed || attributes.exploring);
    }

    public void SetFindDelegate(Action findDelegate)
    {
        this.findDelegate = findDelegate;
    }

    /// <summary>
    /// Handle when the locate button is pressed
    /// </summary>
    public void OnFind()
    {
        if (findDelegate != null)
        {
            // Runs before the navigation below, whichever branch is taken.
            findDelegate();
        }

        if (attributes.exploring)
        {
            var mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            if (mapPanel != null)
            {
                mapPanel.ShowWithLocation(attributes.locationObject);
            }
        }
        else
        {
            var kittyGameObject = HouseController.Instance.FindCatInRooms(attributes.catId);
            // Started on the camera's MonoBehaviour rather than this cell, so the coroutine is
            // tied to the camera object's lifetime, not this cell's.
            MasterCamera.Instance.StartCoroutine(SetCamNode(kittyGameObject));
        }
    }

    private IEnumerator SetCamNode(GameObject newKitty)
    {
        // Waits for the end of the current frame before switching the camera to the cat's
        // controller.
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>(), false);
    }
    #endregion
}
