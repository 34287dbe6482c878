/*
 * Shows a cat's name and sprite in a cell. SetCat stores the cat and draws it at once only while
 * the object is active in the hierarchy; otherwise it makes the image transparent. When the object
 * is enabled, it redraws the stored cat at the end of that frame, and disabling it makes the image
 * transparent again.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class MapVisitCatCell : MonoBehaviour
{
    [SerializeField] private ManagedImage catImage;
    [SerializeField] TextMeshProUGUI catName;

    private CustomKittyAttributes kitty;

    public void SetCat(CustomKittyAttributes cat)
    {
        kitty = cat;
        if (gameObject.activeInHierarchy)
        {
            UpdateCatDetails(kitty);
        }
        else
        {
            CleanUp();
        }

        
    }

    void OnEnable () {
        StartCoroutine (LoadCatSprite ());
    }

    IEnumerator LoadCatSprite () {
        yield return new WaitForEndOfFrame ();
        UpdateCatDetails(kitty);
    }

    private void UpdateCatDetails(CustomKittyAttributes cat)
    {
        catName.text = cat.Name;
        catImage.SetSprite(ManagedSprite.GetParameterWrapper(cat, true, SpriteManager.TransparentSprite));
        catImage.preserveAspect = true;
    }

    private void CleanUp()
    {
        catImage.SetSpriteAsTransparent();
    }

    private void OnDisable()
    {
        CleanUp();
    }
}
