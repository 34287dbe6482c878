/*
 * Shows a cat's level and XP on a slider and animates the fill when XP is added, raising the level
 * when the target reaches the current level's requirement. Configure binds the cat and animates
 * from zero to its stored XP. Animate then adds points and runs an optional one-shot callback when
 * done. After each animation the cat's level and XP are written back and saved through
 * PlayerKitties.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LevelProgress : MonoBehaviour
{
    [SerializeField]
    private Slider levelSlider;
    [SerializeField]
    private TMPro.TextMeshProUGUI levelCurrent;
    [SerializeField]
    private TMPro.TextMeshProUGUI levelProgress;

    private CustomKittyAttributes kitty;
    private LevelUpDelegate levelUpDelegate;
    private LevelUpAnimationDelegate levelUpAnimationDelegate;

    #region Properties

    private int PointsForPreviousLevel
    {
        get
        {
            // Requirement for the level below the cat's current one, taken from the level manager
            // by rarity.
            return Singleton<CatLevelManager>.Instance.CalculateXPRequiredForLevel(kitty.level - 1, kitty.rarity);
        }
    }

    private int pointsForCurrentLevel
    {
        get
        {
            return Singleton<CatLevelManager>.Instance.CalculateXPRequiredForLevel(kitty.level, kitty.rarity);
        }
    }

    public int PointsForCurrentLevel
    {
        get
        {
            return pointsForCurrentLevel;
        }
    }

    #endregion

    #region Public Methods

    public void Configure(ref CustomKittyAttributes kitty, LevelUpDelegate levelUpDelegate = null)
    {
        // Stops any animation still running for a previously configured cat before rebinding.
        StopAllCoroutines();
        this.kitty = kitty;
        this.levelUpDelegate = levelUpDelegate;
        Animate(0, kitty.levelXP);
        UpdateProgressText();
    }

    #endregion

    #region Private Methods

    private void UpdateProgress(float progress)
    {
        levelSlider.minValue = 0.0f;
        levelSlider.maxValue = 1.0f;
        // Progress is a fraction of the current level's requirement, so the slider range is fixed
        // to 0..1.
        levelSlider.value = progress;
    }

    private void UpdateProgressText()
    {
        levelCurrent.text = kitty.level.ToString();
        levelProgress.text = string.Format("{0} / {1}", kitty.levelXP, PointsForCurrentLevel);
    }

    public void Animate(int current, int updated, LevelUpAnimationDelegate levelUpAnimationDelegate = null)
    {
        this.levelUpAnimationDelegate = levelUpAnimationDelegate;

        // When the object is inactive, no coroutine starts and the stored callback is not run.
        if (gameObject.activeInHierarchy)
        {
            // Overflow is decided against the current requirement; e.g. 3 XP plus 1 with 4 needed
            // gives 4 ≥ 4, so the level goes up.
            StartCoroutine(AnimateTo(current, current + updated, current + updated >= PointsForCurrentLevel));
        }
    }

    private IEnumerator AnimateTo(int current, int update, bool overflow)
    {
        //Animate to max if the points are overflowing
        if (overflow)
        {
            // Fills to full first, pauses, then raises the level, so the properties used
            // afterwards read the new level's requirement.
            yield return StartCoroutine(AnimateExperience(current, PointsForCurrentLevel, PointsForCurrentLevel));
            yield return new WaitForSecondsRealtime(0.2f);
            kitty.level++;

            //Animate the remainder
            yield return StartCoroutine(AnimateExperience(0, update - (PointsForPreviousLevel - (PointsForPreviousLevel - update)), PointsForCurrentLevel));
            yield return new WaitForSecondsRealtime(0.2f);
            kitty.levelXP = update - (PointsForPreviousLevel - (PointsForPreviousLevel - update));
        }
        else
        {
            //Animate over current range
            yield return StartCoroutine(AnimateExperience(current, update, PointsForCurrentLevel));
            // Without overflow only XP changes; the level stays as it is.
            kitty.levelXP = update;
        }

        // Saved after either branch, so the new level or XP persists before the callbacks run.
        PlayerKitties.Instance.SaveCats(false);
        UpdateProgressText();

        if (overflow)
        {
            // The level-up sound and callback fire only when the level went up, and before the
            // completion callback.
            TorvaRa.MKAudioManager.Play("LevelUp", "Sounds", false, 1, -1);
            if (levelUpDelegate != null)
            {
                levelUpDelegate();
            }
        }

        if (levelUpAnimationDelegate != null)
        {
            levelUpAnimationDelegate();
        }
        // Cleared so a finished animation cannot trigger the same callback twice.
        levelUpAnimationDelegate = null;
    }

    private IEnumerator AnimateExperience(int start, int end, int max)
    {
        // Steps by real time in fraction units, so a full 0-to-1 fill takes about one second
        // regardless of time scale. E.g. 2 to 4 of 8 goes from 0.25 to 0.5, about a quarter
        // second.
        for (float i = (float)start/max; i <= (float)end/max; i += Time.unscaledDeltaTime)
        {
            UpdateProgress(i);
            yield return null;
        }
        yield return null;
    }

    #endregion

    #region Delegates

    /// <summary>
    /// A delegate used after the progress bar is done animating
    /// </summary>
    public delegate void LevelUpAnimationDelegate();

    /// <summary>
    /// A delegate used when the kitty levels up
    /// </summary>
    public delegate void LevelUpDelegate();

    #endregion

    #region Audio

    private void PlayProggess()
    {
        TorvaRa.MKAudioManager.Play("LevelSparkle", "Sounds", false, 1, -1);
    }
    #endregion Audio
}
