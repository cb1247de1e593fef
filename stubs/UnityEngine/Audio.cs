// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's code can run; not Unity's code.
// No sound is made: a source "plays" for its clip's length of simulated time (Time.time).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		[SerializeField] float m_Length;
		public float length => m_Length;

		// Host-side: a named clip lasting `length` seconds.
		public static AudioClip Create(string name, float length) => new AudioClip { name = name, m_Length = length };
	}

	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1;
		[SerializeField] bool m_Loop, m_PlayOnAwake = true;
		bool m_Playing;
		float m_Start;
		List<KeyValuePair<AudioClip, float>> m_OneShots;

		public AudioClip clip { get => m_Clip; set => m_Clip = value; }
		public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
		public bool loop { get => m_Loop; set => m_Loop = value; }
		public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }

		bool Live => enabled && gameObject.activeInHierarchy;
		bool ClipPlaying => m_Playing && m_Clip != null && (m_Loop || Time.time < m_Start + m_Clip.length);

		// True while the clip or a one-shot is still sounding.
		public bool isPlaying => Live && (ClipPlaying || PlayingOneShots().Count > 0);

		// Host-side: the clips sounding now (the source's clip first, then one-shots).
		public List<AudioClip> PlayingClips()
		{
			var r = new List<AudioClip>();
			if (!Live) return r;
			if (ClipPlaying) r.Add(m_Clip);
			r.AddRange(PlayingOneShots());
			return r;
		}

		List<AudioClip> PlayingOneShots()
		{
			var r = new List<AudioClip>();
			if (m_OneShots == null) return r;
			m_OneShots.RemoveAll(s => s.Key == null || Time.time >= s.Value + s.Key.length);
			foreach (var s in m_OneShots) r.Add(s.Key);
			return r;
		}

		public void Play() { if (Live) StartClip(); }
		void StartClip() { m_Playing = true; m_Start = Time.time; }
		public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1);
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null || !Live) return;
			(m_OneShots ??= new List<KeyValuePair<AudioClip, float>>()).Add(new KeyValuePair<AudioClip, float>(clip, Time.time));
		}
		public void Stop() { m_Playing = false; m_OneShots?.Clear(); }

		void OnEnable() { if (m_PlayOnAwake && m_Clip != null) StartClip(); }
		void OnDisable() { Stop(); }
	}
}
