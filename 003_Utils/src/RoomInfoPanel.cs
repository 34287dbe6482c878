/*
 * Info panel for one room. It shows the cat count against capacity and how many cats still lack a
 * treat, and it holds the treat and random-hat buttons. OnEnable refreshes the texts and both
 * buttons' interactability each time the panel becomes active. EnterRoom moves the camera into the
 * room, waits, turns on give-all-treats mode and opens the inventory on category 2. FadePanel
 * changes only the alpha of the frame and info bar images.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoomInfoPanel : Panel
{
	[SerializeField] private RoomManager room;

	[SerializeField] private TextMeshProUGUI kittieCount;
	[SerializeField] public KittyButton TreatButton;
	[SerializeField] public Image FrameBG;
	[SerializeField] public Image InfoBar;
	[SerializeField] private TextMeshProUGUI catsToTreat;
	[SerializeField] private KittyButton randomHatsButton;

	public KittyButton RandomHatsButton => randomHatsButton;

	private string CountFormat => "{0} / {1}";

	private void OnEnable()
	{
		if(kittieCount != null)
		{
			// Capacity is the room's base cat total plus its additional cats. For example, 3 cats
			// present, base 4 and 2 extra gives "3 / 6".
			kittieCount.text = string.Format(CountFormat, room.GetTotalKittiesFromRoom(), room.RoomKitties.TotalNumberOfCats + room.AdditionalNumberOfCats);
		}
		int count = UpdateTreatCount();

		if(TreatButton != null )
		{
			// The button is disabled only when the room's kitty list is empty and no cat lacks a
			// treat.
			TreatButton.Interactable = !(room.RoomKitties.KittiesInRoom.Count == 0 && count  == 0);
		}

		if(randomHatsButton != null)
		{
			randomHatsButton.Interactable = CheckForAvailableHats();
		}
	}

	public int UpdateTreatCount()
	{
		int count = CheckForBuffs();
		// A count of exactly 1 uses the TreatCountSingular key. Every other count, 0 included,
		// uses TreatCountPlural.
		string number = Translation.Get($"Panels/RoomInfoPanel/TreatCount{(count == 1 ? "Singular" : "Plural")}");
		catsToTreat.text = string.Format(number, count);
		return count;
	}

	private bool CheckForAvailableHats()
	{
		if(room == null)
		{
			return false;
		}

		return room.GetTotalKittiesFromRoom() > 0 && HatManager.Instance.AllOwnedHats().Count > 0;
	}

	public void OnRandomiseHats()
	{
		if(room != null)
		{
			MasterCamera.Instance.EnterRoomCam(room);
			HatManager.Instance.RandomHatForAllCatsInRoom(room);
		}
	}

	/// <summary>
	/// Counts non-null kitties whose attributes report no treat, skipping null entries. It reads
	/// room without a null check, so room must be assigned.
	/// </summary>
	public int CheckForBuffs()
	{
		int total = 0;

		foreach(KittyController kitty in room.RoomKitties.KittiesInRoom)
		{
			if(kitty == null)
			{
				continue;
			}
			
			if(!kitty.Attributes.HasTreat)
			{
				total++;
			}
		}

		return total;
	}

	public void EnterRoom()
	{
        // The coroutine runs on HouseController, so it is not bound to this panel's GameObject
        // staying active during the delay.
        HouseController.Instance.StartCoroutine(EnterRoomIE(.5f));
    }

	private IEnumerator EnterRoomIE(float delay = 0.5f)
	{
		if(room != null && MasterCamera.Instance != null)
		{
            MasterCamera.Instance.EnterRoomCam(room);
            // The realtime wait is not affected by Time.timeScale.
            yield return new WaitForSecondsRealtime(delay);
			// The flag is set before the inventory opens, so the inventory sees give-all-treats
			// mode when it shows.
			TreatsManager.Instance.GivingAllTreats = true;
	        PanelManager.Instance.GetPanel<InventoryPanel>().ShowWithCategory(2);
		}
	}

	public void FadePanel(float alpha)
    {
		// Color is a struct, so each colour is copied, its alpha changed and then assigned back.
		Color c = FrameBG.color;
		Color c2 = InfoBar.color;
		c.a = alpha;
		c2.a = alpha;
		FrameBG.color = c;
		InfoBar.color = c2;
    }
}
