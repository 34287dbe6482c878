/*
 * A grid cell for one toy. Configure shows the toy's image and hides the lock icon and level.
 * OnSelection passes the toy to the delegate given in Configure, if there is one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ToyCell : MonoBehaviour
{
    [SerializeField]
    private Image itemImage = null;
    [SerializeField]
    private Image lockIcon = null;
    [SerializeField]
    private TextMeshProUGUI lockLevel = null;

    private ToyItem toy;

    public delegate void SelectionDelegate(ToyItem toy);
    public SelectionDelegate selectionDelegate;

    /// <summary>
    /// The delegate is replaced on each call. Passing null makes OnSelection do nothing.
    /// </summary>
    public void Configure(ToyItem toy, SelectionDelegate selectionDelegate)
    {
        this.toy = toy;
        this.selectionDelegate = selectionDelegate;

        // Only owned toys are listed, so none is locked.
        itemImage.sprite = toy.Image;
        lockIcon.gameObject.SetActive(false);
        lockLevel.gameObject.SetActive(false);
    }

    public void OnSelection()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate(toy);
        }
    }
}
