/*
 * Shows a fullscreen top-down overview of the active map. When the module becomes visible, Refresh
 * fetches the game model, takes a map flood from the map and locks the focus camera to a fixed
 * top-down view. It then rebuilds the overlays: deployment zones are tinted, sigils are placed for
 * opposing armies, and regions get tile/set labels. Every instantiated label is tracked in one of
 * two lists, so hiding, rebuilding and pooling can destroy them all. The flood is borrowed from
 * the map and handed back in OnPooled. Refresh has to run first, because gameModel, gameRoot and
 * mapFlood are only set there.
 */
using UnityEngine;
using System.Collections.Generic;
using GolemArcana;

public class MapOverviewModuleV6 : UIModule 
{	
	private GameRoot gameRoot;
	private GameModel gameModel;
	
	private MapFlood mapFlood;
	/// <summary>
	/// Label objects owned by this module; they are emptied and destroyed in HideFloods,
	/// SetPlayerNameLabels and OnPooled.
	/// </summary>
	List<GameObject> regionLabels = new List<GameObject>();
	List<GameObject> playerNameLabels = new List<GameObject>();
	
	[SerializeField]
	private GameObject RegionLabelPrefab;
	
	[SerializeField]
	private GameObject RegionSigilPrefab;
	
	private static readonly string prefabName = "UIPrefabs/MapOverviewModuleV6";

	
	public static MapOverviewModuleV6 CreateMe()
	{
		MapOverviewModuleV6 me  = GetModuleByType<MapOverviewModuleV6>(prefabName);		
		me.Initialize();
		return me;
	}
	
	private void Initialize()
	{
		isFullscreen = true;
	}
	
	/// <summary>
	/// Acts only when SetRepresentationActive reports a change. On showing, Refresh runs before the
	/// icons are shown so that gameModel is set (ShowHideMapIcons does nothing without it). On
	/// hiding, the icons are cleared before the floods.
	/// </summary>
	protected override void HandleVisibility()
	{
		bool changed = SetRepresentationActive(Visible);
		
		if (changed && Visible)
		{
			Refresh();
			ShowHideMapIcons(true);
		}
		else if (changed && !Visible) 
		{
			ShowHideMapIcons(false);
			HideFloods();
		}
		
		// The visibility-trigger coroutine starts after either transition, as long as
		// representationOn is set.
		if (changed && representationOn)
		{
				StartCoroutine(HandleVisibilityTriggers());
		}
		
	}
	
	private void Refresh()
	{
		gameRoot = UIManager.Instance.Root as GameRoot;
		gameModel = gameRoot.GetGameModel();
		
		// The flood is taken from the map once and reused until OnPooled returns it, so repeated
		// refreshes do not take extra floods.
		if (mapFlood == null)
		{
			mapFlood = gameModel.activeMap.GetMapFlood();
		}
		
		int ARUILayer = LayerMask.NameToLayer("ARUI");
		mapFlood.gameObject.layer = ARUILayer;
		
		FocusCameraManagerV5 focusCameraManager = gameRoot.FocusCameraManager;
		focusCameraManager.SetFixedTopDownMap (this, true, false);
		UpdateMovementFlood();
		
	}
	
	private void HideFloods()
	{
		if (mapFlood == null)
		{
			return;
		}
		mapFlood.ClearAllRegionFloods();
		mapFlood.ClearArrowPath(null);
		
		// Removing from the front until the list is empty destroys every tracked label and leaves
		// the list ready for the next rebuild.
		while (regionLabels.Count > 0)
		{
			GameObject gameObject = regionLabels[0];
			regionLabels.RemoveAt(0);
			Destroy(gameObject);
		}
		
		while (playerNameLabels.Count > 0)
		{
			GameObject gameObject = playerNameLabels[0];
			playerNameLabels.RemoveAt(0);
			GameObject.Destroy(gameObject);
		}
	}
	
