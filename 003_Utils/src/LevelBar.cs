/*
 * Drives the player level slider. Clicking it opens the HUD's XP display while below max level.
 * Animate fills the bar as a 0 to 1 fraction, with a level-up path that first fills the old level
 * and then animates the new one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LevelBar : MonoBehaviour {
    [SerializeField] private Slider levelSlider = null;

    private void OnMouseDown() {
        if (PlayerLevel.Instance.Level.Value < PlayerLevel.Instance.MaxLevel) {
            PanelManager.Instance.GetPanel<HUDPanel>().ShowXP();
        }
    }

    private void UpdateProgress(float progress) {
        levelSlider.minValue = 0f;
        levelSlider.maxValue = 1f;

        levelSlider.value = progress;
    }

    #region Animation

    private IEnumerator AnimateProgress(float start, float end) {
        // Advances by real elapsed seconds, so the fraction rises at one unit per second: 0.25 to
        // 0.75 takes about half a second; a start above end skips straight to end.
        for (float progress = start; progress <= end; progress += Time.unscaledDeltaTime)
        {
            UpdateProgress(progress);
            yield return null;
        }

        UpdateProgress(end);
        yield return null;
    }

    private IEnumerator AnimateProgress(int start, int end, int max) {
        yield return StartCoroutine(AnimateProgress((float)start / (float)max, (float)end / (float)max));
    }

	private IEnumerator AnimateTo(int current, int updated, bool overflow) {
        // Level-up: waits for passive rewards to finish, fills the old level to full, pauses 0.2
        // scaled seconds, animates 0 to updated against the next level's points, pauses again,
        // then waits until item placement leaves edit mode.
        if (overflow) {

            while(HouseController.Instance.IsCollectingPassiveRewards){
                yield return 0;
            }

            yield return StartCoroutine(AnimateProgress(current, PlayerLevel.Instance.PointsForCurrentLevel, PlayerLevel.Instance.PointsForCurrentLevel));
            yield return new WaitForSeconds(0.2f);
            yield return StartCoroutine(AnimateProgress(0, updated, PlayerLevel.Instance.PointsForNextLevel));
            yield return new WaitForSeconds(0.2f);
            while(HouseController.Instance.ItemPlacement.CurrentEditMode != ItemPlacement.EditModes.None){
                yield return new WaitForEndOfFrame();
            }
        } else {
            yield return StartCoroutine(AnimateProgress(current, updated, PlayerLevel.Instance.PointsForNextLevel));
        }
    }

    public void Animate(int current, int updated, bool overflow = false) {
        if (gameObject.activeInHierarchy) {
            StartCoroutine(AnimateTo(current, updated, overflow));
        }
    }

    #endregion
}
