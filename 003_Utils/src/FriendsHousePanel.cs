/*
 * Panel whose return action loads the scene at build index 1.
 */
using UnityEngine;
using Parse;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FriendsHousePanel : Panel
{
	public void ReturnHomePressed()
	{
        SceneManager.LoadScene(1);
    }
}
