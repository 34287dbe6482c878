/*
 * Shows one findable reward as an icon cell. Configure puts the sprite on the ManagedImage of the
 * same object and hides the found badge. It tints the image black when the reward is not found and
 * white when it is. A stored parameterless callback runs from OnSelect and is dropped in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapFindableCell : MonoBehaviour
{
    [SerializeField]
    private Image foundBadge;

    public void Configure(ManagedSprite.ParameterWrapper spriteParameterWrapper, bool found = false)
    {
        ManagedImage managedImage = GetComponent<ManagedImage>();
        
        if (managedImage != null)
        {
            managedImage.SetSprite(spriteParameterWrapper);
            managedImage.preserveAspect = true;
        }
        
        foundBadge.gameObject.SetActive(false);

        if (!found)
        {
            // Unfound items are drawn black; found items are reset to white below.
            managedImage.color = UnityEngine.Color.black;
        }
        else
        {
            managedImage.color = UnityEngine.Color.white;
        }
    }

    public delegate void SelectionDelegate();
    SelectionDelegate selectionDelegate;

    /// <summary>
    /// Calling this with no argument clears the callback, so a later OnSelect does nothing.
    /// </summary>
    public void SetSelectionDelegate(SelectionDelegate selectionDelegate = null)
    {
        this.selectionDelegate = selectionDelegate;
    }

    private void OnDestroy()
    {
        selectionDelegate = null;
    }

    public void OnSelect()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate.Invoke();
        }
    }
}
