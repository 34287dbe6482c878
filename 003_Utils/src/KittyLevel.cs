/*
 * A world-space level label that closes itself with a "Close" animation and then destroys its
 * object. Configure sets whether it closes automatically after a delay. HideMenu closes it on
 * demand, either through the same animation or at once when forced.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions.Must;
using TMPro;

public class KittyLevel : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI level;

    private bool autoHide;
    private float secondsTillHide;

    private Animator animator;

    public TextMeshProUGUI Level
    {
        get
        {
            return level;
        }
    }

    void Awake ()
    {
        animator = GetComponent<Animator>();
    }

    void Start()
    {
        var canvas = GetComponentInChildren<Canvas>();
        canvas.worldCamera = MasterCamera.Instance.WorldSpaceUICam;
    }

    public void Configure(bool autoHide = true, float secondsTillHide = 2)
    {
        this.autoHide = autoHide;
        this.secondsTillHide = secondsTillHide;
        if (autoHide)
        {
            // Configure has to be called for the timed close to start; the label otherwise stays
            // until HideMenu.
            StartCoroutine(HideMenuIE());
        }
    }

    public void HideMenu(bool forceClose = false)
    {
        // A forced close destroys the object immediately and skips the animation.
        if (forceClose)
        {
            Destroy(gameObject);
        }
        else
        {
            // Coroutines cannot start on an inactive object, so an inactive label is left as it
            // is.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(HideMenuIE());
            }

        }
    }

    IEnumerator HideMenuIE()
    {
        // With autoHide set, a HideMenu call also waits the full delay and starts a second close
        // alongside the one from Configure; otherwise it waits one frame.
        if (autoHide)
        {
            yield return new WaitForSecondsRealtime(secondsTillHide);
        }
        else
        {
            yield return new WaitForEndOfFrame();
        }
        animator.SetTrigger("Close");
        // The 0.25 s wait gives the Close animation time to play before the object is destroyed.
        yield return new WaitForSecondsRealtime(0.25f);
        StartCoroutine(DestroyIE());
    }

    IEnumerator DestroyIE()
    {
        yield return new WaitForEndOfFrame();
        Destroy(gameObject);
    }

}
