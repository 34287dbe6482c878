/*
 * Adds a TextMeshPro label to the base button, with its text set and read directly.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KittyTextButton : KittyButton
{
    [SerializeField] private TextMeshProUGUI buttonText;

    public void SetText(string text)
    {
        buttonText.text = text;
    }

    public string GetText()
    {
        return buttonText.text;
    }
}
