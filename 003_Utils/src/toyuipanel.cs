/*
 * Exit loads the scene named Home, replacing the current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ToyUIPanel : Panel
{
    public void Exit()
    {
        SceneManager.LoadScene("Home");
    }
}
