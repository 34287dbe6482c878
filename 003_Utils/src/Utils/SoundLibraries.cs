using TorvaRa;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Library names passed to audio playback, as OnConfirm does with Sounds.
    /// </summary>
    public static class SoundLibraries
    {
        public static string Sounds = "Sounds";
        public static string Music = "Music";
    }
}
