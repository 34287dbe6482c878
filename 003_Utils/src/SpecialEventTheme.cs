/*
 * Asset that bundles the look of one special event or event category: currency sprites, a splash
 * intro and logo, end-of-event panel art and a panel material, tied to events through its
 * selector. SetImageMaterial lets UI code apply the themed material for an event by asking the
 * special event manager for the matching theme.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu( fileName = "New SpecialEventTheme Item.asset", menuName = "KittyKeeper/SpecialEvents/Theme" )]
public class SpecialEventTheme : ScriptableObject 
{
    [Serializable]
    public class ThemeCurrency
    {
        string identifier;
        [SerializeField]
        Sprite icon;
        [SerializeField]
        Sprite hudBarBackground;

        public string ID { get { return identifier; } }
        public Sprite Icon { get { return icon; } }
        public Sprite HudBarBackground { get { return hudBarBackground; } }
    }

    [Serializable]
    public class SplashTheme
    {
        [SerializeField]
        private string introSplashFromResources;
        [SerializeField]
        private GameObject logoPrefab;

        /// <summary>
        /// The sprite is loaded from Resources again on each read rather than held as a reference;
        /// a value of Winter loads the sprite at SpecialEvents/SplashIntroImages/Winter. A null or
        /// empty name returns null without touching Resources.
        /// </summary>
        public Sprite Intro
        {
            get
            {
                if( string.IsNullOrEmpty( introSplashFromResources ) == false )
                {
                    return Resources.Load<Sprite>( "SpecialEvents/SplashIntroImages/" + introSplashFromResources );
                }
                return null;
            }
        }

        public GameObject LogoPrefab { get { return logoPrefab; } }
    }

    [Serializable]
    public class EndPanelTheme
    {
        [SerializeField]
        private GameObject titlePrefab;
        [SerializeField]
        private Sprite candyConversionImage;

        public GameObject TitlePrefab { get { return titlePrefab; } }
        public Sprite CandyConversionImage { get { return candyConversionImage; } }
    }

    [SerializeField]
    private SpecialEventSelector specialEventSelector;
    [SerializeField]
    private ThemeCurrency currency;
    [SerializeField]
    private SplashTheme splash;
    [SerializeField]
    private EndPanelTheme endEventPanel;



    [SerializeField]
    private Material panelMaterial;

    public SpecialEventSelector SpecialEventSelector { get { return specialEventSelector; } }
    public ThemeCurrency Currency { get { return currency; } }
    public SplashTheme Splash { get { return splash; } }
    public EndPanelTheme EndEventPanel { get { return endEventPanel; } }
    public Material PanelMaterial { get { return panelMaterial; } }

    public static void SetImageMaterial( Image image, SpecialEvent specialEvent )
    {
        // A null image is ignored.
        if( image == null )
            return;

        var theme = SpecialEventManager.GetTheme( specialEvent );
        // If no theme is found or the theme has no material, the image keeps whatever material it
        // already had; nothing is reset.
        if( theme != null )
        {
            if( theme.PanelMaterial != null )
            {
                image.material = theme.PanelMaterial;
            }
        }
    }
}
