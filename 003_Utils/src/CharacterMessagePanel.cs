using System;
using TMPro;
using Galrolio.Inputs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each message is shown on a fresh copy of the registered panel; the copy destroys itself on hide
/// while the registered original is kept.
/// </summary>
public class CharacterMessagePanel : Panel {

    #region Delegates

    public delegate void OnMessageDelegate();
    #endregion


    #region Private Inspector Variables

    [Serializable]
    struct MessageButton {
        public GameObject gameObject;
        public TextMeshProUGUI text;
        public TextMeshProUGUI count;
        public ManagedImage image;
    }
    #endregion


    #region Private Inspector Variables

    [SerializeField, Header("Message")] TextMeshProUGUI titleBack   = default;
    [SerializeField] TextMeshProUGUI title   = default;
    [SerializeField] TextMeshProUGUI message = default;
    [SerializeField] ManagedImage characterImage = default;

    [SerializeField, Header("Buttons")] MessageButton noButton = default;
    [SerializeField] MessageButton yesButton = default;
    /// <summary>
    /// Used instead of yesButton when the confirm action costs an item, showing its sprite and
    /// count.
    /// </summary>
    [SerializeField] MessageButton itemButton = default;

    [SerializeField] Image cancelImage = default;
    [SerializeField] Image confirmImage = default;
    #endregion


    #region Message Request Variables

    /// <summary>
    /// the closes delegate used to process confirmation (yes) button
    /// </summary>
    public OnMessageDelegate confirmDelegate                        = null;

    /// <summary>
    /// thsie closes delegate used to process cancelation (no) button
    /// </summary>
    public OnMessageDelegate cancelDelegate                         = null;


    /// <summary>
    /// Allows the panel to show icons when its configured
    /// </summary>
    bool showIcons = false;
    #endregion


    #region Panel Overrides

    protected override void OnShow() {

        base.OnShow();

        // Show or hide the confirm and cancel icons (needed for challenge items)
        cancelImage.gameObject.SetActive(showIcons);
        // The flag is one-shot: it is cleared right after use, so ShowButtonIcons must be called
        // before every Show that needs icons.
        confirmImage.gameObject.SetActive(showIcons);

        // ensure showing icons only happens once
        showIcons = false;
    }

    /// <summary>
    /// Called when [hide].
    /// </summary>
    protected override void OnHide() {

        base.OnHide();

        Debug.Log("hide character message panel");

        ClearCatSprite();

        // Only instances made by GetPanelInstance are destroyed; the registered prototype must
        // survive to be copied again.
        if (this != PanelManager.Instance.GetPanel<CharacterMessagePanel>()) {
            Debug.Log("delete character message panel");
            Destroy(gameObject);
        }

    }

    /// <summary>
    /// Clears the cat sprite. This is only needed if a cat is used without executing a delegate for the question, the previous cat is shown
    /// </summary>
    void ClearCatSprite() {
        // revert image to transparent, this is so the previous cat is no longer shown (but cat must be used or the cat will be re-used if no new cat sprite is passed)
        if (characterImage != null) {
            characterImage.SetSpriteAsTransparent();
        }
    }


    /// <summary>
    /// Sets the message delegate
    /// </summary>
    /// <param name="confirmDelegate">confirmation button delegate (yes)</param>
    /// <param name="cancelDelegate">optional cancelation button delegate (no)</param>
    public void SetMessageDelegate(OnMessageDelegate confirmDelegate, OnMessageDelegate cancelDelegate = null) {
        // Both delegates are replaced together, so calling this without a cancel delegate clears
        // any earlier one.
        this.confirmDelegate = confirmDelegate;
        this.cancelDelegate = cancelDelegate;
    }

    /// <summary>
    /// Shows the button icons, used only when showing challenge items
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowButtonIcons(bool show = true) {

        showIcons = show;
    }

    /// <summary>
    /// Executes the yes delegate for the panel
    /// </summary>
    public void OnConfirm() {
        if (confirmDelegate != null) {
            confirmDelegate();
        }

        // Delegates are cleared after running, so a second click cannot run them again.
        Cleanup();
    }

    /// <summary>
    /// Executes the no delegate for the panel
    /// </summary>
    public void OnCancel() {
        if (cancelDelegate != null) {
            cancelDelegate();
        }

        Cleanup();
    }


    /// <summary>
    /// Cleanup all the remaining delegates and hide the panel
    /// </summary>
    private void Cleanup() {
        confirmDelegate = null;
        cancelDelegate = null;

        Hide();
    }
    #endregion


    #region Static Message Functions
    /// <summary>
    /// Shows the message.
    /// </summary>
    public static CharacterMessagePanel ShowMessage(ManagedSprite.ParameterWrapper characterSpriteParameterWrapper, string title, string message, string confirmButton) {

        // The single-button form shows only yes; whatever is on the no button stays hidden.
        var panel = GetPanelInstance(characterSpriteParameterWrapper, title, message);

        panel.itemButton.gameObject.SetActive(false);
        panel.yesButton.gameObject.SetActive(true);
        panel.noButton.gameObject.SetActive(false);

        panel.ConfigureButton(panel.yesButton, confirmButton);

        panel.Show();

        return panel;
    }


