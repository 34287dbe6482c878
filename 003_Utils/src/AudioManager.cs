/*
 * Plays the Meow sound from the Sounds library, but only while the master camera is in the Room or
 * Kitty view.
 */
using TorvaRa;

public static class AudioManager
{
    public static void PlayRandomMeow()
    {
        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room && MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Kitty)
            return;

        MKAudioManager.Play("Meow", Utils.SoundLibraries.Sounds);
    }
}
