using UnityEngine;
using GolemArcana;

/// <summary>
/// The boot behaviour of the first scene: it puts up the managers that scene holds for the whole
/// run, notes whether this is the first launch on this device, and loads the main menu.
/// </summary>
public class Initializer : MonoBehaviour
{
	private const string launchedKey = "Initializer.HasLaunched";

	private static bool isFirstLaunch = false;

	/// <summary>
	/// True on the first launch on this device (and after ResetFirstLaunch), so the first-play
	/// flow opens over the main menu.
	/// </summary>
	public static bool IsFirstLaunch
	{
		get { return isFirstLaunch; }
	}

	/// <summary>
	/// The QR screens explain themselves with help popups to a player new to them.
	/// </summary>
	public static bool UseQRHelperPopups
	{
		get { return isFirstLaunch; }
	}

	/// <summary>
	/// Makes this and the next launch count as the first, so the first user flow runs again.
	/// </summary>
	public static void ResetFirstLaunch()
	{
		PlayerPrefs.DeleteKey(launchedKey);
		PlayerPrefs.Save();
		isFirstLaunch = true;
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);

		isFirstLaunch = !PlayerPrefs.HasKey(launchedKey);
		if (isFirstLaunch)
		{
			PlayerPrefs.SetInt(launchedKey, 1);
			PlayerPrefs.Save();
		}

		// The managers of the first scene; each is the one SceneSingletonBehavior.Instance finds.
		// ServerManager sends its RPCs through the NetworkView beside it.
		GameObject server = new GameObject(typeof(ServerManager).Name);
		server.AddComponent<NetworkView>();
		server.AddComponent<ServerManager>();
		KeepManager<JSONLibrary>();
		KeepManager<TextureManager>();
		KeepManager<ActionEngine.ActionEnvironment>();
		KeepManager<OIDManager>();
		KeepManager<SoundManager>();
		KeepManager<IAP>();
		KeepManager<PushNotificationsManager>();
	}

	private static void KeepManager<T>() where T : MonoBehaviour
	{
		GameObject owner = new GameObject(typeof(T).Name);
		DontDestroyOnLoad(owner);
		owner.AddComponent<T>();
	}

	void Start()
	{
		Loader.LoadScene("MainMenu");
	}
}
