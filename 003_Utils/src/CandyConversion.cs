/*
 * Shows the results of turning candy into coins. UpdateCandyAmount prints the candy total and,
 * only after Configure has supplied an event, fires a themed particle storm from the top centre of
 * the screen. UpdateCoinAmount converts the whole candy total, prints the coins, bursts coins from
 * the screen centre and credits them as soft currency.
 */
using UnityEngine;
using TMPro;

public class CandyConversion : MonoBehaviour
{

    [SerializeField]
    private TextMeshProUGUI candyValue;
    [SerializeField]
    private TextMeshProUGUI coinValue;
    [SerializeField]
    private UnityEngine.UI.Image lightRays;
    private SpecialEvent specialEvent;

    /// <summary>
    /// A right shift by one halves each size, so a 1920x1080 screen gives (960, 540, 0).
    /// </summary>
    Vector3 CentreScreenSpace { get { return new Vector3(Screen.width >> 1, Screen.height >> 1); } }
    /// <summary>
    /// Screen-space y grows upward, so this is the top centre: 1920x1080 gives (960, 1080, 0).
    /// </summary>
    Vector3 CandyBarScreenSpace { get { return new Vector3(Screen.width >> 1, Screen.height); } }

    public void Configure(SpecialEvent specialEvent)
    {
        this.specialEvent = specialEvent;
    }

    void Update()
    {
        if (lightRays != null)
        lightRays.transform.Rotate(0, 0, -50f * Time.unscaledDeltaTime);
    }

    public void UpdateCandyAmount()
    {
        candyValue.text = Singleton<CandyManager>.Instance.CandyAmount.Value.ToString("n0");
        if(specialEvent != null)
        {
            switch (specialEvent.EventCategory)
            {
                case SpecialEventManager.EventCategory.Christmas:
                    Singleton<ParticleStorms>.Instance.SpawnChristmasCandyStorm(CandyBarScreenSpace, transform, 32);
                    break;
                case SpecialEventManager.EventCategory.Easter:
                    Singleton<ParticleStorms>.Instance.SpawnEasterEggStorm(CandyBarScreenSpace, transform, 32);
                    break;
                default:
                    Singleton<ParticleStorms>.Instance.SpawnCandyStorm(CandyBarScreenSpace, transform, 32);
                    break;
            }
        }
    }

    public void UpdateCoinAmount()
    {
        int coins = Singleton<CandyManager>.Instance.ConvertCandyToCoins((int)Singleton<CandyManager>.Instance.CandyAmount);
        coinValue.text = coins.ToString("n0");
        Singleton<ParticleStorms>.Instance.SpawnCoinStorm(CentreScreenSpace, 32);
        PlayerCurrency.Instance.AddCoins(coins, PlayerCurrency.CurrencyTypes.Soft, "CandyConversion");
    }
}
