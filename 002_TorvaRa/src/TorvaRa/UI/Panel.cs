using System;
using UnityEngine;

namespace TorvaRa
{
	/// <summary>
	/// Base of the game's panels. Show presents the panel and tells the PanelManager; Hide sets the animator's
	/// "Hide" trigger, whose state's PanelHideListener calls HideComplete at its end (with no animator or
	/// controller the hide completes at once); HideComplete deactivates the panel, tells the manager and
	/// calls OnHide.
	/// </summary>
	public abstract class Panel : MonoBehaviour
	{
		public enum PanelShowType { Normal, Modal, ModeltNoInteraction, Fullscreen }

		[SerializeField]
		protected Animator panelAnimator;
		[SerializeField]
		protected PanelShowType panelShowType = PanelShowType.Normal;

		protected bool isBeingPresented;

		private Action onHideComplete;

		public PanelShowType ShowType { get { return panelShowType; } }

		protected virtual void Awake()
		{
			if (panelAnimator == null)
				panelAnimator = GetComponent<Animator>();
		}

		/// <summary>
		/// Presents the panel; a panel already shown stays as it is, without a second OnShow.
		/// </summary>
		public void Show()
		{
			if (isBeingPresented && gameObject.activeSelf)
				return;
			gameObject.SetActive(true);
			isBeingPresented = true;
			// The manager hears of the panel before OnShow, so an OnShow that hides again at once leaves the
			// active list as it found it.
			if (PanelManager.Instance != null)
				PanelManager.Instance.PanelDidShow(this);
			if (panelAnimator != null)
				panelAnimator.SetTrigger("Show");
			OnShow();
		}

		public virtual void Hide()
		{
			// An animator without a controller plays no hide state, so nothing would complete the hide.
			if (panelAnimator != null && panelAnimator.runtimeAnimatorController != null && isBeingPresented)
				panelAnimator.SetTrigger("Hide");
			else
				HideComplete();
		}

		/// <summary>
		/// Hides the panel and calls onComplete once the hide has completed.
		/// </summary>
		public void HideThenDo(Action onComplete)
		{
			onHideComplete = onComplete;
			Hide();
		}

		/// <summary>
		/// Called again by the animator while the hide state stays at its end: only the first call acts.
		/// </summary>
		public virtual void HideComplete()
		{
			if (!isBeingPresented)
				return;
			isBeingPresented = false;
			gameObject.SetActive(false);
			if (PanelManager.Instance != null)
				PanelManager.Instance.PanelDidHide(this);
			OnHide();

			Action then = onHideComplete;
			onHideComplete = null;
			if (then != null)
				then();
		}

		protected virtual void OnShow()
		{
		}

		protected virtual void OnHide()
		{
		}

		public virtual void OnBackPressed()
		{
			Hide();
		}
	}
}
