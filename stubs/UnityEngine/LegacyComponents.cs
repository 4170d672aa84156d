// Stand-in for the game engine: the older components that Component's shortcuts name (animation,
// audio, GUI text and texture, particles). No window and no sound: they hold their settings.
using System;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
	}

	// A sound; none ships, so a loaded clip is empty and lasts no time.
	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;

		public void Play()
		{
		}

		public void Stop()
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
	}

	public class GUITexture : GUIElement
	{
	}

	public class ParticleEmitter : Component
	{
	}

	public class ParticleSystem : Component
	{
	}
}