	private void UpdateMovementFlood()
	{
		// Clearing first keeps repeated refreshes from stacking duplicate floods and labels.
		HideFloods();
		
		SetPlayerNameLabels();
		SetSpawnFloods();
		SetRegionLabels();
	}

	/// <summary>
	/// Skips null zones and zones whose army bitfield decodes to no index. A zone for exactly one
	/// army takes that army's colour; a zone shared by several armies stays white. The fill is
	/// drawn at 0.4 alpha and the outline at full alpha.
	/// </summary>
	private void SetSpawnFloods()
	{
		List<Region> deploymentZones = gameModel.AllDeploymentZones;
		for (int i = 0; i < deploymentZones.Count; ++i)
		{
			Region region = deploymentZones[i];
			if (region == null) { continue; }
			
			List<Region> singleRegionList = new List<Region>();
			singleRegionList.Add(region);
			
			int[] applicableArmies = GolemUtils.ConvertFromBitfield(region.DeploymentData.applicableArmyIdx);
			
			if (applicableArmies.Length < 1)
			{
				continue;
			}
			
			Color texColor = Color.white;
			if (applicableArmies.Length == 1)
			{
				Army applicableArmy = gameModel.GetArmyByIndex(applicableArmies[0]);
				texColor = applicableArmy.ArmyColor;
			}

			texColor.a = 0.4f;
			mapFlood.SetFloodColor(region, texColor, texColor);
			
			texColor.a = 1f;
			mapFlood.ConstructMovementLinePath(singleRegionList, texColor);
		}
	}
	

	/// <summary>
	/// Uses the region at local point (0, 2) of each tile, so each tile gets at most one label.
	/// </summary>
	void SetRegionLabels()
	{
		for (int i = 0; i < gameModel.activeMap.mapTiles.Count; i++)
		{
			Tile t = gameModel.activeMap.mapTiles[i];
			Region region = t.getRegionFromLocalPoint(0, 2);
			if (region == null) { continue; }
			SetRegionLabel(region);
		}
	}
	
	void SetPlayerNameLabels()
	{
		if (gameModel == null) { return; }
		
		while (playerNameLabels.Count > 0)
		{
			GameObject gameObject = playerNameLabels[0];
			playerNameLabels.RemoveAt(0);
			Destroy(gameObject);
		}
		
		for (int i = 0; i < gameModel.Armies.Count; ++i)
		{
			Army army = gameModel.Armies[i];
			
			// The world army and the local participant's own army get no sigil.
			if (army == gameModel.WorldArmy || army == gameModel.participant.Army) { continue; }
			
			SetPlayerNameLabel(army);
		}
	}
	
	/// <summary>
	/// Places one sigil at height 5 above the first deployment zone open to the army and hands the
	/// army to its MapIcon. An army with no such zone logs an error and gets no sigil.
	/// </summary>
	void SetPlayerNameLabel(Army army)
	{
		float avgSpawnPointPos_x = 0;
		float avgSpawnPointPos_z = 0;
		float numSpawnPoints = 0;
		
		Region regionToUse = null;
		
		List<Region> deploymentRegions = gameModel.AllDeploymentZones;
		for (int i = 0; i < deploymentRegions.Count; ++i)
		{
			Region region = deploymentRegions[i];
			if (region == null) { continue; }
			
			if (!region.IsDeploymentZoneForArmy(army.PlayerNumber))
			{ continue; }
			
			if (regionToUse == null)
			{
				regionToUse = region;
			}
			
			avgSpawnPointPos_x += region.worldPos.x;
			avgSpawnPointPos_z += region.worldPos.z;
			++numSpawnPoints;
		}
		
		if (regionToUse == null)
		{
			log.Error("Army " + army.ArmyName + " has no deployment zones!");
			return;
		}
		
		GameObject gameObject = GameObject.Instantiate(RegionSigilPrefab) as GameObject;
		playerNameLabels.Add(gameObject);
		// Layer 0 is Unity's Default layer, unlike the ARUI layer given to the flood.
		gameObject.layer = 0;
		
		Vector3 labelPosition = regionToUse.worldPos;
		labelPosition.y = 5f;
		gameObject.transform.position = labelPosition;
		
		MapIcon mapIcon = gameObject.GetComponent<MapIcon>();
		mapIcon.SetData(army);
	}
	
