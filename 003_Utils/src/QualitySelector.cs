/*
 * On Awake, caps the frame rate at 30 and matches the physics step to it. Devices whose longer
 * screen side exceeds 1280 pixels get one quality level higher; smaller screens load textures at
 * half resolution instead. Finally, MKLog.enableOnRelease is set to false.
 */
using UnityEngine;
using System.Linq;
using TorvaRa;

public class QualitySelector : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {
        Application.targetFrameRate = 30;
        // At 30 fps this gives a fixed step of about 0.0333 seconds, one physics step per rendered
        // frame.
        Time.fixedDeltaTime = 1.0f / Application.targetFrameRate;

        float maxScreenSize = Mathf.Max(Screen.height, Screen.width);
        if (maxScreenSize > 1280.0f)
        {
            QualitySettings.SetQualityLevel(QualitySettings.GetQualityLevel() + 1);
        }
        else
        {
            // A limit of 1 drops the top mipmap, halving texture width and height, on screens of
            // 1280 pixels or less.
            QualitySettings.masterTextureLimit = 1;
        }

        MKLog.enableOnRelease = false;
    }
}
