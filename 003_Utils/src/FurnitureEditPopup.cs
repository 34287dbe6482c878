using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Places the edit buttons at a world position and keeps the whole button group inside the canvas.
/// </summary>
public class FurnitureEditPopup : MonoBehaviour
{
    [SerializeField] RectTransform canvasRect;
    [SerializeField] RectTransform buttonParent;
    [SerializeField] Image fill;

    Camera mainCamera;

    [SerializeField] Vector2 offset;

    public void SetFill(float fillAmount)
    {
        fill.fillAmount = fillAmount;
    }

    /// <summary>
    /// The camera is fetched on each call so it follows a camera change.
    /// </summary>
    public void SetPos(Vector3 pos)
    {
        mainCamera = MasterCamera.Instance.MainCam;
        buttonParent.anchoredPosition = GetScreenCoordsFromObject(pos, true);
    }

    /// <summary>
    /// Converts world space position to screen space position that is a percent of this RectTransform to use for anchored position
    /// </summary>
    /// <param name="worldObjPos">The world object position</param>
    /// <param name="clamped">Whether the viewport position is clamped between 0 and 1</param>
    /// <returns>Anchored position of the world coordinates, kept inside the canvas with room for the buttons</returns>
    public Vector3 GetScreenCoordsFromObject(Vector3 worldObjPos, bool clamped)
    {
        Vector2 viewPos = mainCamera.WorldToViewportPoint(worldObjPos);

        if (clamped)
        {
            viewPos = new Vector2(Mathf.Clamp01(viewPos.x), Mathf.Clamp01(viewPos.y));
        }

        // Turns viewport 0 to 1 into anchored coordinates centred on the canvas. On an 800-wide
        // canvas, viewport x 0.25 gives -200.
        Vector2 proportionalPos = new Vector2(viewPos.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f, viewPos.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);

        // The limits are inset by half the button group plus the offset. With an 800 canvas, 200
        // buttons and offset 10, x stays within -290 to 290.
        float clampMinX = -canvasRect.sizeDelta.x / 2 + (buttonParent.sizeDelta.x / 2 + offset.x);
        float clampMaxX = canvasRect.sizeDelta.x / 2 - (buttonParent.sizeDelta.x / 2 + offset.x);
        proportionalPos.x = Mathf.Clamp(proportionalPos.x, clampMinX, clampMaxX);

        float clampMinY = -canvasRect.sizeDelta.y / 2 + (buttonParent.sizeDelta.y / 2 + offset.y);
        float clampMaxY = canvasRect.sizeDelta.y / 2 - (buttonParent.sizeDelta.y / 2 + offset.y);
        proportionalPos.y = Mathf.Clamp(proportionalPos.y, clampMinY, clampMaxY);

        return proportionalPos;
    }
}
