// Stand-in for Unity 4's UnityEngine.AudioClip and UnityEngine.AudioSource (no sound: what played is recorded).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		/// Seconds; settable by the host (stand-in only).
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		bool _playing;
		float _startedAt;

		/// Stand-in only: every clip Play or PlayOneShot started, in order.
		public readonly List<AudioClip> played = new List<AudioClip>();

		public AudioClip clip { get; set; }
		public bool mute { get; set; }

		/// From Play until Stop, Pause or the clip's length in real seconds has passed.
		public bool isPlaying
		{
			get { return _playing && clip != null && Time.realtimeSinceStartup - _startedAt < clip.length; }
		}

		public void Play()
		{
			_playing = true;
			_startedAt = Time.realtimeSinceStartup;
			if (clip != null)
				played.Add(clip);
		}

		public void Pause()
		{
			_playing = false;
		}

		public void Stop()
		{
			_playing = false;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null)
				played.Add(clip);
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}
	}
}
