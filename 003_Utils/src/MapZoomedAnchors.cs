/*
 * Holds scene references, set in the Inspector, to a group of anchor rects and one icon anchor,
 * and exposes them read-only.
 */
using UnityEngine;

public class MapZoomedAnchors : MonoBehaviour
{
    [SerializeField]
    private RectTransform[] kittyAnchors;

    [SerializeField]
    private RectTransform iconAnchor;

    public RectTransform[] KittyAnchors
    {
        get
        {
            return kittyAnchors;
        }
    }

    public RectTransform IconAnchor
    {
        get
        {
            return iconAnchor;
        }
    }
}
