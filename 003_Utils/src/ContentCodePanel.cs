using UnityEngine;
using TMPro;
using Newtonsoft.Json;

using TorvaRa;
using TorvaRa.Networking.ContentCodes;

public class ContentCodePanel : Panel
{
    [Header("Display groups")]
    [SerializeField] GameObject inputGroup;   // Displayed if content code was not redeemed
    [SerializeField] GameObject sendingGroup; // Displayed while content is being delivered

    [Header("Input")]
    [SerializeField] TMP_InputField codeInput; // Where content code being redeemed is typed

    public class KittyKeeperContent
    {
        public PlayerReward[] rewards;
    }

    protected override void OnShow()
    {
        base.OnShow();

        // Reset on every show so the panel always opens on the input state.
        inputGroup.SetActive(true);
        sendingGroup.SetActive(false);
    }

    public void ButtonEvent_RedeemCode()
    {
        MKContentCodes.RequestContent(codeInput.text, CheckCodeForContent);
    }

    /// <summary>
    /// Static, so the callback reads no instance fields: it cannot hide sendingGroup or reach
    /// codeInput, and any screen changes go through the static MessagePanel.
    /// </summary>
    static MKContentCodes.ContentCodeDelegate CheckCodeForContent = delegate(string error, MKContentCode contentCode)
    {
        if(string.IsNullOrEmpty(error))
        {
            // Attempt to deserialize code information
            KittyKeeperContent code = JsonConvert.DeserializeObject<KittyKeeperContent>(contentCode.json);
            // A reply of "null" or an empty body deserializes to null; a body without "rewards"
            // still passes with a null array.
            if(code == null)
            {
                MessagePanel.ShowMessage(MessagePanel.MessageType.Generic, "Code response malformed, please contact support.", "Okay");
                return;
            }
        }
        else
        {
            // Matched by exact server text; any other error string, or changed wording, falls
            // through with no message shown.
            switch(error)
            {
                case "This code has already been redeemed.":
                    MessagePanel.ShowMessage(MessagePanel.MessageType.Generic, "You have already redeemed this code.", "Okay");
                    break;

                // Used-up, ineligible and unknown codes all show the same invalid-code message.
                case "This code has no more uses remaining.":
                case "UserID not eligible to redeem this code.":
                case "Unable to locate matching code on server.":
                    MessagePanel.ShowMessage(MessagePanel.MessageType.Generic, "Code is invalid, please check code and try again.", "Okay");
                    break;
            }
        }
    };
}
