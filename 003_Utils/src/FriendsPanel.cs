/*
 * Lists Facebook friends and switches between a friends view and an invite view. OnShow rebuilds
 * one cell per friend under scrollContent, selects the first tab and writes the friend count, and
 * OnHide destroys the cells. TabSelected is also reached from each tab's press.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FriendsPanel : Panel
{
    [SerializeField]
    private TextMeshProUGUI totalFriends;
    [SerializeField]
    private FacebookFriendCell friendCellPrefab;
    [SerializeField]
    private Transform scrollContent;
    private List<FacebookFriendCell> cells;
    [SerializeField]
    private List<FriendsTabButton> tabs;
    [SerializeField]
    private GameObject friendsParent;
    [SerializeField]
    private GameObject inviteParent;
    private FriendsTabButton selectedTab;
    [SerializeField]
    private Transform searchView;

    protected override void OnShow()
    {
        base.OnShow();
        FillItems();
        FillTabs();
        totalFriends.text = string.Format("{0}: {1}", Translation.Get("Panels/FriendsPanel/TotalFriends/Text"),
            FacebookManager.Instance.FriendsList != null ? FacebookManager.Instance.FriendsList.Count.ToString() : "0");
    }

    protected override void OnHide()
    {
        ClearItems();
        base.OnHide();
    }

    public void Configure()
    {
        Show();
    }

    void ClearItems()
    {
        // Unity defers Destroy until later in the frame, so destroying children while iterating
        // the transform works.
        foreach (Transform child in scrollContent)
        {
            Destroy(child.gameObject);
        }
        cells.Clear();
    }

    void FillItems()
    {
        // Creating the list here lets ClearItems run before the first fill. Clearing first keeps a
        // repeated show from duplicating rows.
        if (cells == null)
        {
            cells = new List<FacebookFriendCell>();
        }
        ClearItems();

        if (FacebookManager.Instance.FriendsList == null)
        {
            return;
        }

        FacebookFriendCell cell;
        foreach (Friend friend in FacebookManager.Instance.FriendsList)
        {
            cell = Instantiate(friendCellPrefab, scrollContent);
            if (cell != null)
            {
                cell.SetFriend(friend);
            }
        }
    }

    void FillTabs()
    {
        // Requires at least one tab, and the first is always the friends tab.
        TabSelected(tabs[0]);
    }

    public void TabSelected(FriendsTabButton tabButton)
    {
        foreach (var tab in tabs)
        {
            tab.Deselect();
        }

        selectedTab = tabButton;
        tabButton.Select();
        // The first tab shows friends, and every other tab shows the invite view.
        if (selectedTab == tabs[0])
        {
            inviteParent.SetActive(false);
            friendsParent.SetActive(true);
        }
        else
        {
            inviteParent.SetActive(true);
            friendsParent.SetActive(false);
        }        
    }

    public void InvitePressed()
    {
        FacebookManager.Instance.ShowFriendInvite();
    }
}