    /// <summary>
    /// Shows the message.
    /// </summary>
    public static CharacterMessagePanel ShowMessage(ManagedSprite.ParameterWrapper characterSpriteParameterWrapper, string title, string message, string cancelButton, string confirmButton) {

        var panel = GetPanelInstance(characterSpriteParameterWrapper, title, message);

        panel.itemButton.gameObject.SetActive(false);
        panel.yesButton.gameObject.SetActive(true);
        panel.noButton.gameObject.SetActive(true);

        panel.ConfigureButton(panel.noButton, cancelButton);
        panel.ConfigureButton(panel.yesButton, confirmButton);

        panel.Show();

        return panel;
    }


	/// <summary>
	/// Shows the message.
	/// </summary>
	public static CharacterMessagePanel ShowMessage(ManagedSprite.ParameterWrapper characterSpriteParameterWrapper, string title, string message, string cancelButton, string confirmButton, ManagedSprite.ParameterWrapper? confirmSpriteParameterWrapper, int confirmCount) {

        var panel = GetPanelInstance(characterSpriteParameterWrapper, title, message);

        // The item button replaces the yes button, so confirmDelegate fires from the item button
        // here.
        panel.itemButton.gameObject.SetActive(true);
        panel.yesButton.gameObject.SetActive(false);
        panel.noButton.gameObject.SetActive(true);

        panel.ConfigureButton(panel.noButton, cancelButton);
        panel.ConfigureButton(panel.itemButton, confirmButton, confirmSpriteParameterWrapper, confirmCount);

        panel.Show();

        return panel;
    }

    /// <summary>
    /// Shows the message of a pending donation request, confirmation screen.
    /// </summary>
    public static CharacterMessagePanel ShowDonationMessage(ManagedSprite.ParameterWrapper characterSpriteParameterWrapper, string message, ManagedSprite.ParameterWrapper? confirmSpriteParameterWrapper = null, int confirmCount = 0) {

        // The item-priced form is used only with a sprite and a positive count; otherwise a plain
        // yes/no is shown.
        if (confirmSpriteParameterWrapper != null && confirmCount > 0) {

            return ShowMessage(characterSpriteParameterWrapper, Translation.Get("Panels/Common/Term/AreYouSure"), message, Translation.Get("Panels/Common/Term/NO"), Translation.Get("Panels/Common/Term/YES"), confirmSpriteParameterWrapper, confirmCount);
        }

        return ShowMessage(characterSpriteParameterWrapper, Translation.Get("Panels/Common/Term/AreYouSure"), message, Translation.Get("Panels/Common/Term/NO"), Translation.Get("Panels/Common/Term/YES"));
    }

    public static CharacterMessagePanel ShowMoveMessage(ManagedSprite.ParameterWrapper characterSpriteParameterWrapper, string message, ManagedSprite.ParameterWrapper? confirmSpriteParameterWrapper = null, int confirmCount = 0) {

        if (confirmSpriteParameterWrapper != null && confirmCount > 0) {

            return ShowMessage(characterSpriteParameterWrapper, Translation.Get("Panels/Common/Term/AreYouSure"), message, Translation.Get("Panels/Common/Term/NO"), Translation.Get("Panels/Common/Term/YES"), confirmSpriteParameterWrapper, confirmCount);
        }

        Debug.Log("show character message panel");

        return ShowMessage(characterSpriteParameterWrapper, Translation.Get("Panels/Common/Term/AreYouSure"), message, Translation.Get("Panels/Common/Term/NO"), Translation.Get("Panels/Common/Term/YES"));
    }
    #endregion


    #region Panel Helper Functions

    /// <summary>
    /// Gets the panel insetance.
    /// </summary>
    /// <returns>The panel insetance.</returns>
    /// <param name="characterSpriteParameterWrapper">Character sprite wrapper.</param>
    /// <param name="title">Title.</param>
    /// <param name="message">Message.</param>
    static CharacterMessagePanel GetPanelInstance(ManagedSprite.ParameterWrapper characterSpriteParameterWrapper, string title, string message) {

        // Get an instance of the panel
        var panel = Instantiate<CharacterMessagePanel>(PanelManager.Instance.GetPanel<CharacterMessagePanel>(), PanelManager.Instance.ScalarParent);

        // Use the transparent cat sprite if a sprite wasn't passed
        if (characterSpriteParameterWrapper.sprite == null) {
            // The transparent sprite is set first so the copy does not carry over the prototype's
            // cat picture when no sprite is given.
            panel.characterImage.SetSpriteAsTransparent();
        }

        // configure the cat sprite
        panel.characterImage.SetSprite(characterSpriteParameterWrapper);

        // Configure the title and message
        panel.title.text = panel.titleBack.text = title;
        panel.message.text = message;

        return panel;
    }

    /// <summary>
    /// Configures the button for message panel
    /// </summary>
    /// <param name="button">Button.</param>
    /// <param name="text">Text.</param>
    /// <param name="spriteParameterWrapper">Sprite wrapper called ParameterWrapper.</param>
    /// <param name="count">Count.</param>
    void ConfigureButton(MessageButton button, string text, ManagedSprite.ParameterWrapper? spriteParameterWrapper = null, int count = -1) {
        if (button.text != null) {
            button.text.text = text;
        }

        if (button.image != null && spriteParameterWrapper != null) {
            button.image.SetSprite(spriteParameterWrapper.Value);
        }

        if (button.count != null) {
            button.count.text = count.ToString();
        }
    }
    #endregion


    #region Back Button
    /// <summary>
    /// Called when the panel is backed out on.
    /// </summary>
    public override void OnBackPressed() {
    }
    #endregion
}
