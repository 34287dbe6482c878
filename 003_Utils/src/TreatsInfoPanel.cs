/*
 * Info panel with no behavior beyond the base show and hide.
 */
using UnityEngine;

public class TreatsInfoPanel : Panel
{
    protected override void OnShow()
    {
        base.OnShow();
    }

    protected override void OnHide()
    {
        base.OnHide();
    }
}
