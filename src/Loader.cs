using UnityEngine;

/// <summary>
/// Loads a scene by name, turning the screen to the orientation the scene is shown in. With the
/// loading screen, the level loads in the background under a full-screen "Loading" box that
/// goes away once the new scene is in.
/// </summary>
public class Loader : MonoBehaviour
{
	public enum DisplayType
	{
		NONE,
		LOADING_SCREEN
	}

	public enum Orientation
	{
		StandardPortrait,
		Landscape
	}

	private AsyncOperation loading;

	public static void LoadScene(string sceneName)
	{
		LoadScene(sceneName, DisplayType.NONE);
	}

	public static void LoadScene(string sceneName, int orientation)
	{
		Screen.orientation = (Orientation)orientation == Orientation.Landscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
		LoadScene(sceneName, DisplayType.NONE);
	}

	public static void LoadScene(string sceneName, DisplayType displayType)
	{
		if (displayType == DisplayType.LOADING_SCREEN)
		{
			Loader loader = new GameObject("Loader").AddComponent<Loader>();
			DontDestroyOnLoad(loader.gameObject);
			loader.loading = Application.LoadLevelAsync(sceneName);
		}
		else
		{
			Application.LoadLevel(sceneName);
		}
	}

	void Update()
	{
		if (loading == null || loading.isDone)
		{
			Destroy(gameObject);
		}
	}

	void OnGUI()
	{
		GUI.Box(new Rect(0f, 0f, Screen.width, Screen.height), Localize.Strings.T("Loading..."));
	}
}
