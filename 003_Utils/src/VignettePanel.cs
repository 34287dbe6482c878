/*
 * A panel whose OnBackPressed override does nothing, so the back button has no effect while it is
 * shown.
 */
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class VignettePanel : Panel
{
    public override void OnBackPressed()
    {
        return;
    }
}
