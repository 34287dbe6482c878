/*
 * Turns the base button into a checkbox that flips its state on each click and shows either a
 * checked or an unchecked object to match.
 */
using TMPro;
using UnityEngine;

public class KittyToggleButton : KittyButton
{
    [SerializeField] private GameObject checkedObject;
    [SerializeField] private GameObject uncheckedObject;
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private bool isChecked;

    public string ButtonText {
        // Without a text reference, reading gives null and setting does nothing.
        get { return text == null ? null : text.text; }
        set { if (text != null) { text.text = value; } }
    }

    protected override void OnClick()
    {
        // Flipped before the base call so click listeners already see the new state.
        IsChecked = !isChecked;
        base.OnClick();
    }

    public void SetState (bool isChecked) {
        IsChecked = isChecked;        
    }

    public bool IsChecked
    {
        get { return isChecked; }
        set { 
            isChecked = value;
            if(uncheckedObject != null)
            {
                uncheckedObject.SetActive(!isChecked);
            }
            if (checkedObject != null)
            {
                checkedObject.SetActive(isChecked);
            }
        }
    }
}
