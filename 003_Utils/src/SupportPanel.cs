/*
 * Support request form. On open the input group shows. Submitting swaps to the sending group and
 * sends the email and message. The callback restores the inputs and shows a localized result
 * message, and hiding clears both fields.
 */
using UnityEngine;
using TMPro;
using TorvaRa.Networking;

public class SupportPanel : Panel
{
    [SerializeField]
    [Header("Groups")]
    private GameObject inputGroup;

    [SerializeField]
    private GameObject sendingGroup;

    [SerializeField]
    [Header("Inputs")]
    private TMP_InputField emailInput;

    [SerializeField]
    private TMP_InputField messageInput;

    protected override void OnShow()
    {
        base.OnShow();

        inputGroup.SetActive(true);
        sendingGroup.SetActive(false);
    }

    public void ButtonEvent_OnSubmit()
    {
        inputGroup.SetActive(false);
        sendingGroup.SetActive(true);

        MKSupport.SendSupportRequest(emailInput.text, messageInput.text, SubmitCallback);
    }

    protected override void OnHide()
    {
        base.OnHide();

        emailInput.text = string.Empty;
        messageInput.text = string.Empty;
    }

    private void SubmitCallback(bool success, MKSupport.Error error)
    {
        // Only a bad email or a bad message keep the panel open, so the user can correct the
        // input; success, the limit error and every other error close it.
        bool canStoreRequest = !success;
        string message = string.Empty;

        if (!success)
        {
            switch (error)
            {
                case MKSupport.Error.BadEmail:
                    message = Translation.Get("MinoLio/Support/InvalidEmail");
                    break;
                case MKSupport.Error.BadMessage:
                    message = Translation.Get("MinoLio/Support/InvalidMessage");
                    break;
                case MKSupport.Error.MaxTicketLimit:
                    message = Translation.Get("MinoLio/Support/TooManyTickets");
                    canStoreRequest = false;
                    break;
                default:
                    message = Translation.Get("MinoLio/Support/GenericError");
                    canStoreRequest = false;
                    break;
            }
        }
        else
        {
            message = Translation.Get("MinoLio/Support/Submitted");
        }

        // Hiding runs OnHide, which clears both fields, so the typed text survives only in the two
        // correctable error cases.
        inputGroup.SetActive(true);
        sendingGroup.SetActive(false);

        //Hide panel.
        if (!canStoreRequest)
            Hide();

        //Show information.
        var messagePanel = MessagePanel.ShowMessage(MessagePanel.MessageType.Generic, new[] { message });
    }
}
