/*
 * Holds one friend's name and id and, on construction, requests a 100x100 Graph API picture;
 * profilePicture stays null until the callback builds a centered sprite from it.
 */
using Facebook.Unity;
using UnityEngine;

public class Friend {
    public string name;
    public string facebookId;
    public Sprite profilePicture;

    public Friend(string name, string facebookId) {
        this.name = name;
        this.facebookId = facebookId;

        FB.API(facebookId + "/picture?width=100&height=100", HttpMethod.GET, result =>
        {
            profilePicture = Sprite.Create (result.Texture, new Rect (0, 0, 100, 100), new Vector2 (0.5f, 0.5f));
        });
    }
}
