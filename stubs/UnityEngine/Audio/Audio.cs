// Stand-in for the Unity engine's audio (nothing is heard; a source plays for its clip's length): no registry serves Unity.
namespace UnityEngine
{
	public partial class AudioClip : Object
	{
		public float length { get; set; }
	}

	public partial class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		private bool playing;
		private float startedAt;

		public bool isPlaying => playing && (loop || Time.unscaledTime - startedAt < (clip != null ? clip.length : 0f));

		public void Play()
		{
			playing = true;
			startedAt = Time.unscaledTime;
		}

		public void Stop() => playing = false;
	}
}
