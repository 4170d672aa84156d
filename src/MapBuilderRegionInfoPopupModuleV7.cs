/*
 * Shows details of one map region in a popup. SetData stores the region, unhides the module and
 * refreshes its screen bounds. It creates each of the two anchored info widgets on first use,
 * fills them, then sets the location and type labels. Closing asks the map module to close the
 * region info before the base hook runs.
 */
using UnityEngine;
using GolemArcana;

/*
 * This module is for printing information about a Region
 * on screen.
 */
public class MapBuilderRegionInfoPopupModuleV7 : MapBuilderPopupModuleV7 {

	private Region region;

	// UI Alpha/Beta
	[SerializeField] UILabel regionTypeLabel;
	[SerializeField] UILabel tileLabel;
	[SerializeField] RegionInfoWidgetAnchorV7 infoAnchor;
	[SerializeField] RegionCoverInfoWidgetAnchorV7 coverAnchor;

	// Hooking into the GameObject "factory"
	private static readonly string prefabName = "UIPrefabs/MapBuilderRegionInfoPopupModuleV7";
	public static new MapBuilderRegionInfoPopupModuleV7 CreateMe () {
		MapBuilderRegionInfoPopupModuleV7 module = UIModule.GetModuleByType<MapBuilderRegionInfoPopupModuleV7> (prefabName);
		return module;
	}

	public void SetData (Region region) {
		this.region = region;
		this.Hidden = false;

		// Refreshed here because the inherited gesture handling decides whether to consume a touch
		// by comparing it against these bounds.
		this.UpdatePopupBounds();

		// Fill in the labels we can.
		if (!infoAnchor.ObjectCreated) {
			infoAnchor.CreateObject();
		}
		infoAnchor.Widget.SetData(region, null, null);
		if (!coverAnchor.ObjectCreated) {
			coverAnchor.CreateObject();
		}
		coverAnchor.Widget.SetData(region, null);

		tileLabel.text = RegionInfoModuleV7.LocationString(this.region);
		regionTypeLabel.text = RegionInfoModuleV7.TypeString(this.region);
	}

	public override Vector3 CalculateDisplayPosition (Vector3 clickPoint)
	{
		this.clickPoint = clickPoint;
		return Vector3.zero;
	}

	public override void OnClose ()
	{
		(MapBuilderModuleV7.MapBuilder.MapModule).CloseRegionInfo();
		base.OnClose();
	}
}
