/*
 * Shows a tap-to-dismiss panel that fills three image and text slots from one of four configured
 * item arrays. A caller picks the set with ShowWithGameLoop, which stores the choice before
 * showing. OnShow then copies the chosen items into the slots and registers a TouchKit tap
 * recognizer whose tap hides the panel. OnHide removes that recognizer, blanks all three slots and
 * fires the LoopDismissed story trigger, so each showing starts from empty slots.
 */
using UnityEngine;
using TMPro;

public class GameLoopPanel : Panel
{
    #region Exposed

    [SerializeField]
    private ManagedImage image1;

    [SerializeField]
    private ManagedImage image2;

    [SerializeField]
    private ManagedImage image3;

    [SerializeField]
    private TextMeshProUGUI text1;

    [SerializeField]
    private TextMeshProUGUI text2;

    [SerializeField]
    private TextMeshProUGUI text3;

    /// <summary>
    /// Each of these arrays fills slots 1 to 3 in order and must hold at least three items, since
    /// ShowGameLoop reads indices 0, 1 and 2.
    /// </summary>
    [SerializeField]
    private GameLoopItem[] exploreImages;

    [SerializeField]
    private GameLoopItem[] questImages;

    [SerializeField]
    private GameLoopItem[] varietyImages;

    [SerializeField]
    private GameLoopItem[] adventureImages;

    public enum GameLoop
    {
        Explore,
        Quest,
        Variety,
        Adventure
    }

    #endregion

    #region Private

    TKTapRecognizer tapRecognizer;
    /// <summary>
    /// Set by ShowWithGameLoop and read on every OnShow; until it is set it holds Explore, the
    /// enum's zero value.
    /// </summary>
    GameLoop gameLoop;

    #endregion

    #region Panel

    protected override void OnShow()
    {
        base.OnShow();

        ShowPanel(gameLoop);
        ConfigureTap();
    }

    protected override void OnHide()
    {
        TouchKit.removeGestureRecognizer(tapRecognizer);
        ClearImages();
        
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.LoopDismissed, false);
        base.OnHide();
    }
    #endregion
    /// <summary>
    /// A new recognizer is created on each show and replaces the field, so OnHide removes the one
    /// added by the latest show; any recognized tap calls Hide.
    /// </summary>
    private void ConfigureTap()
    {
        tapRecognizer = new TKTapRecognizer();
        tapRecognizer.gestureRecognizedEvent += delegate (TKTapRecognizer r)
        {
            Hide();
        };
        TouchKit.addGestureRecognizer(tapRecognizer);
    }

    public void ShowWithGameLoop(GameLoop gameLoop)
    {
        // The choice is stored before Show because OnShow reads this field to pick the item set.
        this.gameLoop = gameLoop;
        Show();
    }

    void ShowPanel(GameLoop gameLoop)
    {
        // Values outside the four members fall to the empty default, leaving the slots as the last
        // OnHide cleared them.
        switch (gameLoop)
        {
            case GameLoop.Explore:
                ShowGameLoop(exploreImages);
                break;
            case GameLoop.Quest:
                ShowGameLoop(questImages);
                break;
            case GameLoop.Variety:
                ShowGameLoop(varietyImages);
                break;
            case GameLoop.Adventure:
                ShowGameLoop(adventureImages);
                break;
            default:
                break;
        }
    }

    void ClearImages()
    {
        ClearLoopItem(image1, text1);
        ClearLoopItem(image2, text2);
        ClearLoopItem(image3, text3);
    }

    void ShowGameLoop(GameLoopItem[] gameloop)
    {
        SetLoopItem(image1, text1, gameloop[0]);
        SetLoopItem(image2, text2, gameloop[1]);
        SetLoopItem(image3, text3, gameloop[2]);
    }

    static void SetLoopItem(ManagedImage loopItemImage, TextMeshProUGUI loopItemText, GameLoopItem gameLoopItem)
    {
        // The sprite is loaded from Resources under the "GameLoop/" prefix plus the item's image
        // name; Resources.Load returns null when no sprite exists at that path.
        loopItemImage.SetSprite(GetGameloopImageSpriteWrapper("GameLoop/" + gameLoopItem.imageName));
        // preserveAspect keeps sprites of different shapes undistorted inside the fixed slot.
        loopItemImage.preserveAspect = true;
        loopItemText.text = gameLoopItem.Description;
    }

    static void ClearLoopItem(ManagedImage loopItemImage, TextMeshProUGUI loopItemText)
    {
        loopItemImage.SetSpriteAsTransparent();
        loopItemText.text = string.Empty;
    }

    static ManagedSprite.ParameterWrapper GetGameloopImageSpriteWrapper(string resourcePath)
	{
		return new ManagedSprite.ParameterWrapper(Resources.Load<Sprite>(resourcePath), ManagedSprite.LoadOrigins.Resources);
	}

}
