using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Badge showing the rewards multiplier, with rotating light rays behind it.
/// </summary>
public class RewardsBadge : MonoBehaviour
{
    [SerializeField]
    private TMPro.TextMeshProUGUI multiplierText;

    [SerializeField]
    private Image lightRays;

    public void SetMultiplier(int multiplier)
    {
        multiplierText.text = $"{multiplier}";
    }

    private void Update()
    {
        if (lightRays != null)
        {
            // Uses unscaled time so the rays keep turning while Time.timeScale is zero, at 50
            // degrees per second clockwise.
            lightRays.transform.Rotate(0f, 0f, -50f * Time.unscaledDeltaTime);
        }
    }
}
