using UnityEngine;
using ZENVORIA.Logging;

/// <summary>
/// Plays the game's sounds (clips under Resources/Audio/, named by SoundConstants): one-shot effects
/// and one looping track, at a global volume and mute that are kept across runs.
/// </summary>
public class SoundManager : SceneSingletonBehavior<SoundManager>
{
	private static ILog log = ZENVORIA.Logging.Logger.GetLogger("SoundManager");

	private const string AUDIO_FOLDER = "Audio/";
	private const string VOLUME_KEY = "SoundManager.GlobalVolume";
	private const string MUTE_KEY = "SoundManager.Mute";

	private bool levelsLoaded;
	private float globalVolume = 1f;
	private bool mute;

	private AudioSource effectsSource;
	private AudioSource loopSource;
	private bool fadingLoop;
	private float fadeStartTime;
	private float fadeDuration;

	public float GlobalVolume
	{
		get
		{
			LoadLevels();
			return globalVolume;
		}
		set
		{
			LoadLevels();
			globalVolume = Mathf.Clamp01(value);
			ApplyLoopVolume();
		}
	}

	public bool Mute
	{
		get
		{
			LoadLevels();
			return mute;
		}
		set
		{
			LoadLevels();
			mute = value;
			ApplyLoopVolume();
		}
	}

	/// <summary>
	/// Keeps the current volume and mute for the next run.
	/// </summary>
	public void CacheVolumeLevels()
	{
		PlayerPrefs.SetFloat(VOLUME_KEY, GlobalVolume);
		PlayerPrefs.SetInt(MUTE_KEY, Mute ? 1 : 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Plays the clip once and gives its length in seconds, or 0 when nothing was played.
	/// </summary>
	public static float PlaySound(string clipName)
	{
		SoundManager manager = Instance;
		AudioClip clip = LoadClip(clipName);
		if (manager == null || clip == null)
		{
			return 0f;
		}
		manager.Source(ref manager.effectsSource).PlayOneShot(clip, manager.EffectiveVolume);
		return clip.length;
	}

	public static void PlayLoopingSound(string clipName)
	{
		SoundManager manager = Instance;
		AudioClip clip = LoadClip(clipName);
		if (manager != null && clip != null)
		{
			AudioSource source = manager.Source(ref manager.loopSource);
			manager.fadingLoop = false;
			source.clip = clip;
			source.loop = true;
			source.volume = manager.EffectiveVolume;
			source.Play();
		}
	}

	/// <summary>
	/// Fades the looping track out over fadeTime seconds, then stops it.
	/// </summary>
	public static void StopLoopingSound(float fadeTime)
	{
		SoundManager manager = Instance;
		if (manager == null || manager.loopSource == null)
		{
			return;
		}
		if (fadeTime <= 0f)
		{
			manager.fadingLoop = false;
			manager.loopSource.Stop();
			return;
		}
		manager.fadingLoop = true;
		manager.fadeStartTime = Time.time;
		manager.fadeDuration = fadeTime;
	}

	private void Update()
	{
		if (!fadingLoop)
		{
			return;
		}
		float done = (Time.time - fadeStartTime) / fadeDuration;
		if (done >= 1f)
		{
			fadingLoop = false;
			loopSource.Stop();
			loopSource.volume = EffectiveVolume;
		}
		else
		{
			loopSource.volume = EffectiveVolume * (1f - done);
		}
	}

	private float EffectiveVolume
	{
		get { return Mute ? 0f : GlobalVolume; }
	}

	private void LoadLevels()
	{
		if (!levelsLoaded)
		{
			levelsLoaded = true;
			globalVolume = PlayerPrefs.GetFloat(VOLUME_KEY, 1f);
			mute = PlayerPrefs.GetInt(MUTE_KEY, 0) == 1;
		}
	}

	private void ApplyLoopVolume()
	{
		if (loopSource != null && !fadingLoop)
		{
			loopSource.volume = EffectiveVolume;
		}
	}

	private AudioSource Source(ref AudioSource source)
	{
		if (source == null)
		{
			source = gameObject.AddComponent<AudioSource>();
		}
		return source;
	}

	private static AudioClip LoadClip(string clipName)
	{
		if (string.IsNullOrEmpty(clipName))
		{
			return null;
		}
		AudioClip clip = Resources.Load<AudioClip>(AUDIO_FOLDER + clipName);
		if (clip == null)
		{
			log.Warn("No sound " + clipName);
		}
		return clip;
	}
}
