/*
 * Drives a chest HUD. Each frame it spins a light-ray image, writes the localized reset countdown
 * from KittyChestsManager, refreshes the rewards popup cells, and moves the rays onto the first
 * chest whose state is Locate. ShowChestHUD is the outside entry point: it configures the popup,
 * shows or hides the HUD and its children together, and can ask the manager to reset chests
 * afterwards. All chest data is read from the KittyChestsManager singleton, and the component
 * keeps no chest state of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChestHud : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI resetTime = null;

    [SerializeField]
    private ChestRewardsPopup rewardsPopup = null;
    [SerializeField]
    private Image lightRays = null;

    [SerializeField]
    private Transform[] lightRayPositions = null;

    /// <summary>
    /// Joins the translated "resets in" label and the manager's formatted time with a space. Update
    /// rebuilds it every frame.
    /// </summary>
    private string ResetChestsRemainingTime
    {
        get
        {
            return string.Format("{0} {1}", Translation.Get("Panels/MapPanel/ResetsInText"), Singleton<KittyChestsManager>.Instance.GatherDateTimeFormat());
        }
    }

    /// <summary>
    /// The reset runs after the HUD has been shown or hidden. The cells refreshed just before it
    /// therefore show the pre-reset state until the next Update.
    /// </summary>
    public void ShowChestHUD(bool show = true, bool reset = false)
    {
        if (rewardsPopup != null)
        {
            rewardsPopup.Configure();
        }

        UpdateCells();

        if (resetTime != null)
        {
            resetTime.gameObject.SetActive(show);
        }

        if (rewardsPopup != null)
        {
            rewardsPopup.gameObject.SetActive(show);
        }

        gameObject.SetActive(show);

        if (reset)
        {
            Singleton<KittyChestsManager>.Instance.ResetChests();
        }
    }

    private void Update()
    {
        if (lightRays != null)
        {
            // A rate of -50 times unscaledDeltaTime turns the rays about 50 degrees per second
            // clockwise. It ignores Time.timeScale, so the rays keep turning while the game is
            // paused.
            lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);

        }

        if (resetTime != null)
        {
            resetTime.text = ResetChestsRemainingTime;
        }

        UpdateCells();

        var kittyChestsManager = Singleton<KittyChestsManager>.Instance;
        if (lightRays != null)
        {
            var chestCellAvailable = kittyChestsManager.CanFindChestCells();
            lightRays.gameObject.SetActive(chestCellAvailable);
            if (chestCellAvailable)
            {
                // The index counts chests before the first Locate entry. For example, states
                // [Found, Locate, ...] give index 1, so the rays sit on lightRayPositions[1]. The
                // array is read in the same order as FoundChests.
                var lightRayPositionIndex = 0;
                foreach (var chestItem in kittyChestsManager.FoundChests)
                {
                    if (chestItem.foundState == KittyChestsManager.ChestFoundStates.Locate)
                        break;
                    lightRayPositionIndex++;
                }
                lightRays.transform.position = lightRayPositions[lightRayPositionIndex].position;
            }
        }
    }

    /// <summary>
    /// Only forwards to the popup. It is called from ShowChestHUD and from every Update, so the
    /// popup cells are re-configured each frame.
    /// </summary>
    public void UpdateCells()
    {
        if (rewardsPopup != null)
        {
            rewardsPopup.UpdateCells();
        }
    }
}
