/*
 * Panel with three exclusive states: login prompt, loading, and friends list. Each Show method
 * activates one parent transform and deactivates the other two. The expand button is interactable
 * only in the friends state. From there it swaps this panel for the full friends panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendsConnectPanel : Panel
{
    [SerializeField]
    Transform loginParent;

    [SerializeField]
    Transform loadingParent;

    [SerializeField]
    Transform friendsParent;

    [SerializeField]
    KittyButton expandButton;

    [SerializeField]
    Transform friendsContentParent;

    [SerializeField]
    GameObject friendItemPrefab;

    protected override void OnShow()
    {
        base.OnShow();
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    public void OnExpand()
    {
        // Opens the full friends panel first, then closes this one.
        Singleton<PanelManager>.Instance.ShowPanel(typeof(FriendsPanel));

        Hide();
    }

    public void OnFacebookConnect()
    {
        // Opens the connect panel on top; this panel stays shown.
        Singleton<PanelManager>.Instance.ShowPanel(typeof(FacebookConnectPanel));
    }

    public void ShowLogin()
    {
        loginParent.gameObject.SetActive(true);
        loadingParent.gameObject.SetActive(false);
        friendsParent.gameObject.SetActive(false);

        // Expanding is blocked until friends are listed.
        expandButton.Interactable = false;
    }

    public void ShowLoading()
    {
        loginParent.gameObject.SetActive(false);
        loadingParent.gameObject.SetActive(true);
        friendsParent.gameObject.SetActive(false);

        expandButton.Interactable = false;
    }

    public void ShowFriends()
    {
        loginParent.gameObject.SetActive(false);
        loadingParent.gameObject.SetActive(false);
        friendsParent.gameObject.SetActive(true);

        expandButton.Interactable = true;

        // Old rows are destroyed before rebuilding, so repeated calls do not stack duplicates.
        // Unity's Destroy takes effect at the end of the frame.
        foreach (Transform child in friendsContentParent)
        {
            Destroy(child.gameObject);
        }

        // Creates one row per entry in the Facebook manager's friend list, in that list's order.
        foreach (var friend in FacebookManager.Instance.FriendsList)
        {
            var friendItem = Instantiate(friendItemPrefab, friendsContentParent);

            friendItem.GetComponent<FacebookFriendCell>().SetFriend(friend);
        }
    }
}
