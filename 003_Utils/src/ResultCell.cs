/*
 * One tile on a results screen. Each Configure overload sets the item sprite and the amount or
 * title text, then InitReveal either shows revealAnchor at once or hides it and shows it after a
 * delay. OnSelect fires the select delegate once and then drops it.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class ResultCell : MonoBehaviour
{

    public delegate void SelectDelegate();
    private SelectDelegate selectDelegate;

    [SerializeField]
    private ManagedImage item;
    [SerializeField]
    private TextMeshProUGUI amount;
    [SerializeField]
    private TextMeshProUGUI titleText;
    [SerializeField]
    private Transform revealAnchor;

    [SerializeField]
    private KittyButton button;
    public KittyButton Button { get { return button; } }

    /// <summary>
    /// Coins and gems map to preloaded sprites, and furniture and location map to their items when
    /// the reward is the matching subclass. Anything else, including a null reward or a failed
    /// cast, uses the safe fallback, with the transparent sprite as its own fallback.
    /// </summary>
    private ManagedSprite.ParameterWrapper GetSpriteParameterWrapperForReward(BaseReward reward, Sprite fallbackSprite = null)
    {
        Sprite safeFallback = ManagedSprite.GetSafeFallback(fallbackSprite);

        if (reward != null)
        {
            switch (reward.GetReward().type)
            {
                case PlayerReward.Reward.Coins:
                    return new ManagedSprite.ParameterWrapper(
                        SpriteManager.GetPreloadedSprite("MainCoin"),
                        ManagedSprite.LoadOrigins.Preloaded,
                        safeFallback);
                case PlayerReward.Reward.Gems:
                    return new ManagedSprite.ParameterWrapper(
                        SpriteManager.GetPreloadedSprite("MainGem"),
                        ManagedSprite.LoadOrigins.Preloaded,
                        safeFallback);
                case PlayerReward.Reward.Furniture:
                    FurnitureReward furnitureReward = reward as FurnitureReward;
                    if (furnitureReward != null)
                    {
                        return ManagedSprite.GetParameterWrapper(furnitureReward.ShopItem, true, safeFallback);
                    }
                    // Leaving the switch without returning reaches the fallback below.
                    break;
                case PlayerReward.Reward.Location:
                    LocationReward locationReward = reward as LocationReward;
                    if (locationReward != null)
                    {
                        return ManagedSprite.GetParameterWrapper(locationReward.Location, safeFallback);
                    }
                    break;
                default:
                    break;
            }
        }
        return new ManagedSprite.ParameterWrapper(safeFallback, ManagedSprite.LoadOrigins.Preloaded,
            SpriteManager.TransparentSprite);
    }

    /// <summary>
    /// A null location returns before InitReveal, so the anchor keeps its previous state.
    /// </summary>
    public void ConfigureCellWithLocation(LocationItem location, float revealDelay = -1)
    {
        if (location == null)
        {
            return;
        }

        item.SetSprite(ManagedSprite.GetParameterWrapper(location, false, SpriteManager.TransparentSprite));
        if (titleText != null)
        {
            titleText.text = string.Format("{0}", location.Id);
            titleText.gameObject.SetActive(true);
        }

        InitReveal(revealDelay);
    }

    public void ConfigureCellWithRoom(RoomManager room, float revealDelay = -1)
    {
        if (room == null)
        {
            return;
        }

        // Every room uses the same seating icon, and only the title differs.
        item.SetSprite("ShopTabImages/Icon_Seating", SpriteManager.TransparentSprite);
        if (titleText != null)
        {
            titleText.text = string.Format("{0}", room.Name);
            titleText.gameObject.SetActive(true);
        }

        InitReveal(revealDelay);
    }

    public void ConfigureCell(ManagedSprite.ParameterWrapper spriteParameterWrapper, string roomName, float revealDelay = -1)
    {
        item.SetSprite(spriteParameterWrapper);
        if (titleText != null)
        {
            titleText.text = roomName;
            titleText.gameObject.SetActive(true);
        }

        InitReveal(revealDelay);
    }

    /// <summary>
    /// Shop items show only the sprite; amount and title are hidden.
    /// </summary>
    public void ConfigureCell(ShopItem shopItem, float revealDelay = -1)
    {
        item.SetSprite(ManagedSprite.GetParameterWrapper(shopItem, true, SpriteManager.TransparentSprite));
        if (amount != null)
        {
            amount.gameObject.SetActive(false);
        }
        if (titleText != null)
        {
            titleText.gameObject.SetActive(false);
        }

        InitReveal(revealDelay);
    }

    /// <summary>
    /// The reward must be non-null because GetReward is called on it for the amount, although the
    /// sprite helper accepts null. "n0" adds group separators and no decimals, so 12345 shows as
    /// "12,345" in an English culture.
    /// </summary>
    public void ConfigureCell(BaseReward reward, float revealDelay = -1)
    {
        item.SetSprite(GetSpriteParameterWrapperForReward(reward));
        if (amount != null)
        {
            amount.text = string.Format("{0}", reward.GetReward().amount.ToString("n0"));
            amount.gameObject.SetActive(true);
        }
        if (titleText != null)
        {
            titleText.gameObject.SetActive(false);
        }

        InitReveal(revealDelay);
    }

    /// <summary>
    /// Any delay of 0 or less, including the default -1, shows the anchor immediately; with no
    /// anchor nothing happens.
    /// </summary>
    private void InitReveal(float delay)
    {
        if (revealAnchor != null)
        {
            if (delay > 0f)
            {
                StartCoroutine(Reveal(delay));
            }
            else
            {
                revealAnchor.gameObject.SetActive(true);
            }
        }
    }

    public void SetSelectDelegate(SelectDelegate selectDelegate = null)
    {
        this.selectDelegate = selectDelegate;
    }

    /// <summary>
    /// One-shot: after the callback runs it is cleared, so further taps do nothing until
    /// SetSelectDelegate is called again.
    /// </summary>
    public void OnSelect()
    {
        if (selectDelegate != null)
        {
            selectDelegate.Invoke();
        }
        selectDelegate = null;
    }

    private IEnumerator Reveal(float delay)
    {
        if (revealAnchor == null)
        {
            yield break;
        }

        revealAnchor.gameObject.SetActive(false);

        // Real-time wait, so the reveal still happens while Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(delay);

        revealAnchor.gameObject.SetActive(true);
    }
}
