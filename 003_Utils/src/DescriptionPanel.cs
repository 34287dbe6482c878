/*
 * A panel that shows a title and an optional description, then hides itself after one real-time
 * second. Configure sets the texts and calls Show, and the OnShow override starts the hide timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class DescriptionPanel : Panel
{
    [SerializeField]
    private TextMeshProUGUI itemTitle = null;
    [SerializeField]
    private TextMeshProUGUI itemDescription = null;

    public void Configure(string title, string description = null)
    {
        itemTitle.text = title;
        itemDescription.text = description;
        // The description object is hidden when description is null or empty, so a title-only call
        // shows just the title.
        itemDescription.gameObject.SetActive(!string.IsNullOrEmpty(description));

        Show();
    }

    protected override void OnShow()
    {
        base.OnShow();
        StartCoroutine(HideAfterDelay(1f));
    }

    private IEnumerator HideAfterDelay(float time)
    {
        // Waits in real time, so the timer still runs out when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(time);
        Hide();
    }

    protected override void OnHide()
    {
        base.OnHide();
    }
}
