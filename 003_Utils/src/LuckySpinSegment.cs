/*
 * Display for one lucky spin wheel segment: Configure stores the reward, writes the amount text
 * from LuckySpinManager and sets the image sprite for that reward with its aspect preserved. The
 * properties expose the image and the label.
 */
using UnityEngine;
using TMPro;

public class LuckySpinSegment : MonoBehaviour
{
    [SerializeField] private ManagedImage itemImage = null;
    [SerializeField] private TextMeshProUGUI itemAmount = null;

    public ManagedImage ItemImage {
        get {
            return itemImage;
        }
    }
    
    public TextMeshProUGUI ItemAmount {
        get {
            return itemAmount;
        }
    }

    private LuckySpinManager.LuckySpinReward reward;

    public void Configure(LuckySpinManager.LuckySpinReward reward) {
        this.reward = reward;
        itemAmount.text = LuckySpinManager.Instance.GetItemAmount(reward);

        itemImage.preserveAspect = true;
        itemImage.SetSprite(ManagedSprite.GetParameterWrapper(reward, null));
    }
}
