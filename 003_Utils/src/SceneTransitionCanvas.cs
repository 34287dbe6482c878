/*
 * Full-screen transition overlay kept across scene loads. RunTransition shows it with the
 * animator's Show trigger and subscribes to sceneLoaded. When a scene loads, it waits 1 s
 * realtime, fires Hide, waits another second and deactivates the animator object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneTransitionCanvas : MonoBehaviour
{
    public static SceneTransitionCanvas Instance;

    [SerializeField]
    private Animator animator;

    private void Awake()
    {
        // The last awakened instance wins; SplashScreenLoader reaches the overlay through this
        // field.
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void RunTransition()
    {
        Show();
    }

    void Show()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        animator.gameObject.SetActive(true);
        animator.SetTrigger("Show");
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        StartCoroutine(HideIE());
    }

    IEnumerator HideIE()
    {
        yield return new WaitForSecondsRealtime(1.0f);
        animator.SetTrigger("Hide");
        yield return new WaitForSecondsRealtime(1.0f);
        this.animator.gameObject.SetActive(false);
    }
}
