/*
 * Shows the player's candy total using the currency art of a special event's theme. The object
 * hides itself in Awake. Each later OnEnable picks the uncompleted event from SpecialEventManager,
 * or the current event when none is uncompleted, and hands it to ConfigureCandyBar.
 * ConfigureCandyBar hides the bar again when there is no event. Pressing the bar opens the candy
 * store panel and fires the candy story moment.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CandyBar : MonoBehaviour
{
    [SerializeField] private Image candyBarBackground;
    [SerializeField] private Image candyBarIcon;
    [SerializeField] private TextMeshProUGUI candyAmount;

    #region Properties
    public TextMeshProUGUI CandyAmount => candyAmount;
    #endregion

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // Without the manager the bar stays visible but unconfigured, and only an error is logged.
        if (SpecialEventManager.Instance == null)
        {
            Debug.LogError("SpecialEventManager.Instance not initialised!");
            return;
        }

        SpecialEvent specialEvent = GetInCompleteOrCurrent();

        ConfigureCandyBar(specialEvent);
    }

    private SpecialEvent GetInCompleteOrCurrent()
    {
        SpecialEvent specialEvent = SpecialEventManager.Instance.GetUncompletedEvent();
        if (specialEvent == null)
        {
            specialEvent = SpecialEventManager.CurrentSpecialEvent;
        }
        return specialEvent;
    }

    private void ConfigureCandyBar(SpecialEvent specialEvent)
    {
        if (specialEvent == null)
        {
            Debug.Log("no special event. hiding candy bar");
            gameObject.SetActive(false);
            return;
        }

        SpecialEventTheme theme = SpecialEventManager.GetTheme(specialEvent);

        // A missing theme leaves the bar shown with whatever sprites and text it last had.
        if (theme == null)
        {
            return;
        }

        if (candyBarIcon != null)
        {
            candyBarIcon.sprite = theme.Currency.Icon;
        }

        if (candyBarBackground != null)
        {
            candyBarBackground.sprite = theme.Currency.HudBarBackground;
        }

        if (candyAmount != null)
        {
            // The n0 format adds group separators and drops decimals, so 12345 shows as 12,345
            // under an English culture.
            candyAmount.text = string.Format("{0}", CandyManager.Instance.CandyAmount.Value.ToString("n0"));
        }
    }

    public void ShowCandyStorePanel()
    {
        // While item placement is in any edit mode the press is ignored, so neither the panel nor
        // the story moment fires.
        if (ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None) return;
        Singleton<PanelManager>.Instance.ShowPanel(typeof(CandyStorePanel), false);
        StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(StoryMomentManager.AnytimeMomentTriggers.Candy);
    }
}
