/*
 * Drives a watch-video button. Roughly every 0.3 seconds of frame time, it enables or disables
 * both its own KittyButton and playButton depending on whether ads may be shown and one is ready.
 * CanShowAds combines a local flag, reset to true on Awake and OnEnable, with the ad manager's
 * live availability. OnPlay shows an ad and calls the stored delegate on success.
 */
using UnityEngine;

public class WatchVideoCamera : MonoBehaviour
{
	public delegate void PlayDelegate();

	[SerializeField]
	private KittyButton playButton;
	private KittyButton watchCameraKittyButton;
	private PlayDelegate playDelegate;
	private bool canShowAds;
	/// <summary>
	/// Starting at the 0.3 threshold makes the first Update refresh the buttons at once.
	/// </summary>
	private float uiUpdateDelay = 0.3f;

	private KittyButton WatchCameraKittyButton
	{
		get
		{
			if (watchCameraKittyButton == null)
			{
				watchCameraKittyButton = GetComponent<KittyButton>();
			}
			return watchCameraKittyButton;
		}
	}

	public bool Pulsing
	{
		get
		{
			return WatchCameraKittyButton.Pulsing;
		}
		set
		{
			WatchCameraKittyButton.Pulsing = value;
		}
	}

	public bool CanShowAds
	{
		get
		{
			return canShowAds && IsAdAvailable;
		}
		set
		{
			canShowAds = value;
		}
	}

	private bool IsAdAvailable
	{
		get
		{
			return TorvaRa.MKAdManager.AdsEnabled && TorvaRa.MKAdManager.AdAvailable();
		}
	}

	private void Awake()
	{
		CanShowAds = true;
	}

	private void OnEnable()
	{
		CanShowAds = true;
	}

	private void OnDisable()
	{
	}

	private void Update()
	{
		uiUpdateDelay += Time.deltaTime;
		// When ads can't be shown the timer is not reset, so both buttons are disabled again on
		// every frame. When they can, the refresh repeats once at least 0.3 s has built up.
		if (!(uiUpdateDelay < 0.3f))
		{
			if (!CanShowAds)
			{
				if (WatchCameraKittyButton != null)
				{
					WatchCameraKittyButton.Interactable = false;
				}
				playButton.Interactable = false;
			}
			else
			{
				if (WatchCameraKittyButton != null)
				{
					WatchCameraKittyButton.Interactable = IsAdAvailable;
				}
				playButton.Interactable = IsAdAvailable;
				uiUpdateDelay = 0f;
			}
		}
	}

	public void SetPlayDelegate(PlayDelegate playDelegate = null)
	{
		this.playDelegate = playDelegate;
	}

	public Vector3 GetScreenSpace()
	{
		// The transform must be a RectTransform, and its world position is projected through the
		// UI camera into screen pixels.
		return MasterCamera.Instance.UiCam.WorldToScreenPoint((transform as RectTransform).position);
	}

	public void OnPlay()
	{
		// playDelegate is read when the success callback runs, not when OnPlay is called. A null
		// delegate is skipped, and failure only logs.
		TorvaRa.MKAdManager.ShowAd(Utils.AdPlacementIds.Default, delegate
		{
			Debug.LogError("[WatchVideoCamera] OnPlay() successful");
			if (playDelegate != null)
			{
				playDelegate();
			}
		}, delegate
		{
			Debug.LogError("[WatchVideoCamera] OnPlay() failed");
		});
	}
}
