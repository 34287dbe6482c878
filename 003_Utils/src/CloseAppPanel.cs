/*
 * Panel whose CloseApp action quits the application.
 */
using UnityEngine;

public class CloseAppPanel : Panel
{

    public void CloseApp()
    {
        Application.Quit();
    }
}
