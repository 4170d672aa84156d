/*
 * Keeps one persistent background object that shows the main menu image, the map image (which also
 * serves as the loading screen), or nothing, and sets camera and panel depths so the loading view
 * draws on top. Awake picks the high- or low-res variants by screen width and destroys the other
 * pair. Start then subscribes to ContentManager refreshes, and when the content hash for the
 * background name changes, the main menu texture is swapped. A swap fades a black curtain up in
 * FixedUpdate, replaces the texture at full black, then fades it back down.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using ZENVORIA;
using ZENVORIA.Logging;

using GolemArcana;
using Localize;

public class BackgroundManager : MonoBehaviour {
	private static BackgroundManager _instance;

	static ILog log = Logger.GetLogger("BackgroundManager");

	static int swapCount = 0;

	enum FadeState {
		STATE_NONE = 0,
		STATE_UP = 1,
		STATE_DOWN = 2
	}

	public UIPanel panel;

	public GameObject mainMenuBG;
	public GameObject mapBG;

	[SerializeField]
	private UILabel loadText;

	[SerializeField]
	private GameObject loadElements;

	public GameObject mainMenuBGLowRes;
	public GameObject mapBGLowRes;

	public Camera bgCamera;
	public Camera clearCamera;

	[SerializeField]
	private UISprite blackCurtain;

	private UITexture loadingTexture;

	private bool isLoading = false;

	GameObject mainMenu;
	GameObject map;

	UITexture mainMenuUITexture;

	string mainMenuBackgroundFileName;

	string mainMenuBackgroundHash = string.Empty;

	Texture2D swapTexture;
	Texture2D defaultMainMenuTexture;

	FadeState fadeState = FadeState.STATE_NONE;

	public void Awake() {
		// A second instance destroys the earlier one's object, so the newest wins and _instance
		// always points at it.
		if (_instance != null) {
			log.Error("BackgroundManager created when one already existed");
			Destroy(_instance.gameObject);
		}
		_instance = this;
		DontDestroyOnLoad(this);
		DontDestroyOnLoad(gameObject);

		// Width 1024 or less selects the low-res pair (1024 gives low-res, 1280 gives high-res);
		// mainMenu and map must be set here because later methods use them without null checks.
		if (Screen.width <= 1024) {
			Destroy(mainMenuBG);
			Destroy(mapBG);
			mainMenuBG = null;
			mapBG = null;
			mainMenu = mainMenuBGLowRes;
			mainMenuBackgroundFileName = "main_menu_BG_LowRes";
			map = mapBGLowRes;
		} else {
			Destroy(mainMenuBGLowRes);
			Destroy(mapBGLowRes);
			mainMenuBGLowRes = null;
			mapBGLowRes = null;
			mainMenu = mainMenuBG;
			mainMenuBackgroundFileName = "main_menu_BG";
			map = mapBG;
		}

		mainMenuUITexture = mainMenu.GetComponent<UITexture>();

		defaultMainMenuTexture = mainMenuUITexture.mainTexture as Texture2D;

		loadingTexture = map.GetComponent<UITexture>();
	}

	IEnumerator Start() {
		yield return Resources.UnloadUnusedAssets();

		// Waits across frames because ContentManager may not exist yet, and subscribing earlier
		// would dereference null.
		while (ContentManager.Instance == null) {
			yield return null;
		}

		ContentManager.Instance.ContentRefreshed += TrySwapMainMenu;
	}

	public static void ShowMainMenuBackground() {
		_instance.SetLoading(false);
		_instance.ShowMainMenu();
	}

	void ShowMainMenu() {
		TrySwapMainMenu();

		mainMenu.SetActive(true);
		map.SetActive(false);
		clearCamera.backgroundColor = Color.white;
	}

	public static void ShowMapBackground() {
		_instance.SetLoading(false);
		_instance.ShowMap();
	}

	void ShowMap() {
		mainMenu.SetActive(false);
		map.SetActive(true);
		clearCamera.backgroundColor = Color.white;
	}

	public static void ShowLoadingBackground() {
		_instance.loadText.text = "LOADING".T();

		_instance.SetLoading(true);
		_instance.ShowMap();
	}

	public static void HideLoadingBackground() {
		_instance.SetLoading(false);
		_instance.ShowNone();
	}

	public static bool IsLoading {
		get {
			return _instance.isLoading;
		}
	}

	void ShowNone() {
		mainMenu.SetActive(false);
		map.SetActive(false);
		clearCamera.backgroundColor = Color.black;
	}

	/// <summary>
	/// Loading lifts both cameras, the map texture and the panel to top depths (1000/999);
	/// otherwise they return to 0, -1, 0 and -1000.
	/// </summary>
	void SetLoading(bool loading) {
		bgCamera.depth = loading ? 1000 : 0;
		clearCamera.depth = loading ? 999 : -1;
		loadingTexture.depth = loading ? 1000 : 0;
		panel.depth = loading ? 1000 : -1000;

		loadElements.SetActive(loading);

		isLoading = loading;
	}

	void TrySwapMainMenu() {
		var currentBGHash = ContentManager.Instance.GetAdvertisementHashByName(mainMenuBackgroundFileName);

		// Acts only on a change; an empty new hash restores the default texture, but only if a
		// custom one was in use.
		if (mainMenuBackgroundHash != currentBGHash) {
			if (string.IsNullOrEmpty(currentBGHash)) {
				if (!string.IsNullOrEmpty(mainMenuBackgroundHash) && defaultMainMenuTexture != null) {
					SwapBackground(defaultMainMenuTexture);
					mainMenuBackgroundHash = string.Empty;
				}
			} else {
				// The hash is recorded only once a non-null texture arrives, so a failed request
				// is tried again on the next refresh or ShowMainMenu.
				TextureManager.RequestAdvertisementTexture(mainMenuBackgroundFileName, delegate(Texture2D textureToUse) {
					if (textureToUse != null) {
						SwapBackground(textureToUse);
						mainMenuBackgroundHash = currentBGHash;
					}
				});
			}
		}
	}

	void SwapBackground(Texture2D textureToUse) {
		swapTexture = textureToUse;
		swapTexture.Apply();

		fadeState = FadeState.STATE_UP;
	}

	void FixedUpdate() {
		if (fadeState == FadeState.STATE_UP) {
			// Alpha moves by 0.1 per fixed step, so each fade takes roughly ten steps, and the
			// texture is replaced while the curtain is opaque.
			if (blackCurtain.alpha < 1.0f) {
				blackCurtain.alpha = blackCurtain.alpha + 0.1f;
			} else {
				mainMenuUITexture.mainTexture = swapTexture;
				// The texture is sized to 2560x1536 whatever the source dimensions.
				mainMenuUITexture.SetDimensions(2560, 1536);
				fadeState = FadeState.STATE_DOWN;
			}
		} else if (fadeState == FadeState.STATE_DOWN) {
			if (blackCurtain.alpha > 0.0f) {
				blackCurtain.alpha = blackCurtain.alpha - 0.1f;
			} else {
				fadeState = FadeState.STATE_NONE;
			}
		}
	}
}
