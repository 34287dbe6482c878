/*
 * Scales the sibling EventSystem's drag threshold with screen DPI.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class KKEventSystem : MonoBehaviour
{
    public int dragTH;
    public int baseTH = 6;
    public int basePPI = 210;

    void Start()
    {
        var ppi = Screen.dpi;
        // Multiplies before the integer division: 6 * 420 / 210 gives 12 pixels, and a 0 DPI
        // reading gives 0.
        dragTH = baseTH * (int)ppi / basePPI;

        var eventSystem = GetComponent<EventSystem>();
        if(eventSystem != null)
        {
            eventSystem.pixelDragThreshold = dragTH;
        }
    }
}
