/*
 * Shows the build number and a frames-per-second readout, but only in debug builds or when a cloud
 * build manifest exists. Otherwise Awake destroys the whole object.
 */
using UnityEngine;
using TMPro;

public class DebugText : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI debugBuild;
    [SerializeField]
    private TextMeshProUGUI debugFPS;
    private float accum = 0;
    private int frames = 0;
    private float timeleft;
    private float updateInterval = 0.5f;

    void Awake()
    {
        if(UnityCloudBuildManifest.Instance == null && !Debug.isDebugBuild)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        if(UnityCloudBuildManifest.Instance != null)
        {
            debugBuild.text = "Build: " + UnityCloudBuildManifest.Instance.buildNumber;
        }
        else
        {
            debugBuild.text = string.Empty;
        }
    }

    private void Update()
    {
        timeleft -= Time.deltaTime;
        // Adds the time scale divided by the frame time. At 60 frames a second with a time scale
        // of 1, each frame adds 60, and the 30 frames in half a second average to 60.00 fps. A
        // time scale of 0.5 halves the reading.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Update interval
        if (timeleft <= 0.0)
        {
            // display two fractional digits (f2 format)
            float fps = accum / frames;
            string format = string.Format("{0:F2} fps", fps);
            debugFPS.text = "" + format;

            timeleft = updateInterval;
            accum = 0f;
            frames = 0;
        }
    }
}
