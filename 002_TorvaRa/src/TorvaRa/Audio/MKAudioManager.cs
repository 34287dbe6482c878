using System.Collections.Generic;
using UnityEngine;

namespace TorvaRa
{
	/// <summary>
	/// Plays named clips (Resources "&lt;group&gt;/&lt;clip&gt;") through one AudioSource per group and clip, kept
	/// under a "MKAudioManager" object. The sound-effect and music switches are kept in prefs.
	/// </summary>
	public static class MKAudioManager
	{
		public enum FadeTypes { None, FadeOutFadeIn }

		private const string SOUND_EFFECTS_KEY = "MKAudioManager_SoundEffectsEnabled";
		private const string MUSIC_KEY = "MKAudioManager_MusicEnabled";

		/// <summary>
		/// Pause all audio when the application loses focus, and resume it when focus returns.
		/// </summary>
		public static bool AutoPauseResumeOnFocus = true;

		private static GameObject root;
		private static AudioSource music;
		private static readonly List<AudioSource> paused = new List<AudioSource>();
		private static readonly Dictionary<string, float> lastPlayed = new Dictionary<string, float>();

		public static bool SoundEffectsEnabled
		{
			get { return MKPlayerPrefs.GetBool(SOUND_EFFECTS_KEY, true); }
			set
			{
				MKPlayerPrefs.SetBool(SOUND_EFFECTS_KEY, value);
				MKPlayerPrefs.Save();
				if (!value && root != null)
					foreach (AudioSource source in root.GetComponentsInChildren<AudioSource>())
						if (source != music)
							source.Stop();
			}
		}

		public static bool MusicEnabled
		{
			get { return MKPlayerPrefs.GetBool(MUSIC_KEY, true); }
			set
			{
				MKPlayerPrefs.SetBool(MUSIC_KEY, value);
				MKPlayerPrefs.Save();
				if (music == null)
					return;
				if (value)
					music.Play();
				else
					music.Stop();
			}
		}

		/// <summary>
		/// Plays the clip unless sound effects are off; the source is returned either way. Sources are not
		/// pitched, so pitchVariation has no effect.
		/// </summary>
		public static AudioSource Play(string clip, string group = "Sounds", bool shouldLoop = false, float volume = 1f, float pitchVariation = -1f)
		{
			AudioSource source = GetSource(group, clip);
			source.loop = shouldLoop;
			source.volume = volume;
			lastPlayed[clip] = Time.unscaledTime;
			if (SoundEffectsEnabled)
				source.Play();
			return source;
		}

		public static AudioSource Play(AudioClip clip)
		{
			GetSource("Sounds", clip.name).clip = clip;
			return Play(clip.name);
		}

		public static AudioSource Play3D(string clip, string group, Vector3 position, bool loop = false, float volume = 1f)
		{
			AudioSource source = Play(clip, group, loop, volume);
			source.transform.position = position;
			return source;
		}

		/// <summary>
		/// Replaces the music; the fade is not rendered.
		/// </summary>
		public static void PlayMusic(string clip, string group, float volume, float fadeTime, bool loop, FadeTypes fadeType)
		{
			if (music != null)
				music.Stop();
			music = GetSource(group, clip);
			music.loop = loop;
			music.volume = volume;
			if (MusicEnabled)
				music.Play();
		}

		/// <summary>
		/// True when the clip has not been played within the last interval seconds.
		/// </summary>
		public static bool CanPlayClip(string clip, float interval)
		{
			float time;
			return !lastPlayed.TryGetValue(clip, out time) || Time.unscaledTime - time >= interval;
		}

		public static void PauseSounds(float fadeTime)
		{
			PauseSounds(null, fadeTime);
		}

		/// <summary>
		/// Pauses the playing sounds of the group (null: of every group); music is left playing.
		/// </summary>
		public static void PauseSounds(string group, float fadeTime)
		{
			if (root == null)
				return;
			foreach (AudioSource source in root.GetComponentsInChildren<AudioSource>())
				if (source != music && source.isPlaying && (group == null || source.transform.parent.name == group))
					Pause(source);
		}

		public static void ResumeSounds(float fadeTime)
		{
			ResumeSounds(null, fadeTime);
		}

		public static void ResumeSounds(string group, float fadeTime)
		{
			foreach (AudioSource source in paused.ToArray())
				if (source != music && (group == null || source.transform.parent.name == group))
					Resume(source);
		}

		public static void PauseMusic(float fadeTime)
		{
			if (music != null && music.isPlaying)
				Pause(music);
		}

		public static void ResumeMusic(float fadeTime)
		{
			if (music != null && paused.Contains(music))
				Resume(music);
		}

		// A paused source is stopped and played again from its start on resume.
		private static void Pause(AudioSource source)
		{
			source.Stop();
			if (!paused.Contains(source))
				paused.Add(source);
		}

		private static void Resume(AudioSource source)
		{
			paused.Remove(source);
			if (source != null && (source == music ? MusicEnabled : SoundEffectsEnabled))
				source.Play();
		}

		private static AudioSource GetSource(string group, string clip)
		{
			if (root == null)
			{
				root = new GameObject("MKAudioManager");
				Object.DontDestroyOnLoad(root);
				root.AddComponent<FocusListener>();
				paused.Clear();
			}
			Transform bank = root.transform.Find(group);
			if (bank == null)
			{
				bank = new GameObject(group).transform;
				bank.SetParent(root.transform);
			}
			Transform voice = bank.Find(clip);
			if (voice == null)
			{
				voice = new GameObject(clip).transform;
				voice.SetParent(bank);
				voice.gameObject.AddComponent<AudioSource>().clip = Resources.Load<AudioClip>(group + "/" + clip);
			}
			return voice.GetComponent<AudioSource>();
		}

		private class FocusListener : MonoBehaviour
		{
			private void OnApplicationFocus(bool focused)
			{
				if (!AutoPauseResumeOnFocus)
					return;
				if (focused)
				{
					ResumeMusic(0f);
					ResumeSounds(0f);
				}
				else
				{
					PauseSounds(0f);
					PauseMusic(0f);
				}
			}
		}
	}
}
