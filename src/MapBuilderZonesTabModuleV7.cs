/*
 * Zones tab of the Map Builder tray. SetData fills a grid with three buttons from one prefab, for
 * deployment, control and mana-well zones, and each button is given this module and its zone type.
 * Earlier buttons are destroyed first, so repeated calls still leave three. Repositioning the grid
 * resets the scroll view.
 */
using Localize;
using UnityEngine;
using System.Collections.Generic;
using GolemArcana;
/// <summary>
/// Map Builder tray module that slides on / off
/// </summary>
public class MapBuilderZonesTabModuleV7 : MapBuilderTabModuleV7
{
    private static readonly string prefabName = "UIPrefabs/MapBuilderZonesTabModuleV7";
    
    [SerializeField]
    private GameObject listItemPrefab;

    [SerializeField]
    private UIScrollView scrollView;

    [SerializeField]
    private UIGrid scrollGrid;

    [SerializeField]
    private Transform scrollRoot;

    /// <summary>
    /// Holds the three zone buttons created by the last SetData call.
    /// </summary>
    private List<MapBuilderZoneIconWidgetV7> listItems = new List<MapBuilderZoneIconWidgetV7>();

    public static MapBuilderZonesTabModuleV7 CreateMe(MapBuilderOptionsTrayV7 parentTray)
    {
        MapBuilderZonesTabModuleV7 module = GetModuleByType<MapBuilderZonesTabModuleV7>(prefabName);

        // parentTray must be set before the tab opens, because the base class's slide logic calls
        // into it.
        module.parentTray = parentTray;

        return module;
    }

    public void SetData()
    {
        // Old buttons are deactivated and detached right away because Destroy is deferred to the
        // end of the frame.
        for (int i = 0; i < listItems.Count; ++i)
        {
            GameObject itemObj = listItems[i].gameObject;
            itemObj.SetActive(false);
            itemObj.transform.parent = null;
            Destroy(itemObj);
        }

        listItems.Clear();

        GameObject newObj = Instantiate(listItemPrefab) as GameObject;
        newObj.transform.parent = scrollGrid.transform;
        newObj.transform.localPosition = Vector3.zero;
        newObj.transform.localScale = Vector3.one;
        // Each button gets a fixed name, so the three can be told apart in the hierarchy.
        newObj.name = "DeploymentZoneButton";
        MapBuilderZoneIconWidgetV7 newDepZone = newObj.GetComponent<MapBuilderZoneIconWidgetV7>();
        listItems.Add(newDepZone);
        // The widget keeps this module and its zone type for later use.
        newDepZone.SetData(this, ZoneType.ZoneType_Deployment);

            newObj = Instantiate(listItemPrefab) as GameObject;
        newObj.transform.parent = scrollGrid.transform;
        newObj.transform.localPosition = Vector3.zero;
        newObj.transform.localScale = Vector3.one;
        newObj.name = "ControlZoneButton";
        MapBuilderZoneIconWidgetV7 newControlZone = newObj.GetComponent<MapBuilderZoneIconWidgetV7>();
        listItems.Add(newControlZone);
        newControlZone.SetData(this, ZoneType.ZoneType_Control);

        newObj = Instantiate(listItemPrefab) as GameObject;
        newObj.transform.parent = scrollGrid.transform;
        newObj.transform.localPosition = Vector3.zero;
        newObj.transform.localScale = Vector3.one;
        newObj.name = "ManaWellButton";
        MapBuilderZoneIconWidgetV7 newManaZone = newObj.GetComponent<MapBuilderZoneIconWidgetV7>();
        listItems.Add(newManaZone);
        newManaZone.SetData(this, ZoneType.ZoneType_ManaWell);

        // The grid lays out on its next update; onReposition then resets the scroll view again to
        // match the new layout.
        scrollGrid.repositionNow = true;

        scrollGrid.onReposition = delegate
        {
            scrollView.ResetPosition();
        };

        scrollView.ResetPosition();
    }
}
