/*
 * Wipes all saved data and restarts. After a frame it clears and saves the prefs and destroys any
 * PlayerManager so that a new one starts from empty prefs. It then waits another frame and loads
 * the scene at build index 0.
 */
using TorvaRa;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DeleteAllDataScene : MonoBehaviour
{
    private void Awake()
    {
        StartCoroutine(LoadLoaderSceneIE());
    }

    IEnumerator LoadLoaderSceneIE()
    {
        yield return new WaitForEndOfFrame();
        
        MKPlayerPrefs.ClearPrefs();
        MKPlayerPrefs.Save(true);

        PlayerManager playerManager = FindObjectOfType<PlayerManager>();
        if(playerManager != null)
        {
            Destroy(playerManager.gameObject);
        }
        yield return new WaitForEndOfFrame();

        //Go back to loader scene
        SceneManager.LoadScene(0);
    }
}
