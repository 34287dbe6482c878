/*
 * Singleton that drives room-picking mode. EnableRenderersForRenovated switches the house to
 * RoomSelectionState, marks each renovated room's overlay valid or invalid, and registers a fresh
 * tap recognizer. A tap raycasts onto the RoomSelection layer and hands the hit room to the
 * RoomSelectorPanel stored by SetPanel, so SetPanel must be called before any tap arrives.
 * DisableRenderers hides every overlay and popup, clears the single-room restriction and leaves
 * the selection state. ForceSingleRoomNextShow limits the valid rooms to one room number until
 * DisableRenderers runs.
 */
using DG.Tweening;
using UnityEngine;

public class RoomSelectionManager : MonoBehaviour
{
	[SerializeField, Header("Materials")] private Material validMaterial;
	[SerializeField] private Material invalidMaterial;
	[SerializeField] private Material lockedMaterial;

	private TKTapRecognizer tapRecognizer;
	private RoomSelectorPanel panel;
	private bool isSelectingRoom;
	[SerializeField] private Transform rendererParent;
	/// <summary>
	/// Empty means every renovated room can be picked. Otherwise only the room whose RoomNumber
	/// equals this id can be picked.
	/// </summary>
	private string forceSingleRoomId = string.Empty;

	public static RoomSelectionManager Instance { get; private set; }
	public Material ValidMaterial => validMaterial;
	public Material InvalidMaterial => invalidMaterial;
	public Material LockedMaterial => lockedMaterial;
	public bool IsSelectingRoom => isSelectingRoom;
	public string ForceSingleRoomID
	{
		get { return forceSingleRoomId; }
		set { forceSingleRoomId = value; }
	}

	public void Awake()
	{
		Instance = this;
	}

	public void SetPanel(RoomSelectorPanel panel)
	{
		this.panel = panel;
	}

	public void EnableRenderersForRenovated(bool isFurniture, bool hideInvalid,bool isTreat)
	{
		HouseController.Instance.StateMachine.ChangeState(new RoomSelectionState());
		isSelectingRoom = true;

		foreach(RoomManager room in HouseController.Instance.RoomsRenovated)
		{
			// Full rooms are invalid only when neither furniture nor a treat is being placed. With
			// furniture or a treat, full rooms fall through to the single-room check below.
			if(room.IsFullRoom && !isFurniture && !isTreat)
			{
				room.RoomSelectionOverlay.ShowInvalid();
				if(!isFurniture && !isTreat )
				{
					room.ShowRoomCountPopup(true);
				}		
			}
			else if(forceSingleRoomId == string.Empty || room.RoomNumber == forceSingleRoomId)
			{
				room.RoomSelectionOverlay.ShowValid();
				if( !isFurniture && !isTreat )
				{
					room.ShowRoomCountPopup(true);
				}		
			}
			else
			{
				room.RoomSelectionOverlay.ShowInvalid();
				if( !isFurniture && !isTreat )
				{
					room.ShowRoomCountPopup(false);
				}
			}
		}

		// A new recognizer replaces the previous one every time this runs.
		ConfigureTap();
	}

	public void DisableRenderers(bool hideInvalid)
	{
		foreach(RoomManager room in HouseController.Instance.RoomsRenovated)
		{
			room.RoomSelectionOverlay.Hide();
			room.ShowRoomCountPopup(false);
		}

		isSelectingRoom = false;
		forceSingleRoomId = string.Empty;

		// Exit only runs while the state is still RoomSelectionState. That Exit switches the house
		// to a new GameState.
		if(HouseController.Instance.StateMachine.IsState(typeof(RoomSelectionState)))
		{
			HouseController.Instance.StateMachine.GetCurrentState().Exit();
		}
	}

	private void CheckRoomSelection(Vector3 position)
	{
		Ray ray = Camera.main.ScreenPointToRay(position);

		// The mask is a single bit at the RoomSelection layer's index, so the ray ignores all
		// other layers.
		if(Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, 1 << LayerMask.NameToLayer(Utils.LayerMasks.RoomSelection)))
		{
			RoomSelectionOverlay overlay = hit.transform.gameObject.GetComponent<RoomSelectionOverlay>();

			// The room must be renovated and, when a single room is forced, must match it.
			// Otherwise the tap does nothing.
			if(HouseController.Instance.RoomsRenovated.Contains(overlay.Room))
			{
				if(forceSingleRoomId != string.Empty && overlay.Room.RoomNumber != forceSingleRoomId)
				{
					return;
				}

				panel.SelectedRoom = overlay.Room;
				panel.OnConfirm();
			}
		}
	}

	private void ConfigureTap()
	{
		// The old recognizer is removed first so that one tap does not trigger several
		// recognizers.
		if(tapRecognizer != null)
		{
			TouchKit.removeGestureRecognizer(tapRecognizer);
		}

		tapRecognizer = new TKTapRecognizer();
		tapRecognizer.gestureRecognizedEvent += delegate(TKTapRecognizer r) {
			// Taps are ignored while the main camera is tweening, and also while the selector
			// panel reports ConfirmButtonInput.
			if(DOTween.IsTweening(MasterCamera.Instance.MainCam))
			{
				return;
			}

			if(!PanelManager.Instance.GetPanel<RoomSelectorPanel>().ConfirmButtonInput)
			{
				CheckRoomSelection(r.touchLocation());
			}
		};
		TouchKit.addGestureRecognizer(tapRecognizer);
	}

	public void ForceSingleRoomNextShow(string roomId)
	{
		forceSingleRoomId = roomId;
	}
}
