/*
 * Shows the XP and coins gained, each with an icon, then fades them in, holds and fades them out
 * before destroying itself. SetAmounts fills the texts and hides the icon for an amount of zero or
 * less. It must run before Animate, because both fades only tween the parts whose amount is
 * positive. After the fade-out, the one-shot hide callback runs and the object is destroyed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class KittyXP : MonoBehaviour
{
    [SerializeField]
    private Image starImage;
    [SerializeField]
    private TextMeshProUGUI xpGain;
    [SerializeField]
    private Image coinImage;
    [SerializeField]
    private TextMeshProUGUI coinGain;

    private int xp;
    private int coins;

    public delegate void OnHideDelegate();
    OnHideDelegate hideDelegate;

    public void SetAmounts(int xp, int coins)
    {
        this.xp = xp;
        this.coins = coins;
        xpGain.text = xp.ToString();
        coinGain.text = coins.ToString();
        // Only the icons are hidden for non-positive amounts; both texts are still set.
        starImage.gameObject.SetActive(xp > 0);
        coinImage.gameObject.SetActive(coins > 0);
    }

    public void SetHideDelegate(OnHideDelegate hideDelegate = null)
    {
        this.hideDelegate = hideDelegate;
    }

    /// <summary>
    /// Gives other code the icon transforms, for example as positions to aim effects at.
    /// </summary>
    public Transform XPTransform { get { return starImage.transform; } }
    public Transform CoinTransform { get { return coinImage.transform; } }

    public void Animate(float duration = 0.5f)
    {
        StartCoroutine(FadeEffect(duration));
    }

    private IEnumerator AnimateFloatingXP(float duration = 1, float fade = 0.5f)
    {
        // Here duration is how long the values stay fully visible before fading out.
        yield return new WaitForSeconds(duration);
        if (xp > 0)
        {
            DOTween.ToAlpha(() => starImage.color, x => starImage.color = x, 0, fade);
            DOTween.ToAlpha(() => xpGain.color, x => xpGain.color = x, 0, fade);
        }
        if (coins > 0)
        {
            DOTween.ToAlpha(() => coinImage.color, x => coinImage.color = x, 0, fade);
            DOTween.ToAlpha(() => coinGain.color, x => coinGain.color = x, 0, fade);
        }
        yield return new WaitForSeconds(fade);
        if(hideDelegate != null)
        {
            hideDelegate();
        }
        // Cleared so the callback runs at most once before the object is destroyed.
        hideDelegate = null;
        Destroy(gameObject);
    }

    public IEnumerator FadeEffect(float fade)
    {
        // Both texts start transparent, and coinGain takes xpGain's RGB along with the zero alpha.
        // The icons are not reset, so they tween from their current alpha.
        var color = xpGain.color;
        color.a = 0;
        xpGain.color = color;
        coinGain.color = color;

        if (xp > 0)
        {
            DOTween.ToAlpha(() => starImage.color, x => starImage.color = x, 1, fade);
            DOTween.ToAlpha(() => xpGain.color, x => xpGain.color = x, 1, fade);
        }
        if (coins > 0)
        {
            DOTween.ToAlpha(() => coinImage.color, x => coinImage.color = x, 1, fade);
            DOTween.ToAlpha(() => coinGain.color, x => coinGain.color = x, 1, fade);
        }

        yield return new WaitForSeconds(fade);

        // Example: Animate(0.5) fades in over 0.5 s, holds 1 s and fades out over 0.5 s, so the
        // object is destroyed about 2 s after the call.
        StartCoroutine(AnimateFloatingXP(1, 0.5f));
    }

}
