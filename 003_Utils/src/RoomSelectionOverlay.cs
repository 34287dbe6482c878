/*
 * Per-room selection highlight. It sets its renderer's material to the manager's valid, invalid or
 * locked material and activates itself, or deactivates itself on Hide. The Show methods read
 * RoomSelectionManager.Instance, so the manager must exist first.
 */
using UnityEngine;

public class RoomSelectionOverlay : MonoBehaviour
{
	public RoomManager Room { get; set; }

	private Renderer selectionRenderer;
	
	/// <summary>
	/// Looks up the Renderer lazily and caches it, fetching it again only while the cached value is
	/// null.
	/// </summary>
	private void CheckRenderer()
	{
		if(selectionRenderer == null)
		{
			selectionRenderer = GetComponent<Renderer>();
		}
	}
	
	public void ShowValid()
	{
		CheckRenderer();
		selectionRenderer.material = RoomSelectionManager.Instance.ValidMaterial;
		gameObject.SetActive(true);
	}

	public void ShowInvalid()
	{
		CheckRenderer();
		selectionRenderer.material = RoomSelectionManager.Instance.InvalidMaterial;
		gameObject.SetActive(true);
	}

	public void ShowLocked()
	{
		CheckRenderer();
		selectionRenderer.material = RoomSelectionManager.Instance.LockedMaterial;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		CheckRenderer();
		gameObject.SetActive(false);
	}
}
