/*
 * An undo stack for stickers in the photo editor. AddEvent pushes an event and shows the undo
 * button. Undo pops the newest event, destroys its sticker and removes it from the panel's used
 * list, and DeleteSticker removes one sticker found by its int tag. The class also shows the
 * EditPhotoPanel trash area and hides it after a short real-time delay. The undo button is hidden
 * whenever the list becomes empty, and the panel's notification count is refreshed after each
 * removal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;

public class UndoManager : MonoBehaviour
{
	public List<UndoableEvent> undoableEvents;
	public GameObject undoButton;

	/// <summary>
	/// The list is created here, so AddEvent, Undo or DeleteSticker called before Start would find
	/// it null.
	/// </summary>
	void Start () {
		undoableEvents = new List<UndoableEvent>();
	}

	public void Undo () {
		if (undoableEvents.Count == 0) {
			undoButton.SetActive(false);
			return;
		}

		// The newest entry is undone first, last in, first out.
		UndoableEvent e = undoableEvents.Last();

		// The Unity null check also treats an already destroyed sticker as null. The event is
		// still removed.
		if (e.sticker != null) {
            Singleton<PanelManager>.Instance.GetPanel<EditPhotoPanel>().RemoveUsedSticker(e.sticker.GetComponent<StickerDraggableItem>());
			Destroy(e.sticker.gameObject);
        }

        undoableEvents.Remove(e);

		if (undoableEvents.Count == 0) {
			undoButton.SetActive(false);
		}

        Singleton<PanelManager>.Instance.GetPanel<EditPhotoPanel>().UpdateNotificationCount();
    }

	public void AddEvent (UndoableEvent undoableEvent) {
		undoableEvents.Add(undoableEvent);
		if (!undoButton.activeSelf) {
			undoButton.SetActive(true);
		}
	}

	public void DeleteSticker (StickerDraggableItem sticker) {
		foreach(var undoableEvent in undoableEvents)
		{
			if (undoableEvent.sticker == null) continue;

			StickerDraggableItem stickerItem = undoableEvent.sticker.GetComponent<StickerDraggableItem>();

			if (stickerItem == null) continue;

			// Takes the first event whose sticker has the same tag. The return right after the
			// removal ends the loop before the changed list is enumerated again.
			if(stickerItem.tag == sticker.tag)
			{
                Singleton<PanelManager>.Instance.GetPanel<EditPhotoPanel>().RemoveUsedSticker(sticker);
				Destroy(sticker.gameObject);
				undoableEvents.Remove(undoableEvent);
                HideStickerBin();
                if (undoableEvents.Count == 0) {
					undoButton.SetActive(false);
                }
                Singleton<PanelManager>.Instance.GetPanel<EditPhotoPanel>().UpdateNotificationCount();
                return;
			}
		}
	}

	public void ShowStickerBin() {
		Singleton<PanelManager>.Instance.GetPanel<EditPhotoPanel>().TrashArea.gameObject.SetActive(true);
	}

	public void HideStickerBin() {
		StartCoroutine(HideTrashAreaRoutine(0.15f));
    }

    /// <summary>
    /// Waits 0.15 seconds of real time before hiding, so the wait still ends when Time.timeScale is
    /// 0.
    /// </summary>
    private IEnumerator HideTrashAreaRoutine(float seconds) {
		yield return new WaitForSecondsRealtime(seconds);
		
        Singleton<PanelManager>.Instance.GetPanel<EditPhotoPanel>().TrashArea.gameObject.SetActive(false);
    }
}

/// <summary>
/// Holds the GameObject of one placed sticker. StickerCell creates one for each sticker it spawns.
/// </summary>
public class UndoableEvent {
	public GameObject sticker;

	public UndoableEvent(GameObject sticker) {
		this.sticker = sticker;
	}
}
