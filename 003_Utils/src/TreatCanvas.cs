/*
 * Holds three sets of treat objects on one canvas and lets callers hide them all or show one treat
 * of a kind by index. The first instance to wake becomes the shared Instance.
 */
using UnityEngine;

public class TreatCanvas : MonoBehaviour
{
    [SerializeField]
    private TreatGameObject[] cookieObjects;
    [SerializeField]
    private TreatGameObject[] cupcakeObjects;
    [SerializeField]
    private TreatGameObject[] jellyMiceObjects;

    public static TreatCanvas Instance
    {
        get;
        private set;
    }

    void Awake()
    {
        // Later instances return early and leave the first one registered; they are not destroyed.
        if (Instance != null)
        {
            return;
        }
        Instance = this;
    }

    public void HideAll()
    {
        // Deactivates every entry in all three arrays, leaving no treat visible.
        for (int i = 0; i < cookieObjects.Length; i++)
        {
            cookieObjects[i].obj.gameObject.SetActive(false);
        }
        for (int i = 0; i < cupcakeObjects.Length; i++)
        {
            cupcakeObjects[i].obj.gameObject.SetActive(false);
        }
        for (int i = 0; i < jellyMiceObjects.Length; i++)
        {
            jellyMiceObjects[i].obj.gameObject.SetActive(false);
        }
    }

    public void ShowCookieTreat(int idx)
    {
        // The index must be within the array, or IndexOutOfRangeException is thrown. This only
        // activates the chosen treat; other treats stay as they were.
        cookieObjects[idx].obj.SetActive(true);
    }

    public void ShowCupcakeTreat(int idx)
    {
        cupcakeObjects[idx].obj.SetActive(true);
    }

    public void ShowJellyMiceTreat(int idx)
    {
        jellyMiceObjects[idx].obj.SetActive(true);
    }
}
