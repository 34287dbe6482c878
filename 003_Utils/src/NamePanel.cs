/*
 * A rename dialog for one cat. Configure stores the attributes and shows the panel. OnShow loads
 * the cat's current name into the input and remembers it as originalName. Confirm runs the text
 * through ProfanityFilter.Check. If it passes, the name is saved, the menu of the cat under the
 * camera is refreshed, the delegate is called once, a KittyRenamed story trigger fires and the
 * panel hides. If it fails, the text is replaced with a generated name. Cancel calls the delegate
 * with the original name. ForceRandom is a tutorial mode that locks close and confirm until
 * Randomise is pressed.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class NamePanel : Panel
{
    public delegate void OnConfirmDelegate(string name);

    [SerializeField]
    private TMP_InputField input;
    [SerializeField]
    private KittyController catController;
    [SerializeField]
    private Transform catPivot;
    [SerializeField]
    private ManagedImage catImage;
    [SerializeField]
    private KittyButton closeButton;
    [SerializeField]
    private KittyButton randomButton;
    [SerializeField]
    private KittyButton confirmButton;

    private string originalName = string.Empty;
    private CustomKittyAttributes attributes;

    public OnConfirmDelegate confirmDelegate;

    bool showHand = false;
    TutorialHand tutorialHand;

    private bool spriteLoadedFromResources = false;

    private void Start()
    {
        // TextMesh Pro's Name content type capitalizes the first letter of each word as it is
        // typed.
        input.contentType = TMP_InputField.ContentType.Name;
    }

    protected override void OnShow()
    {
        base.OnShow();

        // With no attributes, the input keeps its old text and no hand is shown.
        if (attributes == null)
            return;

        input.text = originalName = attributes.Name;

        // A ForceRandom call made while the panel was inactive shows its hand here, once the panel
        // is active.
        TryShowHand();
    }

    protected override void OnHide()
    {
        base.OnHide();

        catImage.SetSpriteAsTransparent();
        closeButton.Interactable = true;
    }

    public void SetConfirmDelegate(OnConfirmDelegate confirmDelegate)
    {
        this.confirmDelegate = confirmDelegate;
    }

    public void Configure(CustomKittyAttributes attributes = null)
    {
        this.attributes = attributes;
        catImage.SetSprite(ManagedSprite.GetParameterWrapper(attributes, false, SpriteManager.TransparentSprite));
        // Show leads to OnShow, which reads the attributes assigned above, so they must be set
        // first.
        Show();
    }

    string GetName()
    {
        return DataController.Instance.NamesManager.GenerateName(attributes.gender);
    }

    public void OnRandomise()
    {
        KillHand();

        // Confirm is unlocked only here, after ForceRandom disabled it. The close button stays
        // locked until the panel hides.
        input.text = GetName();
        randomButton.Pulsing = false;
        confirmButton.Interactable = true;
    }

    public void OnConfirm()
    {
        if (attributes == null)
            return;

        // A true result is treated as an acceptable name.
        if (ProfanityFilter.Check(input.text))
        {
            // The previous name is captured before it is overwritten, so it can be passed to
            // UpdateCatMenu.
            string oldName = attributes.GeneratedOrUserDefinedName;
            attributes.GeneratedOrUserDefinedName = input.text;
            PlayerKitties.Instance.SaveCats(false);
            // Check if name has changed as its played on the cats name 
            KittyController generator = MasterCamera.Instance.CameraNode.GetComponentInParent<KittyController>();

            if (generator != null)
            {
                generator.UpdateCatMenu(generator.Attributes, oldName);
            }

            if(confirmDelegate != null)
            {
                // The delegate receives attributes.Name, read after the assignment above. It is
                // then cleared, so it fires at most once for each SetConfirmDelegate call.
                confirmDelegate(attributes.Name);
                confirmDelegate = null;
            }
            
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KittyRenamed);
            Hide();
        }
        else
            input.text = GetName();
    }

    public void OnCancel()
    {
        if (confirmDelegate != null)
        {
            // originalName is the name captured in OnShow, so cancelling reports the name from
            // before editing.
            confirmDelegate(originalName);
            confirmDelegate = null;
        }

        Hide();
    }

    public void LockClose(bool lockClose = true)
    {
        closeButton.Interactable = !lockClose;
    }

    public void OnValueChanged()
    {
        // Text at or over the limit is truncated to the limit. With a limit of 12, a 13-character
        // entry keeps its first 12 characters, and a 12-character entry is left unchanged.
        if (input.text.Length >= PlayerDataManager.Instance.NameManager.CharacterLimit)
        {
            input.text = input.text.Substring(0, PlayerDataManager.Instance.NameManager.CharacterLimit);
        }

        TorvaRa.MKLog.Log(input.text);
    }

    // FTU forces player to pick a random name after creating a cat
    public void ForceRandom()
    {
        closeButton.Interactable = false;
        randomButton.Pulsing = true;
        confirmButton.Interactable = false;
        // The flag is consumed by TryShowHand. If the panel is inactive now, it waits until
        // OnShow.
        showHand = true;

        TryShowHand();
    }

    private void KillHand()
    {
        // Turn off little hand
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    private void TryShowHand()
    {
        // The flag is one-shot and is cleared as soon as the hand is placed.
        if (showHand && gameObject.activeInHierarchy)
        {
            KillHand();

            showHand = false;

            tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)randomButton.transform);
            tutorialHand.LoopDelay = 1.5f;  
        }
    }

    // Android phone backbutton
    public override void OnBackPressed() {
        if (closeButton.Interactable) {
            Hide();
        }
    }
}
