/*
 * Inspector-set flags naming which gestures, camera moves, dragging and buttons a tutorial moment
 * locks or hides. The class itself holds only these flags and no logic.
 */
using UnityEngine;

public class TutorialMomentLockdown : MonoBehaviour
{
    [SerializeField]
    private bool lockAllGestures = false;
    [SerializeField]
    private bool lockInRoom = false;
    [SerializeField]
    private bool lockInPan = false;
    [SerializeField]
    private bool lockPan = false;
    [SerializeField]
    private bool lockRotate = false;
    [SerializeField]
    private bool lockDrag = false;
    [SerializeField]
    private bool lockKittyCam = false;
    [SerializeField]
    private bool lockAllButtons = false;
    [SerializeField]
    private bool hideAllButtons = false;                
}
