/*
 * Holds the map builder's four tabs (tiles, zones, scenario data and menu), creates them into the
 * serialized tabs array in Start, and coordinates their handles and the shared background. The
 * tray stays hidden until FinishInitialization shows it and sets isInitialized, which
 * MapBuilderModuleV7 polls before setting up the map.
 */
using GolemArcana;

/// <summary>
/// Contains all the options panel tabs for use in the map builder
/// </summary>
public class MapBuilderOptionsTrayV7 : UIModule
{
	const float SOME_TINY_VALUE = 130f;

	[UnityEngine.SerializeField]
	private MapBuilderTabModuleV7[] tabs = null;
	public MapBuilderTilesTabModuleV7 tilesTab = null;
	public MapBuilderZonesTabModuleV7 zonesTab = null;
	public MapBuilderScenarioDataTabModuleV7 scenarioDataTab = null;
	public MapBuilderMenuTabModuleV7 menuTab = null;

	[UnityEngine.SerializeField]
	protected UISprite rootBackgroundBox = null;

	[UnityEngine.SerializeField]
	protected UISprite rootBackgroundFrame = null;

	public MapBuilderTabModuleV7 activeTab = null;

	[UnityEngine.SerializeField]
	private UIPanel[] panels = null;

	public bool isInitialized = false;

	private static string prefabName = "UIPrefabs/MapBuilderOptionsTrayV7";

    public static MapBuilderOptionsTrayV7 CreateMe()
    {
		MapBuilderOptionsTrayV7 ret = UIModule.GetModuleByType<MapBuilderOptionsTrayV7>(prefabName);
		return ret;
    }

	void Start()
	{
		representation.SetActive(false);

        // Tabs fill slots 0 to 3 in this order, so the serialized array needs at least four
        // entries; HideAllHandles and ResetHandleState walk every slot.
        if (tilesTab == null)
        {
            tilesTab = MapBuilderTilesTabModuleV7.CreateMe(this);
			tabs[0] = tilesTab;
			AddChild(tabs[0]);
		}

		if (zonesTab == null)
		{
			zonesTab = MapBuilderZonesTabModuleV7.CreateMe(this);
			tabs[1] = zonesTab;
			AddChild(tabs[1]);
		}

		if (scenarioDataTab == null)
		{
			scenarioDataTab = MapBuilderScenarioDataTabModuleV7.CreateMe(this);
			tabs[2] = scenarioDataTab;
			AddChild(tabs[2]);
		}

		if (menuTab == null)
		{
			menuTab = MapBuilderMenuTabModuleV7.CreateMe(this);
			tabs[3] = menuTab;
			AddChild(tabs[3]);
		}

		tilesTab.SetData();
		zonesTab.SetData();
	}

	protected override void OnPooled()
	{
		tabs[0] = null;
		tabs[1] = null;
		tabs[2] = null;
		tabs[3] = null;

		tilesTab.Pool();
		tilesTab = null;

		zonesTab.Pool();
		zonesTab = null;

		scenarioDataTab.Pool();
		scenarioDataTab = null;

		menuTab.Pool();
		menuTab = null;

		activeTab = null;

		// Reset so that a reused tray reports not ready until FinishInitialization runs again.
		isInitialized = false;

		base.OnPooled();
	}

	public void FinishInitialization()
	{
		representation.SetActive(true);
		isInitialized = true;
	}

	public void SetBackgroundState(bool isActive)
	{
		rootBackgroundBox.enabled = isActive;
		rootBackgroundFrame.enabled = isActive;
	}

	/// <summary>
	/// Requests from any tab other than the active one are ignored. The selected tab keeps its
	/// handle, every other tab loses its handle and is taken off screen, and the background is
	/// hidden.
	/// </summary>
	public void HideAllHandles(MapBuilderTabModuleV7 selectedTab)
	{
		if(selectedTab != null && selectedTab != activeTab)
		{
			return;
		}

		for(int i = 0; i < tabs.Length; i++)
		{
			MapBuilderTabModuleV7 thisTab = tabs[i];
			if(thisTab == selectedTab)
			{
				thisTab.SetHandleState(true);
			}
			else
			{
				thisTab.SetHandleState(false);
				thisTab.SetOnscreen(false);

            }
        }

		SetBackgroundState(false);
	}

	/// <summary>
	/// All handles come back, and the background is shown only when the selected tab is not on
	/// screen, so selectedTab must not be null.
	/// </summary>
	public void ResetHandleState(MapBuilderTabModuleV7 selectedTab)
	{
		for (int i = 0; i < tabs.Length; i++)
		{
			MapBuilderTabModuleV7 thisTab = tabs[i];
			thisTab.SetHandleState(true);
		}

		if(!selectedTab.IsOnScreen)
		{
			SetBackgroundState(true);
		}
	}
}
