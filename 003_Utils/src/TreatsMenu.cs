/*
 * World-space treat menu that sits under a kitty. Start points its canvas at the world-space UI
 * camera and shows the currently selected treat's sprite. OnTreat hands the parent KittyController
 * to the delegate set through SetSelectedDelegate. It then zooms the camera to that kitty and sets
 * SelectCatPanel's BlockConfigureTap flag.
 */
using System.Linq;
using UnityEngine;

public class TreatsMenu : MonoBehaviour
{
	[SerializeField] private KittyButton treatsButton;
	[SerializeField] private ManagedImage treatImage;
	public delegate void SelectedDelegate(KittyController kitty);
	public SelectedDelegate selectedDelegate;       
	void Start()
	{
		GetComponentInChildren<Canvas>().worldCamera = MasterCamera.Instance.WorldSpaceUICam;

		if(PlayerTreats.Instance.SelectedTreat != null)
		{
			treatImage.SetSprite( ManagedSprite.GetParameterWrapper(PlayerTreats.Instance.SelectedTreat) );
		}
	}


	public void SetSelectedDelegate(SelectedDelegate selectedDelegate)
	{
		this.selectedDelegate = selectedDelegate;
	}

	private CustomKittyAttributes GetKittyAttributes()
	{
		KittyController kittyController = transform.GetComponentInParent<KittyController>();
		if(kittyController == null )
		{
			return null;
		}

		// Matches the parent kitty's catId in the player's collection. Returns null when there is
		// no parent KittyController or no match.
		return PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == kittyController.Attributes.catId );
	}

	public void OnTreat()
	{
		if(selectedDelegate != null)
		{
			selectedDelegate( transform.GetComponentInParent<KittyController>() );
		}
		
		MasterCamera.Instance.EnterKittyCam( transform.GetComponentInParent<KittyController>(), false);
		PanelManager.Instance.GetPanel<SelectCatPanel>().BlockConfigureTap = true;
		// The delegate is cleared after each treat, so it fires once per SetSelectedDelegate call.
		selectedDelegate = null;
	}
}
