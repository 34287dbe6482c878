/*
 * A list row for a story step. Configure stores a translation key and sets the completion tick.
 * Start translates the key and sizes the row to the text's preferred height. Configure must run
 * before Start, because Start reads the stored key.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoryOverviewCell : MonoBehaviour 
{
    [SerializeField]
    private TextMeshProUGUI content = null;
    [SerializeField]
    private GameObject tick = null;

    private string text;

    public void Configure(bool complete, string text)
    {
        this.text = text;

        if (tick != null)
        {
            tick.SetActive(complete);
        }
    }

    private void Start()
    {
        // The key is translated here, once, rather than in Configure.
        content.text = Translation.Get(text);
        var cachedRectSize = Vector2.zero;

        var rectTransform = GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            cachedRectSize = rectTransform.sizeDelta;
            // The row's height follows the text's preferred height and its width is kept. The
            // LayoutElement gets the same height so a parent layout group uses it. Without a
            // RectTransform, the height stays 0.
            cachedRectSize.y = content.preferredHeight;
            rectTransform.sizeDelta = cachedRectSize;
        }

        var layoutElement = GetComponent<LayoutElement>();
        if (layoutElement != null)
        {
            layoutElement.preferredHeight = cachedRectSize.y;
        }
    }
}
