/*
 * A friend-list row. SetFriend shows the name and picture, and when the picture is missing, Update
 * polls the friend every 0.2 seconds until it appears. VisitButtonPressed loads that friend's data
 * and needs SetFriend to have run first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FacebookFriendCell : MonoBehaviour
{

    [SerializeField]
    private Image friendImage;
    [SerializeField]
    private TextMeshProUGUI friendName;
    private Friend friend;
    private bool waitingOnImage;
    private float waitTime;

    public void SetFriend(Friend friend)
    {
        this.friend = friend;
        friendName.text = friend.name;
        if(friend.profilePicture != null)
        {
            friendImage.sprite = friend.profilePicture;
            waitingOnImage = false;
        }else
        {
            waitingOnImage = true;
        }
        
    }

    private void Update()
    {
        // waitTime grows even when nothing is awaited and resets only inside the poll, so the
        // first poll after SetFriend may happen at once.
        waitTime += Time.deltaTime;
        if(friend != null && waitingOnImage && waitTime >= 0.2f)
        {
            if (friend.profilePicture != null)
            {
                friendImage.sprite = friend.profilePicture;
                waitingOnImage = false;
            }
            waitTime = 0f;
        }
    }

    public void VisitButtonPressed()
    {
        FriendHouseLoader.Instance.LoadFriendData(friend.facebookId);
    }
}
