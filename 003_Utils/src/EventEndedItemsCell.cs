/*
 * Shows one special-event reward. ConfigureCell stores it and returns whether its sprite was set,
 * and RevealIfCollected uses that stored reward, firing the Activate trigger only if
 * SpecialEventManager reports it collected.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class EventEndedItemsCell : MonoBehaviour
{
    [SerializeField]
    private ManagedImage item;

    private SpecialEventReward reward;

    public bool ConfigureCell(SpecialEventReward reward)
    {
        // A null reward returns false and leaves any earlier stored reward and sprite in place.
        if (reward == null)
            return false;

        this.reward = reward;
        return item.SetSprite(SpecialEventManager.GetSpecialEventRewardSprite(reward));
    }

    public bool RevealIfCollected()
    {
        if (SpecialEventManager.SpecialEventRewardWasCollected(reward))
        {
            RevealCell();
            return true;
        }

        return false;
    }

    public void RevealCell()
    {
        if (GetComponent<Animator>() != null)
            GetComponent<Animator>().SetTrigger("Activate");
    }
}
