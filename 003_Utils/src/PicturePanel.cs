/*
 * Shows a sequence of pictures in a panel one at a time, spawning each picture's effects and
 * sounds after their own delays. ShowPicture resets the index and shows the first picture. Later
 * pictures come from a tap, the back button, or, in auto-cycle mode, a one-second timer that
 * starts once the panel has shown. Stepping past the last picture hides the panel and then calls
 * the completion delegate.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class PicturePanel : Panel
{
	[Serializable]
	public struct PictureData
	{
		public string pictureResourceName;

		public EffectData[] effectData;

		public AudioData[] soundsToPlay;
	} 

	public delegate void PictureCompleteDelegate();

	[SerializeField]
	private ManagedImage pictureImage;

	[SerializeField]
	private Transform effectAnchor;

	[SerializeField]
	private TextMeshProUGUI caption;

	private PictureCompleteDelegate pictureComplete;

	private int currentPictureShown;

	private PictureData[] pictures;

	private bool autoCycle;

	private bool startedCycling;

	private float cycleTime;

	private GameObject currentEffect;

	[Serializable]
	public struct EffectData
	{
		public GameObject specialEffect;

		public bool effectAboveImage;

		public float delay;
	}

	[Serializable]
	public struct AudioData
	{
		public AudioClip audioClip;

		public float delay;
	}

    public PicturePanel() : base()
    {
    }

	/// <summary>
	/// The timer runs only after OnShow sets startedCycling, and it uses unscaled time so a paused
	/// game still advances. Once the timer passes one second, it resets and steps to the next
	/// picture.
	/// </summary>
	private void Update()
	{
		if (autoCycle && startedCycling) {
			cycleTime += Time.unscaledDeltaTime;
			if (cycleTime > 1.0f) {
				cycleTime = 0f;
				CycleImage ();
			} 
		} 
	} 

	public void ShowPicture(PictureData[] picturesToShow, PictureCompleteDelegate pictureComplete, bool autoCycle)
	{
		// Null or empty input returns without showing the panel or calling the completion
		// delegate.
		if (picturesToShow == null || picturesToShow.Length == 0) {
			return;
		} 

		startedCycling = false;

		// Starts at -1 because CycleImage increments first, so the call below shows picture 0.
		currentPictureShown = -1;
		this.autoCycle = autoCycle;
		this.pictures = picturesToShow;
		this.pictureComplete = pictureComplete;

		CycleImage();

		Show();
	} 

	protected override void OnShow()
	{
		base.OnShow();

		startedCycling = true;
	} 

	private string GetPictureResourcePath(string picture)
	{
		return "StoryMomentPictures/" + picture;
	}

	private void CycleImage()
	{
		// Advances before checking. With three pictures, the call that moves the index to 3 closes
		// the panel instead of showing anything.
		currentPictureShown++;
		if (currentPictureShown >= pictures.Length) {
			CloseDialogue ();
			return;
		} 

		if (currentEffect != null) {
			Destroy (currentEffect);
		} 

		pictureImage.SetSprite(GetPictureResourcePath(pictures[currentPictureShown].pictureResourceName));
		pictureImage.preserveAspect = true;

		if (pictures [currentPictureShown].effectData != null && pictures [currentPictureShown].effectData.Length > 0) {
			foreach (EffectData data in pictures[currentPictureShown].effectData) {
				StartCoroutine (SpawnEffectIE (data));
			}
		} 

		if (pictures [currentPictureShown].soundsToPlay != null && pictures [currentPictureShown].soundsToPlay.Length > 0) {
			foreach (AudioData data in pictures[currentPictureShown].soundsToPlay) {
				// Sound coroutines run on StoryMomentManager rather than this panel, so they
				// follow that object's lifetime instead of the panel's.
				StoryMomentManager.Instance.StartCoroutine (PlaySoundIE(data));
			}
		} 
	} 

	public void ShowCaption(string message)
	{
		caption.text = message;
		caption.gameObject.SetActive (true);
	} 

	private IEnumerator SpawnEffectIE(EffectData data)
	{
		yield return new WaitForSecondsRealtime (data.delay);

		currentEffect = Instantiate<GameObject> (data.specialEffect, this.effectAnchor.position, this.effectAnchor.rotation, this.effectAnchor);

		// Later siblings draw on top in Unity UI. Moving the anchor last puts its effects above
		// the image, and moving it first puts them below.
		if (data.effectAboveImage) {
			effectAnchor.SetAsLastSibling ();
		} else {
			effectAnchor.SetAsFirstSibling ();
		} 
	} 

	private IEnumerator PlaySoundIE(AudioData data)
	{
		yield return new WaitForSecondsRealtime (data.delay);

		TorvaRa.MKAudioManager.Play (data.audioClip);
	} 

	public void ImageTapped()
	{
		CycleImage ();
	} 

	public void CloseDialogue()
	{
		Hide();

		if (pictureComplete != null) {
			pictureComplete();
		} 
	}

	protected override void OnHide()
	{
		base.OnHide();

		caption.text = string.Empty;
		caption.gameObject.SetActive (false);
	} 

	public override void OnBackPressed()
	{
		// Back acts like a tap and advances to the next picture, or closes after the last one.
		CycleImage ();
	}
}
