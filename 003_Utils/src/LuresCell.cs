/*
 * A counter row for buying one lure type. Minus and plus move amount within 0 to MaxLimit, and
 * every change goes through AmountChanged. AmountChanged refreshes the count, reprices with a
 * per-cat discount, updates the buttons and reports amount and cost to the delegate.
 * SetActiveState sets isFTUActive, which locks both buttons.
 */
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LuresCell : MonoBehaviour
{

    [SerializeField]
    private TextMeshProUGUI lureName;
    [SerializeField]
    private Image lureImage;
    [SerializeField]
    private Image bgImage;
    [SerializeField]
    private TextMeshProUGUI count;
    [SerializeField]
    private TextMeshProUGUI purchase;
    [SerializeField]
    private KittyButton minusButton;
    [SerializeField]
    private KittyButton plusButton;

    private LuresPanel.Fish fish;
    private int cost;
    private int amount;
    private int catCount;

    public KittyButton PlusButton { get { return plusButton; } }

    public const float DISCOUNT_PER_CAT = 0.15f;

    public bool isFTUActive = false;

    public delegate void OnAmountChangedDelegate(int amount, int cost);

    public OnAmountChangedDelegate amountChangedDelegate;

    /// <summary>
    /// Neither amount nor the price text changes here; call ClearDetails or SetAmount to refresh
    /// them.
    /// </summary>
    public void Configure(LuresPanel.Fish fish, int catCount = 1)
    {
        lureName.text = Translation.Get("Lures/{0}/Name", fish.ToString());
        this.catCount = catCount;
        this.fish = fish;
        UpdateButtonStates();
    }

    private void UpdateButtonStates()
    {
        if (isFTUActive)
        {
            minusButton.Interactable = false;
            plusButton.Interactable = false;
            return;
        }
        minusButton.Interactable = amount > 0;
        // Minus turns off at 0 and plus turns off at MaxLimit.
        plusButton.Interactable = amount < PlayerDataManager.Instance.Lures.MaxLimit;
    }

    public void ClearDetails()
    {
        amount = 0;
        AmountChanged();
    }

    public void SetAmountChangedDelegate(OnAmountChangedDelegate amountChangedDelegate)
    {
        this.amountChangedDelegate = amountChangedDelegate;
    }

    /// <summary>
    /// Sums one share per cat, floors each share on its own and lowers the rate by 0.15 each time.
    /// For example, BaseCost 10, amount 1 and 2 cats give 10 + floor(8.5) = 18. A catCount of 0
    /// gives 0.
    /// </summary>
    private void SetPurchasePrice()
    {
        cost = 0;
        float rate = 1f;
        // From the eighth cat on the rate stays at zero, so those shares add nothing to the total.
        for (int i = 0; i < catCount; i++)
        {
            cost += Mathf.FloorToInt(PlayerDataManager.Instance.Lures.BaseCost * amount * rate);
            rate = Mathf.Max(0f, rate - DISCOUNT_PER_CAT);
        }

        purchase.text = string.Format("<sprite name=\"Coin\">{0}", cost);
    }

    /// <summary>
    /// The price is computed before the delegate runs, so the listener receives the new cost.
    /// </summary>
    private void AmountChanged()
    {
        count.text = amount.ToString();
        SetPurchasePrice();
        UpdateButtonStates();
        if (amountChangedDelegate != null)
        {
            amountChangedDelegate.Invoke(amount, cost);
        }
    }

    public void OnMinus()
    {
        if (amount == 0)
        {
            return;
        }
        amount--;
        AmountChanged();
        MKAudioManager.Play("fish lure remove", Utils.SoundLibraries.Sounds, false, 1f, -1f);
    }

    public void OnPlus()
    {
        // At the limit the tap does nothing and plays no sound.
        if (amount == PlayerDataManager.Instance.Lures.MaxLimit)
        {
            return;
        }
        amount++;
        AmountChanged();
        MKAudioManager.Play("fish lure add", Utils.SoundLibraries.Sounds, false, 1f, -1f);
    }

    /// <summary>
    /// Out-of-range values are ignored without a sound or a callback.
    /// </summary>
    public void SetAmount(int count)
    {
        if (count < 0 || count > PlayerDataManager.Instance.Lures.MaxLimit)
        {
            return;
        }

        amount = count;
        AmountChanged();
    }

    /// <summary>
    /// Inactive halves the alpha of both images. Storing the inverse in isFTUActive keeps later
    /// UpdateButtonStates calls locked. Reactivating enables both buttons regardless of amount
    /// until the next change.
    /// </summary>
    public void SetActiveState(bool active)
    {
        isFTUActive = !active;
        float alpha = active ? 1.0f : 0.5f;
        Color temp = bgImage.color;
        temp.a = alpha;
        bgImage.color = temp;
        temp = lureImage.color;
        temp.a = alpha;
        lureImage.color = temp;
        minusButton.Interactable = active;
        plusButton.Interactable = active;
    }
}
