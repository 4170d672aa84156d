/*
 * Creates the map builder's help tab from its prefab and links it to the options tray that owns
 * it.
 */
using UnityEngine;

public class MapBuilderHelpTabModuleV7 : MapBuilderTabModuleV7
{
	private static readonly string prefabName = "UIPrefabs/MapBuilderHelpTabModuleV7";
	
	[SerializeField]
	GameObject listItemPrefab;
	[SerializeField]
	UIScrollView scrollView;
	[SerializeField]
	UIGrid scrollGrid;
	[SerializeField]
	Transform scrollRoot;
	
	public static MapBuilderHelpTabModuleV7 CreateMe(MapBuilderOptionsTrayV7 parentTray)
	{
		var helpTabModule = UIModule.GetModuleByType<MapBuilderHelpTabModuleV7> (prefabName);
		helpTabModule.parentTray = parentTray;
		return helpTabModule;
	}
}
