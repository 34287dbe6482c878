/*
 * Takes photos from the HUD, edits them with stickers and browses them, checking the PNG files
 * written under Application.persistentDataPath, the sticker list that the static onPhotoEdited
 * event passes, and the edit panel's undo list. Stored builds a saved file's path from a folder
 * and an index, and Width decodes a file to read its pixel width. Both tests subscribe to the
 * static event and remove the handler in finally, so a later test in the same static world never
 * receives it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Start;
using Tests.Networking;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests;

/// <summary>J40 from the HUD: a photo taken, edited with stickers and browsed in the album's viewer.</summary>
public class PhotoTests : HomeTest
{
	public PhotoTests(ServerFixture fixture) : base(fixture) { }

	/// <summary>
	/// Files are named by the order taken: the first photo gives Photos/0.png, and the edited one
	/// gives Photos/1.png.
	/// </summary>
	static string Stored(string folder, int index) => Path.Combine(Application.persistentDataPath, folder, index + ".png");

	static int Width(string file)
	{
		// The 0 by 0 size is only a start, because LoadImage resizes the texture to the decoded
		// PNG.
		var texture = new Texture2D(0, 0);
		texture.LoadImage(File.ReadAllBytes(file));
		return texture.width;
	}

	[Fact]
	public void J40_APhotoIsTakenEditedWithStickersAndSwipedThroughInTheAlbum()
	{
		Boot();
		// Counts each raise of onPhotoTaken, so a single OnTakePhoto must raise it exactly once.
		int taken = 0;
		List<StickerType> edited = null;
		EditPhotoPanel.StickerEditedDelegate onEdited = types => edited = types;
		Panel<TakePhotoPanel>().onPhotoTaken += () => taken++;
		EditPhotoPanel.onPhotoEdited += onEdited;
		try
		{
			Type("HUDPanel.ShowPhotoPanel");
			Type("TakePhotoPanel.OnTakePhoto");
			Assert.Equal(1, taken);
			// The full photo is saved 800 pixels wide and its thumbnail 200.
			Assert.Equal((800, 200), (Width(Stored("Photos", 0)), Width(Stored("Thumbnails", 0))));
			Type("PhotoPanel.OnEdit");
			Type("StickerCell.OnCreateSticker");
			// One sticker of each type that has stickers, then the newest (the food one) undone.
			Type("EditPhotoPanel.OnRandomise");
			Assert.Equal(5, Panel<EditPhotoPanel>().UndoManager.undoableEvents.Count);
			Type("UndoManager.Undo");
			Type("EditPhotoPanel.OnDone");
			// The edited types arrive in this order and no longer include the undone Food.
			Assert.Equal(new[] { StickerType.Hearts, StickerType.Stars, StickerType.Paws }, edited);
			// Finishing the edit writes a second photo and thumbnail at index 1, and index 0 is
			// kept.
			Assert.True(File.Exists(Stored("Photos", 1)) && File.Exists(Stored("Thumbnails", 1)));

			Type("MyStuffPanel.OnPhotosSelected");
			Frames(5);
			Type("PhotoAlbumCell[1].OnSelection");
			// The viewer swipes through the photos themselves, not their thumbnails, round to the first again.
			var viewer = Panel<PhotoViewerPanel>();
			// GetFullPath is applied to the viewer's paths to match the expected full paths, which
			// compares the files rather than how their paths are written.
			Assert.Equal(new[] { Stored("Photos", 0), Stored("Photos", 1) }, viewer.Get<string[]>("photoFiles").Select(Path.GetFullPath));
			Type("swipe left");
			// Trace: the viewer opens on index 1, swiping left gives 0, and swiping right returns
			// to 1.
			Assert.Equal(0, viewer.Get<int>("index"));
			Type("swipe right");
			Assert.Equal(1, viewer.Get<int>("index"));
			Assert.DoesNotContain("Exception:", Log);
		}
		finally
		{
			EditPhotoPanel.onPhotoEdited -= onEdited;
		}
	}

	[Fact]
	public void AStickerDroppedOnTheBinLeavesTheEditAndItsUndoList()
	{
		Boot();
		List<StickerType> edited = null;
		EditPhotoPanel.StickerEditedDelegate onEdited = types => edited = types;
		EditPhotoPanel.onPhotoEdited += onEdited;
		try
		{
			Type("HUDPanel.ShowPhotoPanel");
			Type("TakePhotoPanel.OnTakePhoto");
			Type("PhotoPanel.OnEdit");
			Type("EditPhotoPanel.OnRandomise");
			var panel = Panel<EditPhotoPanel>();
			// Single also asserts that randomising placed exactly one star sticker.
			var star = Object.FindObjectsOfType<StickerDraggableItem>().Single(s => s.Sticker.Type == StickerType.Stars);
			Vector3 was = star.transform.localPosition;
			// Dragged onto the bin (in the blank layout the bin sits at the photo's middle) and released there.
			var pointer = new PointerEventData(EventSystem.current) { position = new Vector2(Screen.width / 2f, Screen.height / 2f) };
			// Beginning the drag must show the trash area before the sticker can be dropped on it.
			ExecuteEvents.ExecuteHierarchy(star.gameObject, pointer, ExecuteEvents.beginDragHandler);
			Assert.True(panel.TrashArea.gameObject.activeSelf);
			ExecuteEvents.ExecuteHierarchy(star.gameObject, pointer, ExecuteEvents.dragHandler);
			Assert.NotEqual(was, star.transform.localPosition);
			// The touch is held for a frame at the bin's position and then lifted, releasing the
			// sticker there.
			EngineHost.Touch(pointer.position);
			Frames(1);
			EngineHost.Touch(null);
			Frames(3);
			// The sticker's object is destroyed, which Unity's == reports as null.
			Assert.True(star == null);
			// The binned star takes its undo entry with it, leaving three entries.
			Assert.Equal(3, panel.UndoManager.undoableEvents.Count);
			Type("EditPhotoPanel.OnDone");
			Assert.Equal(new[] { StickerType.Hearts, StickerType.Paws, StickerType.Food }, edited);
		}
		finally
		{
			EditPhotoPanel.onPhotoEdited -= onEdited;
		}
	}
}
