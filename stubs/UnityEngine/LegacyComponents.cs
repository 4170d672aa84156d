// Stand-in for the game engine: the older components that Component's shortcuts name (animation,
// audio, GUI text and texture, particles). No window and no sound: they hold their settings.
using System;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		public bool playAutomatically = true;
		bool playing;

		public bool isPlaying
		{
			get { return playing; }
		}

		public bool Play()
		{
			playing = true;
			return true;
		}

		public bool Play(string animation)
		{
			playing = true;
			return true;
		}

		public void Stop()
		{
			playing = false;
		}
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool mute;
		bool playing;

		public bool isPlaying
		{
			get { return playing; }
		}

		public void Play()
		{
			playing = clip != null && loop;
		}

		public void Stop()
		{
			playing = false;
		}

		public void Pause()
		{
			playing = false;
		}

		public void PlayOneShot(AudioClip clip)
		{
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}
	}

	public class GUIElement : Behaviour
	{
	}

	public class GUIText : GUIElement
	{
		public string text = "";
		public Color color = Color.white;
	}

	public class GUITexture : GUIElement
	{
		public Texture texture;
		public Color color = Color.grey;
	}

	public class ParticleEmitter : Component
	{
		public bool emit = true;
	}

	public class ParticleSystem : Component
	{
		bool playing;

		public bool isPlaying
		{
			get { return playing; }
		}

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
		}

		public void Clear()
		{
		}
	}
}
