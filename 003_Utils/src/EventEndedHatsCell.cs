/*
 * Shows one hat sprite when an event ends; RevealCell fires the Animator's Activate trigger and is
 * skipped when no Animator is attached.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class EventEndedHatsCell : MonoBehaviour
{
    [SerializeField]
    private Image item;

    public void ConfigureCell(Sprite sprite)
    {
        this.item.sprite = sprite;
    }

    public void RevealCell()
    {
        if (GetComponent<Animator>() != null)
            GetComponent<Animator>().SetTrigger("Activate");
    }
}
