/*
 * A world-space popup that loops through paw sprites and, when selected, opens the profile of the
 * kitty it sits under. Update advances the sprite cycle every frame. OnSelect unlocks the camera,
 * looks up the owning KittyController's cat in the player's collection and hands it to the
 * ProfilePanel. It then reports an analytics event, runs the one-shot hide callback and destroys
 * the popup at the end of the frame.
 */
using System.Collections;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;
using TMPro;

public class AlertPopup : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI floatingText;
    [SerializeField]
    private Image pawImage;
    [SerializeField]
    private Sprite[] paws;

    private float passedTime;
    private int index;

    /// <summary>
    /// Length of one full sprite loop in seconds, split evenly between the sprites in paws.
    /// </summary>
    private float totalAnimTimeInSeconds = 2;

    public delegate void OnHideDelegate();
    OnHideDelegate hideDelegate;

    // Use this for initialization
    void Start ()
    {
        var canvas = GetComponentInChildren<Canvas>();
        canvas.worldCamera = MasterCamera.Instance.WorldSpaceUICam;
    }
	
	// Update is called once per frame
	void Update ()
    {
        AnimatePaw();
    }

    public void SetHideDelegate(OnHideDelegate hideDelegate = null)
    {
        this.hideDelegate = hideDelegate;
    }

    void AnimatePaw()
    {
        // With no sprites there is nothing to cycle, and returning also stops passedTime from
        // growing.
        if (paws.Length == 0)
        {
            return;
        }
        // Example: 4 sprites over 2 seconds show 0.5 s each. Subtracting duration instead of
        // zeroing keeps the leftover time, but only one sprite step is taken per frame.
        float duration = totalAnimTimeInSeconds / paws.Length;
        if (passedTime >= duration)
        {
            index++;
            if (index >= paws.Length)
            {
                index = 0;
            }
            pawImage.sprite = paws[index];
            passedTime -= duration;
        }
        passedTime += Time.deltaTime;
    }

    public void OnSelect()
    {
        // The camera is unlocked before any early return, so it is released even when no kitty or
        // attributes are found; in that case the popup stays alive and the callback is not run.
        MasterCamera.Instance.LockCamera = false;
        var kitty = transform.GetComponentInParent<KittyController>();
        if(kitty == null)
        {
            return;
        }
        if (kitty.Attributes == null)
        {
            return;
        }
        var panel = PanelManager.Instance.GetPanel<ProfilePanel>();
        if (panel != null)
        {
            var playerKitty = PlayerKitties.Instance.GetKitty(kitty.Attributes.catId);
            if (playerKitty != null)
            {
                panel.ConfigureKitty(playerKitty, false);
            }
            else
            {
                MKLog.Log("Cat not found in collection");
            }
        }
        MKAnalytics.ReportKittyEvent("cat_keep_offer");
        if (hideDelegate != null)
        {
            hideDelegate();
        }
        // Cleared so the callback runs at most once.
        hideDelegate = null;
        StartCoroutine(DestroyIE());
    }

    IEnumerator DestroyIE()
    {
        yield return new WaitForEndOfFrame();
        Destroy(gameObject);
    }

    /// <summary>
    /// Drives the Animator's "Pulse" bool; it does nothing when the object has no Animator.
    /// </summary>
    public void Pulse(bool pulse = true)
    {
        var animator = GetComponent<Animator>();
        if(animator != null)
        {
            animator.SetBool("Pulse", pulse);
        }
    }

}
