/*
 * A billboard popup that turns to face the main camera every frame and cycles through its sprites,
 * moving to the next one each time more than swapTime seconds of scaled time have built up. Hide
 * fires the animator's Hide trigger and destroys the object two real-time seconds later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialFloatingImageSwap : MonoBehaviour
{
    [SerializeField] private Sprite[] sprites;
    [SerializeField] private float swapTime;
    [SerializeField] private Image image;
    
    private float waitTime;
    private int currentImage;
    
    private void Awake()
    {
        // currentImage starts at 0, so the first sprite shows from Awake onward.
        image.sprite = sprites[currentImage];
        LookAtCamera();
    }

    private void LookAtCamera(Camera camera = null)
    {
        if (camera == null)
        {
            // With no camera given, Camera.main is used, as in every call inside this class.
            camera = Camera.main;
        }
        var direction = camera.transform.position - transform.position;

        var rotation = Quaternion.LookRotation(direction);
        transform.rotation = rotation;
        // The 180° turn about Y leaves the forward axis pointing away from the camera rather than
        // toward it.
        transform.Rotate(0, 180f, 0);
    }
    
    private void Update()
    {
        LookAtCamera();
        
        waitTime += Time.deltaTime;

        // The timer is reset to zero rather than reduced by swapTime, so any time beyond swapTime
        // is dropped.
        if (waitTime > swapTime)
        {
            waitTime = 0f;
            currentImage++;
            // The index wraps on equality. With 3 sprites it runs 0, 1, 2, 0.
            if (currentImage == sprites.Length)
            {
                currentImage = 0;
            }

            image.sprite = sprites[currentImage];
        }
    }

    public void Hide()
    {
        GetComponent<Animator>().SetTrigger("Hide");
        StartCoroutine(DestroyIE());
    }

    private IEnumerator DestroyIE()
    {
        // The real-time wait gives the Hide animation two seconds to play, even when timeScale is
        // zero.
        yield return new WaitForSecondsRealtime(2f);
        Destroy(gameObject);
    }
}
