/*
 * Exposes the RoomManager assigned in the Inspector through a read-only property.
 */
using UnityEngine;
using TorvaRa;

public class BackWall : MonoBehaviour
{
	[SerializeField]
	RoomManager currentRoom = null;

    public RoomManager CurrentRoom
	{
		get { return currentRoom;  }
	}
}
