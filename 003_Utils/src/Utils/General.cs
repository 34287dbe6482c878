/*
 * Static checks tell other code whether the game is busy, each guarding against a missing
 * singleton; a helper builds an unlit transparent material from a shop item's sprite.
 */
using UnityEngine;

namespace Utils
{
public static class General
	{
        public static bool IsCollectingPassiveRewards { get { return HouseController.Instance != null && HouseController.Instance.IsCollectingPassiveRewards; } }

        public static bool IsPanelActive { get { return PanelManager.Instance != null && PanelManager.Instance.GetActivePanel() != null; } }

        public static bool IsPlacingItem { get { return ItemPlacement.Instance != null && ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None; } }

        public static bool IsSelectingRoom { get { return RoomSelectionManager.Instance != null && RoomSelectionManager.Instance.IsSelectingRoom; } }

        /// <summary>
        /// True while the house state machine is in exactly one of these four state types; the
        /// machine must already have a current state.
        /// </summary>
        public static bool CanIgnoreInterrupts
        {
            get
            {
                return HouseController.Instance != null && 
                    (HouseController.Instance.StateMachine.IsState(typeof (FurniturePlacementState)) ||
                    HouseController.Instance.StateMachine.IsState(typeof (RoomSelectionState)) ||
                    HouseController.Instance.StateMachine.IsState(typeof (ProcessPendingRewardsState))
                    // We don't want to trigger events if the user is selecting kitties
                    // Change this if we want events to trigger in this case
                    || HouseController.Instance.StateMachine.IsState(typeof (CatSelectionState)));
            }
        }

        /// <summary>
        /// Busy if any check holds; a time scale other than 1, paused or sped up, counts as busy.
        /// </summary>
        public static bool IsProcessingAction()
        {
            return IsCollectingPassiveRewards || IsPanelActive || Time.timeScale != 1 || IsPlacingItem || IsSelectingRoom || CanIgnoreInterrupts;
        }
		
	    /// <summary>
	    /// thumbnail picks SpriteThumbnail's texture instead of Sprite's; the texture goes to the
	    /// shader's _MainTex slot.
	    /// </summary>
	    public static Material CreateShopItemMaterial(ShopItem shopItem, bool thumbnail = false)
		{
			Material material = new Material(Shader.Find("Unlit/Transparent"));
			// Safety check
			if (material == null)
				return null;
			
			material.SetTexture("_MainTex", thumbnail ? shopItem.SpriteThumbnail.texture : shopItem.Sprite.texture);
			return material;
		}
	}
}
