/*
 * A clickable popup whose ribbon pulses until it is clicked. The click hides the ribbon, may show
 * the reveal panel for the configured room, shows that room's info canvas and moves the camera
 * into the room.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RevealPopup : MonoBehaviour
{
    [SerializeField] private Image ribbon;

    private string roomNumber;

    public Image Ribbon { get { return ribbon; } }

    public void Start()
    {
        Sequence sequence = DOTween.Sequence();

        // Yoyo with -1 loops scales the ribbon up to 1.1 over half a second and back, endlessly.
        sequence.Append(ribbon.transform.DOScale(Vector3.one * 1.1f, 0.5f)).SetLoops(-1, LoopType.Yoyo);
    }

    public void Configure(string roomNumber)
    {
        this.roomNumber = roomNumber;
    }

    public void OnClicked()
    {
        // Ignores clicks once the ribbon or the popup is hidden, so the reveal runs once.
        if (!ribbon.gameObject.activeSelf || !gameObject.activeSelf)
        {
            return;
        }

        ribbon.gameObject.SetActive(false);
        ShowParticleEffect();

        RoomManager room = GetComponentInParent<RoomManager>();
      
        if (room != null && room.RoomInfoPanel != null)
        {
            room.RoomInfoPanel.gameObject.GetComponent<Canvas>().enabled = true;
        }

        if (room != null && MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
        {
            MasterCamera.Instance.EnterRoomCam(room, false);
        }
    }

    private void ShowParticleEffect()
    {
        RevealPanel panel = Singleton<PanelManager>.Instance.GetPanel<RevealPanel>();

        if (panel != null)
        {
            // The reveal panel is shown for roomNumber, which Configure sets, only while the
            // tutorial is unfinished; the popup is deactivated whenever the panel exists.
            if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted())
            {
                panel.ShowForRoom(roomNumber);
            }

            gameObject.SetActive(false);
        }
    }

    private IEnumerator DestroyIE()
    {
        yield return new WaitForEndOfFrame();
        Destroy(this.gameObject);
    }
}
