/*
 * Shows the selected hat on a world-space button over a kitty. A tap passes the parent kitty to a
 * one-shot callback, enters kitty camera on it and blocks configure taps on the cat selection
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HatMenu : MonoBehaviour
{
	[SerializeField]
	KittyButton hatButton;
	[SerializeField]
	ManagedImage hatImage;

	public delegate void SelectedDelegate(KittyController kitty);
	public SelectedDelegate selectedDelegate;

	// Use this for initialization
	void Start ()
	{
		GetComponentInChildren<Canvas>().worldCamera = MasterCamera.Instance.WorldSpaceUICam;
		if (HatManager.Instance.SelectedHat != null)
		{
			hatImage.SetSprite(ManagedSprite.GetParameterWrapper(HatManager.Instance.SelectedHat));
		}

	}

	public void SetSelectedDelegate(SelectedDelegate selectedDelegate = null)
	{
		this.selectedDelegate = selectedDelegate;
	}

	public void OnHat()
	{
		if (selectedDelegate != null)
		{
			selectedDelegate(GetComponentInParent<KittyController>());
		}

		MasterCamera.Instance.EnterKittyCam(GetComponentInParent<KittyController>());
		Singleton<PanelManager>.Instance.GetPanel<SelectCatPanel>().BlockConfigureTap = true;
		// Cleared after the call, so a delegate serves only one tap.
		selectedDelegate = null;
	}
}
