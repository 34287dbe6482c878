/*
 * Splash panel themed from the current special event: it places the theme's logo prefab under a
 * container and sets the theme's intro sprite on a managed image. Every show reconfigures the
 * panel from scratch, and every hide clears the image and destroys the logo, so nothing from one
 * event carries over into the next. If the intro sprite cannot be set, the panel hides itself.
 */
using UnityEngine;
using TorvaRa;
using DG.Tweening;

public class SplashPanel : Panel
{
	public delegate void FtuCompletionDelegate();

	[SerializeField, Header( "Segment reference" )]
	private LuckySpinSegment segmentPrefab;
	[SerializeField, Header( "Segment positions" )]
	private Transform[] segmentPositions;

	[SerializeField]
	private KittyButton closeButton;

	private Animator animator;
	private FtuCompletionDelegate ftuCompletionDelegate;

	[SerializeField]
	private Transform logoContainer;
	private GameObject logoPrefab;

    [SerializeField]
    private ManagedImage splashImage;

    /// <summary>
    /// Clearing before base.Awake makes the image start out transparent.
    /// </summary>
    protected override void Awake()
    {
        ClearSplashImage();
        base.Awake();
    }

    public void Configure(SpecialEvent specialEvent)
    {
        bool destroyPanel = false;

        //set defaults first so nothing is persisted between configs
        ClearSplashImage();

        if( specialEvent == null ) 
        {
            // With no event, the panel stays shown with only the cleared image.
            Debug.LogError( "no event" );
            return;
        }

        var theme = SpecialEventManager.GetTheme( specialEvent );
        if( theme != null )
        {
            if( logoContainer != null )
            {
                // The previous logo is removed before a new one is spawned, so repeated configures
                // do not stack logos.
                CleanUpLogoPrefab();    

                if( theme.Splash.LogoPrefab != null )
                {
                    logoPrefab = Instantiate( theme.Splash.LogoPrefab, logoContainer ) as GameObject;
                }
            }

            if( splashImage != null )
            {
                // The transparent sprite is passed as the fallback; a false return marks the panel
                // to be hidden once configuration ends.
                if( splashImage.SetSprite( theme.Splash.Intro, ManagedSprite.LoadOrigins.Resources, SpriteManager.TransparentSprite ) == false )
                    destroyPanel = true;
            }
        }

        if( destroyPanel )
        {
            Hide();
        }
    }

    void CleanUpLogoPrefab()
    {
        if( logoPrefab != null )
        {
            Destroy( logoPrefab );
        }
    }

    protected override void OnShow()
	{
        Configure( SpecialEventManager.CurrentSpecialEvent );
        base.OnShow();
    }

    protected override void OnHide()
    {
        ClearSplashImage();
        CleanUpLogoPrefab();

        base.OnHide();

    }

    void ClearSplashImage()
    {
        if( splashImage != null )
        {
            splashImage.SetSpriteAsTransparent();
        }
    }

    //PUBLICS
    public override void OnBackPressed()
    {
        //don't do anything because this panel must play out to completion (it will skip itself if needed)
    }

    public void OnClose()
	{
		Hide();
	}

	//PRIVATES



	Vector3 GetCentreScreenSpace()
	{
		// Shifting right by one halves each dimension, so a 1080 by 1920 screen gives (540, 960,
		// 0).
		return new Vector3( Screen.width >> 1, Screen.height >> 1 );
	}
}
