/*
 * A key/value text row whose value can switch between two shared font materials to highlight it.
 */
using TMPro;
using UnityEngine;

public class ProfileCell : MonoBehaviour
{

    [SerializeField]
    private TextMeshProUGUI key;
    public string Key { get { return key.text; } }

    [SerializeField]
    private TextMeshProUGUI value;
    public string Value { get { return value.text; } }

    [SerializeField]
    private Material regularMaterial;
    [SerializeField]
    private Material highlightMaterial;

    public void Configure(string title, string info)
    {
        if (key != null)
        {
            key.text = title;
        }
        if (value != null)
        {
            value.text = info;
        }

        // Configuring always clears any highlight left from earlier use.
        HighlightCell(false);
    }

    public void HighlightCell(bool highlight = true)
    {
        // Both materials must be assigned; if either is missing, highlighting does nothing.
        if (highlightMaterial == null || regularMaterial == null)
        {
            return;
        }

        if (value != null)
        {
            value.fontSharedMaterial = highlight ? highlightMaterial : regularMaterial;
        }
    }
}
