/*
 * Shows or hides a saving notice with a cause line. Instance lazily finds the first
 * SavingIndicator under an active canvas, inactive children included, and caches it.
 */
using TorvaRa;
using TMPro;
using UnityEngine;

public class SavingIndicator : MonoBehaviour
{
    private static SavingIndicator instance;
    [SerializeField] private TextMeshProUGUI cause;


    public static SavingIndicator Instance {
        get
        {
            if(instance == null)
            {
                var canvases = FindObjectsOfType<Canvas>();
                foreach(var canvas in canvases)
                {
                    instance = canvas.GetComponentInChildren<SavingIndicator>(true);
                    if(instance != null)
                    {
                        break;
                    }
                }
            }           
            return instance; 
        }
    }

    public void ShowIndicator (string cause)
    {
        // Prefixes the cause, so profile becomes Saving: profile.
        this.cause.text = "Saving: " + cause;
        gameObject.SetActive(true);        
    }

    public void HideIndicator()
    {
        gameObject.SetActive(false);
    }
}
