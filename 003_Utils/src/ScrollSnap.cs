/*
 * Snaps a horizontal grid in a ScrollRect to the nearest cell. TouchUp sets a target, Update eases
 * the content there, and the child at the snap point grows toward 1.5x.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollSnap : MonoBehaviour
{
    private GridLayoutGroup grid;
    private RectTransform rect;
    private ScrollRect scrollRect;

    private Vector2 targetPos;
    private bool done;
    private float t;

    private void Start()
    {
        grid = GetComponent<GridLayoutGroup>();
        rect = GetComponent<RectTransform>();
        scrollRect = transform.parent.parent.GetComponent<ScrollRect>();
        // The width is childCount + 2 cells plus childCount - 1 gaps, so 5 cells of 100 with 10
        // spacing give 740.
        rect.sizeDelta = new Vector2((transform.childCount + 2) * grid.cellSize.x + (transform.childCount - 1) * grid.spacing.x, rect.sizeDelta.y);
    }

    void Update()
    {
        t = Time.deltaTime * 15.0f;

        if (t > 1.0f)
            t = 1.0f;

        // Above 800 px/s the target is set during the swipe, but easing waits until the speed
        // drops.
        if (Mathf.Abs(scrollRect.velocity.x) > 800.0f && !done) // Snap While Dragging If Swiping Super Fast
        {
            TouchUp();
        }
        if (!done)
        {
            if (Mathf.Abs(scrollRect.velocity.x) < 800.0f && done == false)
            {
                rect.localPosition = Vector2.Lerp(rect.localPosition, targetPos, t);

                if (Vector3.Distance(rect.localPosition, targetPos) < 0.001f)
                {
                    rect.localPosition = targetPos;
                    done = true;
                }
            }
        }

        // The pitch is cell size plus spacing. For x = -230 with pitch 110, the position rounds to
        // -220, which gives snapPos.x 220, and a child must match that value exactly.
        Vector2 snapPos = new Vector2(Mathf.Round(rect.localPosition.x / (grid.cellSize.x + grid.spacing.x)) * (grid.cellSize.x + grid.spacing.x) * (-1), 0.0f);
        

        for (int i = 0; i < transform.childCount; i++)
        {
            Transform obj = transform.GetChild(i);

            if(obj.localPosition.x == snapPos.x)
            {
                obj.localScale = Vector3.Lerp(obj.localScale, new Vector3(1.5f, 1.5f, 1.0f), t);
            }
            else
            {
                obj.localScale = Vector3.Lerp(obj.localScale, new Vector3(1.0f, 1.0f, 1.0f), t);
            }
        }
    }

    private void TouchDown()
    {
        // Setting done stops the easing, so Update no longer moves the content.
        done = true;
    }

    private void TouchUp()
    {
        float newX = (Mathf.Round(rect.localPosition.x / (grid.cellSize.x + grid.spacing.x)) * (grid.cellSize.x + grid.spacing.x));
        // Caps the offset at half the width left over after the viewport, keeping its sign: (740 -
        // 300) / 2 gives 220.
        newX = Mathf.Sign(newX) * Mathf.Min(Mathf.Abs(newX), (rect.rect.width - scrollRect.GetComponent<RectTransform>().rect.width) / 2);
        targetPos = new Vector2(newX, 0.0f);

        done = false;
    }
}
