/*
 * Runs a side drawer of buttons that slides open and closed through animator triggers. It offers
 * lucky spins, a rewarded ad that pays free coins or gems, hurrying a cat visit, and links to
 * social pages. Update refreshes button availability every 0.3 seconds and blinks the drawer's
 * lights while the next lucky spin is free. Each enable rolls whether the ad pays coins or gems;
 * the ad button's play callback pays that reward, records the watch time and rolls again.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorvaRa;

public class SlidingDrawer : MonoBehaviour
{
    public enum SlideState
    {
        Appear,
        Close,
        Open
    }

    public delegate void FtuCompletionDelegate();

    #region Fields
    /// <summary>
    /// Appear is the starting state and fires no animator trigger. Open and Close each fire their
    /// own trigger in SetSlideState.
    /// </summary>
    [SerializeField] private SlideState slideState;

    [SerializeField, Header("Components")] private KittyButton slideButton;

    [SerializeField] private KittyButton hurryButton;
    [SerializeField] private KittyButton watchButton;
    [SerializeField] private Image watchIcon;
    [SerializeField] private TextMeshProUGUI watchText;
    [SerializeField] private KittyButton luckySpinButton;
    [SerializeField] private Image kittyVisitImage;
    [SerializeField] private TextMeshProUGUI kittyTime;
    [SerializeField] private TextMeshProUGUI hurryCost;
    [SerializeField] private RectTransform frameTransform;
    [SerializeField] private Transform lights;

    [Header("Ads")]
    [SerializeField] private WatchVideoCamera watchAdButton;
    [SerializeField] private Image speechBubble;
    [SerializeField] private TextMeshProUGUI speechText;
    [SerializeField] private Image speechIcon;
    [SerializeField] private TextMeshProUGUI speechAmount;

    [Header("Social media")]
    [SerializeField] private KittyButton facebookButton;
    [SerializeField] private KittyButton instagramButton;

    private Animator animator;
    private const float lightOnTime = 1f;
    private const float lightOffTime = 0.5f;
    /// <summary>
    /// Alternates between lightOffTime and lightOnTime after each blink, so the light states last
    /// 0.5 and 1 second in turn.
    /// </summary>
    private float lightDisplayTime = lightOffTime;
    private float lightTime;
    /// <summary>
    /// A one-shot callback: OnLuckySpin calls it once and then clears it.
    /// </summary>
    public FtuCompletionDelegate ftuCompletionDelegate;
    /// <summary>
    /// Starts at the throttle value, so the first Update already runs the full refresh.
    /// </summary>
    private float uiUpdateDelay = 0.3f;
    private float uiLateUpdateDelay = 0.3f;
    /// <summary>
    /// Holds the 0 to 99 roll from SetWatchAdRewards. isGems is the result that OnFreeCurrency pays
    /// out.
    /// </summary>
    private float random;
    private bool isGems;
    #endregion

    #region Properties
    public KittyButton SlideButton { get { return slideButton; } }
    public KittyButton HurryButton { get { return hurryButton; } }
    public KittyButton WatchButton { get { return watchButton; } }
    public Image WatchIcon { get { return watchIcon; } }
    public TextMeshProUGUI WatchText { get { return watchText; } }
    public KittyButton LuckySpinButton { get { return luckySpinButton; } }
    public Image KittyVisitImage { get { return kittyVisitImage; } }
    public bool IsSlideOpen { get { return slideState == SlideState.Open; } }
    #endregion

    #region Links
    const string FacebookLink = "https://www.facebook.com/kittykeepergame/";
    const string InstagramLink = "https://www.instagram.com/kittykeepergame/";
    #endregion

    #region MonoBehaviors
	private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    void Start ()
    {
        slideState = SlideState.Appear;
    }

    private void OnEnable()
    {
        slideState = SlideState.Appear;
        // Rolls coins or gems on every enable, so the speech bubble and the later payout match.
        SetWatchAdRewards();
            
        if (watchAdButton != null)
        {
            watchAdButton.SetPlayDelegate(() =>
            {
                OnFreeCurrency();
                // Stamps the watch time used by the cooldown check in Update, then rolls a new
                // offer for the next ad.
                DataController.Instance.lastWatchSlidingDrawerAdDate.Value = System.DateTime.Now;

                SetWatchAdRewards();
            });
        }
    }

    public void SetFtuCompletionDelegate(FtuCompletionDelegate ftuCompletionDelegate = null)
    {
        this.ftuCompletionDelegate = ftuCompletionDelegate;
    }

    bool LuckySpinAvailability()
    {
        if (!HouseController.Instance.StateMachine.IsState(typeof(GameState)))
        {
            return false;
        }
        // The lucky spin needs this particular garden room to exist and to be in the renovated
        // list.
        RoomManager room = HouseController.Instance.GetRoom(HouseController.Instance.TerracedGardenFY02Identifier);
        if (room == null) return false;

        // The button is enabled only when tutorials are done, the lucky-spin story is done and
        // spins remain below the daily maximum.
        return StoryMomentManager.Instance.AllTutorialGroupsCompleted() && StoryMomentManager.Instance.HasCompletedLuckySpin && (int)LuckySpinManager.Instance.SpinCount < PlayerDataManager.Instance.LuckySpin.MaxSpinCount && HouseController.Instance.RoomsRenovated.Contains(room);
    }

    private bool allowAdWatch;

    void Update ()
    {
        ToggleLights();
        uiUpdateDelay += Time.deltaTime;

        // Throttles the refresh to roughly every 0.3 seconds; the light blinking above still runs
        // on every frame.
        if (uiUpdateDelay < 0.3f) return;
        luckySpinButton.Interactable = LuckySpinAvailability();

        // An ad is offered only after all tutorials and once the drawer ad cooldown has passed
        // since the last stamped watch.
        allowAdWatch = StoryMomentManager.Instance.AllTutorialGroupsCompleted() && Utils.Date.HasCooldownExpired(DataController.Instance.lastWatchSlidingDrawerAdDate, PlayerDataManager.Instance.Ads.SlidingDrawerAdWatchCooldown);
        watchAdButton.CanShowAds = allowAdWatch;

        if (allowAdWatch) DataController.Instance.lastWatchSlidingDrawerAdDate.Value = System.DateTime.MinValue;
        // The offer bubble needs the drawer to be open and ads to be showable.
        speechBubble.gameObject.SetActive(slideState == SlideState.Open && watchAdButton.CanShowAds);
        watchAdButton.Pulsing = watchAdButton.CanShowAds;

        uiUpdateDelay = 0f;
	}

    private void LateUpdate()
    {
        uiLateUpdateDelay += Time.deltaTime;

        if (uiLateUpdateDelay < 0.3f) return;
        uiLateUpdateDelay = 0;
    }
    #endregion

    #region Lights
    private bool CanHighlightSlidingDrawer()
    {
        // Lights are highlighted only when tutorials are done and the next spin costs 0 gems.
        return StoryMomentManager.Instance.AllTutorialGroupsCompleted() && PlayerDataManager.Instance.LuckySpin.GetGemCost((int)LuckySpinManager.Instance.SpinCount) == 0;
    }

    private void ToggleLights()
    {
        if (lights == null) return;
        // Uses unscaled time, so the lights keep blinking while timeScale is 0.
        lightTime += Time.unscaledDeltaTime;
        
        if (lightTime >= lightDisplayTime)
        {
            Image[] lightImages = lights.GetComponentsInChildren<Image>(true);
            if (CanHighlightSlidingDrawer())
            {
                foreach (Image lightImage in lightImages)
                {
                    if (lightImage != null)
                    {
                        // Flips each image from its own current state. Images that start in
                        // different states stay out of phase.
                        lightImage.gameObject.SetActive(!lightImage.gameObject.activeInHierarchy);
                    }
                }
                lightDisplayTime = lightDisplayTime == lightOffTime ? lightOnTime : lightOffTime;
                lightTime = 0f;
            }
            else
            {
                // When highlighting is not allowed, all lights are forced off. lightTime is not
                // reset, so this check repeats on every frame.
                foreach (Image lightImage in lightImages)
                {
                    if (lightImage != null)
                    {
                        lightImage.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    private void OnDisable()
    {
        slideState = SlideState.Appear;
        // Puts the frame back at x = -40, so the drawer starts from that position the next time it
        // is enabled.
        Vector2 panelPos = frameTransform.anchoredPosition;
        panelPos.x = -40f;
        frameTransform.anchoredPosition = panelPos;
    }
    #endregion

    #region Ads reward
    void SetWatchAdRewards()
    {
        // The integer overload gives 0 to 99. For example, with CoinsChance 70, rolls 0 to 69 pay
        // coins (70%) and rolls 70 to 99 pay gems (30%).
        random = UnityEngine.Random.Range(0, 100);
        isGems = random >= PlayerDataManager.Instance.Ads.CoinsChance;

        speechText.text = string.Format("{0}", isGems ? Translation.Get("Panels/MainHudPanel/WatchAd/FreeGems/Text") : Translation.Get("Panels/MainHudPanel/WatchAd/FreeCoins/Text"));
        speechIcon.sprite = SpriteManager.GetPreloadedSprite(isGems ? "MainGem" : "MainCoin");
        speechIcon.preserveAspect = true;
        speechAmount.text = string.Format("{0}", isGems ? PlayerDataManager.Instance.Ads.GemsReward.ToString("n0") : PlayerDataManager.Instance.Ads.CoinsReward.ToString("n0"));
    }
    #endregion

    #region Click operations
    public void SetSlideState(SlideState state)
    {
        // Setting the current state again does nothing, so no animator trigger fires twice.
        if (slideState == state) return;

        slideState = state;

        switch(slideState)
        {
            case SlideState.Close:

                animator.SetTrigger("Close");

                break;
            case SlideState.Open:

                animator.SetTrigger("Open");

                break;
        }

        // Tied to the slide state here. Update narrows this further to states where ads can be
        // shown.
        speechBubble.gameObject.SetActive(slideState == SlideState.Open);
    }

    public void OnSlide()
    {
        // From Appear or Close this opens the drawer; only Open closes it.
        SetSlideState(slideState == SlideState.Open ? SlideState.Close : SlideState.Open);
    }

    public void OnLuckySpin()
    {
        Singleton<PanelManager>.Instance.ShowPanel(typeof(LuckySpinPanel), false);
        // Shows the panel first and then runs and clears the tutorial callback, so it runs at most
        // once.
        if (ftuCompletionDelegate != null) ftuCompletionDelegate();
        this.ftuCompletionDelegate = null;
    }

    public void OnSpecials()
    {
        ShopCurrencyPanel.ShowForType(ShopCurrencyPanel.ShopCurrencyType.Specials);
    }

    public void OnFreeCurrency()
    {
        // Pays out whichever currency the latest SetWatchAdRewards roll chose. The particles start
        // at the ad button's screen position.
        if (isGems)
        {
            PlayerCurrency.Instance.AddGems(PlayerDataManager.Instance.Ads.GemsReward, PlayerCurrency.CurrencyTypes.Soft, "AdWatchFreeGems", string.Empty);
            Singleton<ParticleStorms>.Instance.SpawnGemStorm(watchAdButton.GetScreenSpace(), 32);
        }
        else
        {
            PlayerCurrency.Instance.AddCoins(PlayerDataManager.Instance.Ads.CoinsReward, PlayerCurrency.CurrencyTypes.Soft, "AdWatchFreeCoins", string.Empty);
            Singleton<ParticleStorms>.Instance.SpawnCoinStorm(watchAdButton.GetScreenSpace(), 32);
        }
    }

    public void OnHurry()
    {
        int cost = KittySpawner.Instance.CurrentSkipCost;

        // Checks that the gems can be spent before forcing the visit. When they cannot, the
        // cannot-afford flow gets the gem cost and nothing else happens.
        if (PlayerCurrency.Instance.CanSpendGems(cost))
        {
            ProcessAction();
            PlayerCurrency.Instance.SpendGems(cost, string.Empty, "hurryVisitKitty");
        }
        else
        {
            MKLog.Log("Not enough gems");
            Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Gem, cost);
        }
    }

    public void OnWatch()
    {
        // Forces the visit only in the ad's success callback. A failed ad only logs.
        MKAdManager.ShowAd(Utils.AdPlacementIds.Default, () =>
        {
            ProcessAction();
        },
            (string obj) => 
            {
                Debug.LogError(string.Format("Ad failed: {0}", obj));
            }
        );
    }

    void ProcessAction()
    {
        KittySpawner.Instance.ForceCatVisit();
        // Stamps the HUD ad date, not the date of the drawer's own ad.
        DataController.Instance.lastWatchAdHudDate.Value = System.DateTime.Now;
    }

    public void OnFacebookLike()
    {
        // Opens the social page in the platform's external handler.
        Application.OpenURL(FacebookLink);
    }

    public void OnInstagramFollow()
    {
        Application.OpenURL(InstagramLink);
    }
    #endregion

    #region Js Web

    private static System.Action<string> wb = null;
    #endregion
}
