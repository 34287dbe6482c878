/*
 * Lets the player type a content code, ask the server for its content, and grant any coin, gem, XP
 * or candy rewards it holds. Pressing redeem swaps the input view for the sending view and passes
 * the typed text to MKContentCodes.RequestContent with CheckCodeForContent as the callback. The
 * callback swaps the views back and then reads the JSON body into rewards on success. On failure
 * it maps the server's error text to a message for the player.
 */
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

    /// <summary>
    /// Shape of the code's JSON body; if the JSON has no "rewards" field, the array stays null and
    /// the loop below treats it as empty.
    /// </summary>
    public class KittyKeeperContent
    {
        public PlayerReward[] rewards;
    }

    /// <summary>
    /// Every show starts from the input view, whatever state the panel was left in.
    /// </summary>
    protected override void OnShow()
    {
        base.OnShow();

        inputGroup.SetActive(true);
        sendingGroup.SetActive(false);
    }

    public void ButtonEvent_RedeemCode()
    {
        // The views swap before the request is sent, and the callback swaps them back.
        inputGroup.SetActive(false);
        sendingGroup.SetActive(true);

        MKContentCodes.RequestContent(codeInput.text, CheckCodeForContent);
    }

    void CheckCodeForContent(string error, MKContentCode contentCode)
    {
        // The input view comes back on both success and error, so another code can be typed
        // straight away.
        inputGroup.SetActive(true);
        sendingGroup.SetActive(false);

        if(string.IsNullOrEmpty(error))
        {
            // Attempt to deserialize code information
            KittyKeeperContent code = JsonConvert.DeserializeObject<KittyKeeperContent>(contentCode.json);
            // DeserializeObject gives null for a body such as the JSON literal null.
            if(code == null)
            {
                MessagePanel.ShowMessage(MessagePanel.MessageType.Generic, "Code response malformed, please contact support.", "Okay");
                return;
            }

            // Rewards that need no item of their own, each granted as its reward class applies it.
            foreach (PlayerReward reward in code.rewards ?? new PlayerReward[0])
            {
                switch (reward.type)
                {
                    case PlayerReward.Reward.Coins: new CoinReward(reward).ApplyReward(); break;
                    case PlayerReward.Reward.Gems: new GemReward(reward).ApplyReward(); break;
                    case PlayerReward.Reward.XP: new XPReward(reward).ApplyReward(); break;
                    // Candy is the one reward type whose constructor also takes the amount as a
                    // second argument.
                    case PlayerReward.Reward.Candy: new CandyReward(reward, reward.amount).ApplyReward(); break;
                }
            }
            MessagePanel.ShowMessage(MessagePanel.MessageType.Generic, "Code redeemed, enjoy your rewards!", "Okay");
        }
        else
        {
            switch(error)
            {
                // Error texts are matched exactly, so any change in the server's wording matches
                // none of these cases.
                case "This code has already been redeemed.":
                    MessagePanel.ShowMessage(MessagePanel.MessageType.Generic, "You have already redeemed this code.", "Okay");
                    break;

                case "This code has no more uses remaining.":
                case "UserID not eligible to redeem this code.":
                case "Unable to locate matching code on server.":
                    MessagePanel.ShowMessage(MessagePanel.MessageType.Generic, "Code is invalid, please check code and try again.", "Okay");
                    break;
            }
        }
    }
}
