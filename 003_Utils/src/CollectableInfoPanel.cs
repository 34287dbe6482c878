/*
 * Shows one collectable in a panel: its image, a character portrait and name, its title, and one
 * page of its Text array at a time. Configure fills the fields and resets paging. OnNext and
 * OnPrevious move index within range, and UpdateUI redraws the page and the two paging buttons.
 * HighlightClose makes the close button pulse and asks for a tutorial hand. TryShowingHand shows
 * that hand at once if the panel is active, or else on the next OnShow. Hide removes the hand, and
 * OnHide clears the portrait, fires the ViewKeepsake story moment and runs the completion
 * delegate.
 */
using UnityEngine;
using TMPro;

public class CollectableInfoPanel : Panel
{
    public delegate void CompletionDelegate();

    private CollectableItem collectable;

    [SerializeField]
    private ManagedImage collectableImage;

    [SerializeField]
    private TextMeshProUGUI titleBack;

    [SerializeField]
    private TextMeshProUGUI title;

    [SerializeField]
    private TextMeshProUGUI info;

    [SerializeField]
    private TextMeshProUGUI description;

    [SerializeField]
    private ManagedImage characterImage;

    [SerializeField]
    private TextMeshProUGUI characterName;

    [SerializeField]
    private KittyButton previousButton;

    [SerializeField]
    private KittyButton nextButton;

    [SerializeField]
    private KittyButton closeButton;
    /// <summary>
    /// Page of collectable.Text being shown, from 0 to Text.Length - 1.
    /// </summary>
    private int index;
    /// <summary>
    /// A pending request for the tutorial hand. TryShowingHand uses it up, so each request shows
    /// one hand.
    /// </summary>
    private bool showHand;
    private TutorialHand tutorialHand;
    private CompletionDelegate completionDelegate;

    protected override void OnShow()
    {
        base.OnShow();
        TryShowingHand();
    }

    protected override void OnHide()
    {
        base.OnHide();
        characterImage.SetSpriteAsTransparent();

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.ViewKeepsake);

        // The delegate runs once and is then cleared, so a later hide only runs one if
        // SetCompletionDelegate is called again.
        if (completionDelegate != null)
        {
            completionDelegate();
        }

        completionDelegate = null;
    }

    public void SetCompletionDelegate(CompletionDelegate completionDelegate = null)
    {
        this.completionDelegate = completionDelegate;
    }

    public void Configure(CollectableItem collectable)
    {
        this.collectable = collectable;
        index = 0;

        if (collectable != null)
        {
            collectableImage.SetSprite(ManagedSprite.GetParameterWrapper(collectable));
            collectableImage.preserveAspect = true;

            string characterString;
            string characterNameString;

            // A collectable with no character uses the RachelGoodall portrait and name.
            if (collectable.Character == null)
            {
                characterString = DialoguePanel.DialogueCharacters.RachelGoodall.ToString();
                characterNameString = "Rachel Goodall";
            }
            else
            {
                characterString = collectable.Character.DialogueCharacter.ToString();
                characterNameString = collectable.Character.Name;
            }

            // The portrait path is built from the enum name, for example
            // "DialogueCharacters/RachelGoodall".
            characterImage.SetSprite("DialogueCharacters/" + characterString);
            characterName.text = characterNameString;
            title.text = titleBack.text = collectable.DisplayName;
            info.text = string.Empty;

            UpdateUI();
        }

        Show();
    }

    private void UpdateUI()
    {
        description.text = collectable.Text[index];

        // Example: with 3 pages and index 2, both buttons show, next is disabled and previous is
        // enabled. With 1 page, both buttons are hidden.
        nextButton.gameObject.SetActive(collectable.Text.Length > 1);
        nextButton.Interactable = index < collectable.Text.Length - 1;

        previousButton.gameObject.SetActive(collectable.Text.Length > 1);
        previousButton.Interactable = index > 0;
    }

    public void OnNext()
    {
        index ++;

        // Clamps at the last page. Example: with 3 pages, index 2 becomes 3 and is set back to 2.
        if (index == collectable.Text.Length)
        {
            index = collectable.Text.Length -1 ;
        }

        UpdateUI();
    }

    public void OnPrevious()
    {
        index--;
        if (index < 0)
        {
            index = 0;
        }

        UpdateUI();
    }

    public override void Hide()
    {
        base.Hide();
        closeButton.Pulsing = false;

        // The hand belongs to PawManager, so it is returned there rather than destroyed here.
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    public override void HideComplete()
    {
        base.HideComplete();
        collectableImage.SetSpriteAsTransparent();
    }

    public void HighlightClose()
    {
        showHand = true;
        closeButton.Pulsing = true;
        TryShowingHand();
    }
    
    private void TryShowingHand()
    {
        // If the panel is inactive, showHand stays set and OnShow tries again. The flag is cleared
        // before the hand spawns, so the hand spawns only once.
        if (showHand && gameObject.activeInHierarchy)
        {
            showHand = false;
            tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)closeButton.transform, 0.3f);
            tutorialHand.LoopDelay = 1.5f;
        }
    }
}
