/*
 * A singleton that plays 3D sounds from the "FurnitureSounds" bank. Update checks Time.timeScale
 * each frame to pause that bank while the game is paused. Because it turns off the audio manager's
 * automatic focus handling, OnApplicationFocus pauses and resumes all audio itself.
 */
using UnityEngine;
using TorvaRa;

public class FurnitureAudioHelper : MonoBehaviour
{
    private const string SOUND_BANK = "FurnitureSounds";
    /// <summary>
    /// A fade time of zero makes pausing and resuming happen at once.
    /// </summary>
    private const float PAUSE_FADE_TIME = 0;

    private bool paused = false;

    public static FurnitureAudioHelper Instance { get; private set; }

    private void Awake()
    {
        // The first instance stays, and later copies destroy their own GameObject.
        if (Instance != null && this != Instance)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            MKAudioManager.AutoPauseResumeOnFocus = false;
        }
    }

    private void Update()
    {
        // The paused flag makes pause and resume run once per change of time scale instead of
        // every frame.
        if (paused)
        {
            if (Time.timeScale > 0f)
            {
                paused = false;
                MKAudioManager.ResumeSounds(SOUND_BANK, PAUSE_FADE_TIME);
            }
        }
        else if (Mathf.Approximately(Time.timeScale, 0f))
        {
            paused = true;
            MKAudioManager.PauseSounds(SOUND_BANK, PAUSE_FADE_TIME);
        }
    }

    private void OnApplicationFocus(bool focused)
    {
        if (!focused)
        {
            MKAudioManager.PauseSounds(PAUSE_FADE_TIME);
            MKAudioManager.PauseMusic(PAUSE_FADE_TIME);
        }

        if (focused)
        {
            MKAudioManager.ResumeMusic(PAUSE_FADE_TIME);
            MKAudioManager.ResumeSounds(PAUSE_FADE_TIME);

            // A general resume would restart furniture sounds, so the bank is paused again if the
            // game is still paused.
            if (Mathf.Approximately(Time.timeScale, 0f))
            {
                MKAudioManager.PauseSounds(SOUND_BANK, PAUSE_FADE_TIME);
            }
        }
    }


    public AudioSource PlayFurnitureAudio(string sound, Vector3 position)
    {
        return MKAudioManager.Play3D(sound, SOUND_BANK, position);
    }
}
