/*
 * Shows one of three visual states of a tab button by activating exactly one of its ready, active
 * and inactive objects and deactivating the other two. Each setter sets all three, so the result
 * never depends on the previous state.
 */
using UnityEngine;

public class TabPanelTab : MonoBehaviour
{
    [SerializeField]
    private GameObject readyTab;
    [SerializeField]
    private GameObject activeTab;
    [SerializeField]
    private GameObject inactiveTab;

    public void SetTabReady()
    {
        readyTab.SetActive(true);
        activeTab.SetActive(false);
        inactiveTab.SetActive(false);
    }

    public void SetTabActive()
    {
        readyTab.SetActive(false);
        activeTab.SetActive(true);
        inactiveTab.SetActive(false);
    }

    public void SetTabInactive()
    {
        readyTab.SetActive(false);
        activeTab.SetActive(false);
        inactiveTab.SetActive(true);
    }
}
