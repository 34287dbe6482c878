/*
 * Builds and shows modal messages from a MessageType. GetMessageInfo turns the type and optional
 * strings into a title, a description and a button group. ShowMessage then clones the panel
 * registered with PanelManager under its ScalarParent, fills in the texts, switches on one button
 * group and shows the clone. Callers attach callbacks to the returned clone with
 * SetMessageDelegate. OnConfirm or OnCancel runs the matching callback, then clears both callbacks
 * and hides the panel, and OnHide destroys any instance that is not the registered one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessagePanel : Panel
{
    [SerializeField]
    private TextMeshProUGUI titleBack;
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI description;

    [SerializeField]
    private GameObject singleButton;
    [SerializeField]
    private GameObject doubleButton;
    [SerializeField]
    private GameObject itemButton;

    [SerializeField]
    private Image itemSprite;
    [SerializeField]
    private TextMeshProUGUI itemCountText;
    [SerializeField]
    private TextMeshProUGUI itemButtonText;

    /// <summary>
    /// Exposed read-only through GemSprite for callers that need the gem icon, for example for
    /// SetItemButton.
    /// </summary>
    [SerializeField] 
    private Sprite gemSprite;

    public Sprite GemSprite
    {
        get { return gemSprite; }
    }

    /// <summary>
    /// Run by OnConfirm, and by OnCancel only through cancelDelegate; both are cleared after either
    /// button is handled.
    /// </summary>
    public OnMessageDelegate messageDelegate;
    public OnMessageDelegate cancelDelegate;

    public delegate void OnMessageDelegate();

    public enum MessageType
    {
        Generic,
        CatLimitReached,
        NoRoomAvailable,
        SavePhotoConfirmation,
        BuyGemsQuestion,
        BuyCoinsQuestion,
        AreYouSure,
        SkipQuestConfirm,
        TitleAndMessage,
        SpendGemsQuestion
    }

    /// <summary>
    /// Chooses which one of the three button GameObjects ShowMessage activates.
    /// </summary>
    private enum ButtonGroup
    {
        Single,
        Double,
        Item
    }



    /// <summary>
    /// Returned as nullable, so a type with no case yields null instead of a half-filled message.
    /// </summary>
    private struct Message
    {
        public string title;
        public string description;

        public Sprite itemSprite;

        public ButtonGroup buttonGroup;
    }


    protected override void OnShow()
    {
        base.OnShow();
    }

    protected override void OnHide()
    {
        base.OnHide();

        // Only clones made by ShowMessage are destroyed on hide; the registered panel stays
        // available as the template.
        if (Singleton<PanelManager>.Instance.GetPanel<MessagePanel>() != this)
        {
            Destroy(gameObject);
        }
    }       
    

    private static Message? GetMessageInfo(MessageType type, params string[] extraData)
    {
        switch (type)
        {
            // The first extra string becomes the description, and an empty or null array gives an
            // empty description.
            case MessageType.Generic:
                return new Message
                {
                    title = Translation.Get("Game/ShortTitle"),
                    description = extraData != null && extraData.Length > 0 ? extraData[0] : string.Empty,
                    buttonGroup = ButtonGroup.Single
                };
            // Uses extraData[0] as the title and extraData[1] as the description, each falling
            // back when missing.
            case MessageType.TitleAndMessage:
                return new Message
                {
                    title = extraData != null && extraData.Length > 0 ? extraData[0] : Translation.Get("Default/Game/ShortTitle"),
                    description = extraData != null && extraData.Length > 1 ? extraData[1] : string.Empty,
                    buttonGroup = ButtonGroup.Single
                };
            case MessageType.CatLimitReached:
                return new Message
                {
                    title = Translation.Get("Panels/Common/Term/UhOh"),
                    description = Translation.Get("Panels/MessagePanel/{0}/Description",type),
                    buttonGroup = ButtonGroup.Single
                };
            case MessageType.NoRoomAvailable:
                return new Message
                {
                    title = Translation.Get("Panels/MessagePanel/{0}/Title",type),
                    description = string.Format(Translation.Get("Panels/MessagePanel/{0}/Description",type), extraData),
                    buttonGroup = ButtonGroup.Single
                };
            case MessageType.SavePhotoConfirmation:
                return new Message
                {
                    title = Translation.Get("Panels/MessagePanel/{0}/Title",type),
                    description = Translation.Get("Panels/MessagePanel/{0}/Description",type),
                    buttonGroup = ButtonGroup.Single
                };
            case MessageType.BuyGemsQuestion:
                return new Message
                {
                    title = Translation.Get("Panels/MessagePanel/{0}/Title",type),
                    description = Translation.Get("Panels/MessagePanel/{0}/Description",type),
                    buttonGroup = ButtonGroup.Double
                };
            case MessageType.BuyCoinsQuestion:
                return new Message
                {
                    title = Translation.Get("Panels/MessagePanel/{0}/Title",type),
                    description = Translation.Get("Panels/MessagePanel/{0}/Description",type),
                    buttonGroup = ButtonGroup.Double
                };
            case MessageType.AreYouSure:
                return new Message
                {
                    title = Translation.Get("Panels/Common/Term/AreYouSure"),
                    description = Translation.Get("{0}", extraData),
                    buttonGroup = ButtonGroup.Double
                };
            case MessageType.SkipQuestConfirm:
                return new Message
                {
                    title = Translation.Get("Panels/MessagePanel/{0}/Title",type),
                    description = Utils.IconAndText.SpendCurrency(true, GetCount(extraData.Length > 0 ? extraData[0] : string.Empty), false),
                    buttonGroup = ButtonGroup.Item
                };
            case MessageType.SpendGemsQuestion:
                return new Message
                {
                    title = Translation.Get("Panels/Common/Term/AreYouSure"),
                    description = Utils.IconAndText.SpendCurrency(true, GetCount(extraData.Length > 0 ? extraData[0] : string.Empty), false),
                    buttonGroup = ButtonGroup.Double
                };
            
        }

        // Reached for any type without a case; ShowMessage logs an error and returns null.
        return null;
        
    }

    private static int GetCount(string text)
    {
        int temp = 0;
        // A failed TryParse leaves temp at 0, so bad input yields 0 after the log.
        if (!int.TryParse(text, out temp))
        {
            Debug.Log("Unable to convert parameter to integer");
        }
        return temp;
    }
    public void SetMessageDelegate(OnMessageDelegate messageDelegate)
    {
        this.messageDelegate = messageDelegate;
        // Clears any earlier cancel callback so it cannot fire for this message.
        this.cancelDelegate = null;
    }  

    public void SetMessageDelegate(OnMessageDelegate confirmDelegate, OnMessageDelegate cancelDelegate)
    {
        this.messageDelegate = confirmDelegate;
        this.cancelDelegate = cancelDelegate;
    }

    public void OnConfirm()
    {
        if (messageDelegate != null)
        {
            // The callback runs before Cleanup, while the panel is still shown.
            messageDelegate();
        }
        Cleanup();

    }

    public void OnCancel()
    {
        if (cancelDelegate != null)
        {
            cancelDelegate();
        }
        Cleanup();
    }

    private void Cleanup()
    {
        // Callbacks are dropped before Hide, so a second press finds nothing to invoke.
        messageDelegate = null;
        cancelDelegate = null;
        Hide();
    }

    public void SetItemButton(Sprite sprite, string label, int count)
    {
        itemButtonText.text = label;
        itemCountText.text = count.ToString();
        itemSprite.sprite = sprite;

        // This overrides the group chosen by ShowMessage, so it must be called after ShowMessage
        // to take effect.
        doubleButton.SetActive(false);
        singleButton.SetActive(false);
        itemButton.SetActive(true);
    }

    public static MessagePanel ShowMessage(MessageType type,params string[] extraData)
    {
        Message? mess = GetMessageInfo(type, extraData);

        if (mess != null)
        {
            MessagePanel panel = Instantiate(Singleton<PanelManager>.Instance.GetPanel<MessagePanel>(), Singleton<PanelManager>.Instance.ScalarParent);
            panel.doubleButton.SetActive(mess.Value.buttonGroup == ButtonGroup.Double);
            panel.singleButton.SetActive(mess.Value.buttonGroup == ButtonGroup.Single);
            panel.itemButton.SetActive(mess.Value.buttonGroup == ButtonGroup.Item);
            string str = mess.Value.title;
            // The same title goes to two text objects that are layered together.
            panel.titleBack.text = str;
            panel.title.text =  str;
            panel.description.text = mess.Value.description;
            panel.Show();
            // Returning the clone lets the caller attach callbacks or an item button.
            return panel;
        }

        Debug.LogError("Unable to generate message for type " + type);

        return null;

    }

    /// <summary>
    /// The empty override means the back button has no effect on this panel; only its own buttons
    /// close it.
    /// </summary>
    public override void OnBackPressed()
    {
    }
}
