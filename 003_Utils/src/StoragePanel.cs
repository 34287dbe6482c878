/*
 * Storage menu with three buttons, each opening the storage info panel for one storage type:
 * hardware, lures or treats. All three go through one helper, which does nothing if the info panel
 * is not found.
 */
using UnityEngine;

public class StoragePanel : Panel
{
    protected override void OnShow()
    {
        base.OnShow();
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    private void OnStorageSelection(StorageInfoPanel.StorageType type)
    {
        var storageInfoPanel = PanelManager.Instance.GetPanel<StorageInfoPanel>();

        if (storageInfoPanel != null)
            storageInfoPanel.ShowWithType(type);
    }

    public void OnHardwareSelected()
    {
        OnStorageSelection(StorageInfoPanel.StorageType.Hardware);
    }

    public void OnLuresSelected()
    {
        OnStorageSelection(StorageInfoPanel.StorageType.Lures);
    }

    public void OnTreatsSelected()
    {
        OnStorageSelection(StorageInfoPanel.StorageType.Treats);
    }
}
