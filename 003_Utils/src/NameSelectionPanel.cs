/*
 * Lets the player enter a name, prefilled with the FacebookManager first name when logged in, and
 * stores it through KittyAdventuresManager only when it is non-empty and ProfanityFilter.Check
 * returns true. When FtuEnabled is set, one tutorial hand points at the input field while it is
 * empty and is removed when the field is selected, filled or the panel hides. A rejected name
 * shakes the field and clears it.
 */
using UnityEngine;
using DG.Tweening;
using TorvaRa;
using TMPro;

public class NameSelectionPanel : Panel
{
    [SerializeField, Header("UI Components")]
    private TMP_InputField inputField;
    public TMP_InputField InputField { get { return inputField; } }

    [SerializeField] private KittyButton okButton;

    #region onShow/onHide

    public bool FtuEnabled { get; set; }

    protected override void OnShow()
    {
        base.OnShow();
        
        inputField.contentType = TMP_InputField.ContentType.Name;

        if ((FacebookManager.Instance != null) && (FacebookManager.Instance.IsLoggedIn))
        {
            if (!string.IsNullOrEmpty(FacebookManager.Instance.FirstName))
            {
                inputField.text = FacebookManager.Instance.FirstName;
            }
            else
            {
                Debug.Log(@"FacebookManager.Instance.FirstName is Empty. Consider refreshing API calls. Confirm permissions are correct.");
            }
        }

        if (FtuEnabled)
        {
            CreateTutorialHand();
        }
    }

    protected override void OnHide()
    {
        base.OnHide();
        KillTutorialHand();
    }

    public override void OnBackPressed()
    {
    }

    #endregion

    #region onClickEvents
    public void OnValueChanged()
    {
    }

    TutorialHand tutorialHand;

    public void OnSelect()
    {
        KillTutorialHand();
    }

    public void OnDeselect()
    {
        if (FtuEnabled)
        {
            if (inputField.text.Length > 0)
            {
                KillTutorialHand();
            }
            else
            {
                CreateTutorialHand();
            }
        }
    }

    public void OnEndEdit()
    {
        if (FtuEnabled)
        {
            if (inputField.text.Length > 0)
            {
                KillTutorialHand();
            }
            else
            {
                CreateTutorialHand();
            }
        }
    }

    public void OnNameSelection()
    {
        if (!string.IsNullOrEmpty(inputField.text) && ProfanityFilter.Check(inputField.text))
        {
            if (KittyAdventuresManager.Instance != null)
            {
                KittyAdventuresManager.Instance.SetPlayerName(inputField.text);
            }

            Hide();
        }
        else
        {
            // The OK button stays disabled for the 0.5 second shake and is re-enabled in
            // OnComplete, so it cannot start another attempt mid-shake; SetUpdate with true runs
            // the tween independent of Time.timeScale.
            okButton.Interactable = false;

            inputField.transform.DOShakePosition(0.5f, new Vector3(10, 10), 10, 90f, true).SetUpdate(UpdateType.Normal, true).OnComplete(() =>
            {
                okButton.Interactable = true;
            });

            inputField.text = string.Empty;
        }
    }

    #endregion

    /// <summary>
    /// The null guard means repeated calls from OnShow, OnDeselect and OnEndEdit never create a
    /// second hand; the hand loops with a 1.5 second delay.
    /// </summary>
    void CreateTutorialHand()
    {
        if (tutorialHand == null)
        {
            tutorialHand = PawManager.Instance.PlayTapHandOnUI(inputField.transform as RectTransform, 0.3f, 1);
            tutorialHand.LoopDelay = 1.5f;
        }
    }

    void KillTutorialHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            // Cleared so CreateTutorialHand can spawn a fresh hand later.
            tutorialHand = null;
        }
    }
}
