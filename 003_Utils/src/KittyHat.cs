/*
 * Shows and hides a hat, either instantly or with an elastic scale-up from zero followed by a
 * short-lived particle. The first non-zero scale seen by Show or Hide is remembered as the full
 * size. Hide puts that scale back so a later instant Show appears at full size. Deactivating the
 * hat destroys any particle still alive.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class KittyHat : MonoBehaviour
{
    [SerializeField]
    private string hatId;

    private bool scaleSet;
    /// <summary>
    /// Stays at one until a non-zero local scale has been captured.
    /// </summary>
    private Vector3 expectedScale = Vector3.one;
    private readonly List<GameObject> activeParticles = new List<GameObject>();

    public string HatId
    {
        get
        {
            return hatId;
        }
    }

    public void Show(bool showPayoff = false)
    {
        // this isset to activate whether we animate or not
        if (showPayoff)
        {
            // The full size is captured only once; later calls reuse it.
            if (!scaleSet)
            {
                if (transform.localScale != Vector3.zero)
                {
                    expectedScale = transform.localScale;
                    scaleSet = true;
                }
            }
            // Shrinking before activation means the hat is never drawn at full size before the
            // tween starts.
            transform.localScale = Vector3.zero;
            gameObject.SetActive(true);
            transform.DOScale(expectedScale, 1).SetEase(Ease.InOutElastic);
            // The coroutine belongs to this object, so hiding stops it and OnDisable destroys a
            // particle it already spawned.
            StartCoroutine(RunParticle());
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    public void Hide()
    {
        if (!scaleSet)
        {
            if (transform.localScale != Vector3.zero)
            {
                expectedScale = transform.localScale;
                scaleSet = true;
            }
        }
        gameObject.SetActive(false);
        gameObject.transform.localScale = expectedScale;
    }

    private void OnDisable()
    {
        foreach (GameObject p in activeParticles)
        {
            if (p != null)
            {
                Destroy(p);
            }
        }
        activeParticles.Clear();
    }

    System.Collections.IEnumerator RunParticle()
    {
        // The particle appears 0.5 s of real time after the hat, is parented to it and is
        // destroyed after another second.
        yield return new WaitForSecondsRealtime(0.5f);

        GameObject particle = Instantiate(HatManager.Instance.SpawnParticle, this.transform.position, this.transform.rotation, this.transform);
        activeParticles.Add(particle);
        yield return new WaitForSecondsRealtime(1f);
        activeParticles.Remove(particle);
        Destroy(particle);
    }
}