	/// <summary>
	/// Outlines the region in white and parents a text label to the region's representation. The
	/// label lies flat (90° about x) at local offset (50, 2, 50) and reads tile id then set id,
	/// e.g. tile "7" in set "core" gives "7-core".
	/// </summary>
	void SetRegionLabel (Region region)
	{
		if (region == null) { return; }
		
		List<Region> singleRegionList = new List<Region>();
		singleRegionList.Add(region);
		mapFlood.ConstructMovementLinePath(singleRegionList, Color.white);
		
		Tile parentTile = region.parentTile;
		string setID = parentTile.tileRef.setID;
		string tileID = parentTile.tileRef.id;
		
		GameObject gameObject = GameObject.Instantiate(RegionLabelPrefab) as GameObject;
		regionLabels.Add(gameObject);
		Transform thisTransform = gameObject.transform;
		thisTransform.parent = region.GameRep.thisTransform;
		thisTransform.localPosition = new Vector3(50f, 2f, 50f);
		thisTransform.localRotation = Quaternion.Euler(90f, 0f, 0f);
		thisTransform.localScale = Vector3.one;
		
		TextMesh textMesh = gameObject.GetComponent<TextMesh>();
		textMesh.text = string.Format("{0}-{1}", tileID, setID);
	}
	
	/// <summary>
	/// Walks every width-by-depth grid index and toggles the icon on each non-null region; does
	/// nothing before Refresh has set gameModel.
	/// </summary>
	void ShowHideMapIcons(bool shouldShow)
	{
		if (gameModel == null) { return; }
		
		Map map = gameModel.activeMap;
		for (int i = 0; i < map.mapWidth; ++i)
		{
			for (int v = 0; v < map.mapDepth; ++v)
			{
				Region region = map.GetRegionFromIndex(i, v);
				if (region != null)
				{
					region.GameRep.ShowMapIcon(shouldShow);
				}
			}
		}
	}
	
	/// <summary>
	/// Releases the camera, destroys all labels and returns the flood to the map so a later Refresh
	/// takes a fresh one. If gameModel was never set, the flood is kept and an error is logged.
	/// </summary>
	protected override void OnPooled()
	{
		ClearCamera();

		while (regionLabels.Count > 0)
		{
			GameObject gameObject = regionLabels[0];
			regionLabels.RemoveAt(0);
			Destroy(gameObject);
		}
		
		while (playerNameLabels.Count > 0)
		{
			GameObject gameObject = playerNameLabels[0];
			playerNameLabels.RemoveAt(0);
			Destroy(gameObject);
		}
		
		// Pool map flood for reuse
		if (mapFlood != null)
		{
			if (gameModel != null)
			{
				gameModel.activeMap.PoolMapFlood(mapFlood);
				mapFlood = null;
			}
			else
			{
				Debug.LogError("Game Model is NULL can't pull MAP FLOOD!");
			}
		}
	
		base.OnPooled();
	}
	
	public override void OnSleep()
	{
		ClearCamera();
		base.OnSleep();
	}
	
	/// <summary>
	/// Acts only once Refresh has set gameRoot; it drops the fixed top-down view and unregisters
	/// this module from the camera manager.
	/// </summary>
	private void ClearCamera()
	{
		if (gameRoot != null)
		{
			FocusCameraManagerV5 focusCameraManager = gameRoot.FocusCameraManager;
			focusCameraManager.SetFixedTopDownMap (this, false, false);
			focusCameraManager.UnregisterModule(this);
		}
	}
}
