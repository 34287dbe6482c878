/*
 * Shows one kitty card: Configure sets the title and a background tint looked up by card type from
 * the card manager, and Update spins the light-rays image. Two private methods play the float-up
 * and land sounds.
 */
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;

public class CardPanel : MonoBehaviour
{
    [SerializeField]
    private Image background;

    [SerializeField]
    private Image lightRays;

    [SerializeField]
    private Image overlay;

    [SerializeField]
    private TMPro.TextMeshProUGUI cardTitle;

    private KittyCard kittyCard;

    public void Configure(KittyCard kittyCard)
    {
        this.kittyCard = kittyCard;

        cardTitle.text = kittyCard.DisplayName;
        background.color = Singleton<KittyCardManager>.Instance.GetColourForCardType(kittyCard);
    }

    private void Update()
    {
        // Rotate light rays constantly no matter what
        if (lightRays != null)
        {
            // Unscaled time keeps the rays turning, 50 degrees per second clockwise, even when the
            // time scale is zero.
            lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
        }
    }

    private void PlaySlam()
    {
        MKAudioManager.Play("CardLandLevelUp", "Sounds", false, 1f, -1f);
    }

    private void PlayFloat()
    {
        MKAudioManager.Play("CardFloatUp", "Sounds", false, 1f, -1f);
    }
}
