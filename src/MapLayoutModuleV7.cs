/*
 * Map layout screen. It sets a fixed top-down camera, shows the scenario name and objective, and
 * draws on the board through a MapFlood: deployment zones in army colour, a white path and text
 * label per tile, and a highlight on the last selected region. Region select and scan messages
 * change the selection and redraw everything. Control card and button messages are consumed, and
 * confirm pools the module and starts army deployment. CreateMe stores the model and HUD widgets
 * that SetData needs, and OnPooled undoes the camera mode, labels, icons and HUD changes and
 * returns the MapFlood.
 */
using GolemArcana;
using UnityEngine;
using System.Collections.Generic;
	
public class MapLayoutModuleV7 : UIModule
{
    private GameModel gameModel;
    private GameRoot gameRoot;
    private FocusCameraManagerV5 focusCameraManager;
    /// <summary>
    /// The selection is kept so each redraw can paint its highlight again.
    /// </summary>
    private Region lastSelectedRegion;

    [SerializeField]
    private GameObject RegionLabelPrefab;

    [SerializeField]
    private GameObject RegionSigilPrefab;

    [SerializeField]
    private UILabel scenarioNameLabel;

    [SerializeField]
    private UILabel scenarioTitleLabel;

    [SerializeField]
    private UILabel scenarioObjectiveLabel;

    private CallToActionWidget callToActionWidget;

    private PlayerInfoWidgetV6 playerInfoBarWidget;

    /// <summary>
    /// Pale yellow at 0.7 alpha, used for both the path and the flood of the selected region.
    /// </summary>
    private Color highlightColor = new Color(1f, 0.91f, 0.563f, 0.7f);
    /// <summary>
    /// Instantiated label objects owned by this module; redraws and OnPooled destroy them.
    /// </summary>
    private List<GameObject> regionLabels = new List<GameObject>();
    private List<GameObject> playerNameLabels = new List<GameObject>();
    /// <summary>
    /// The flood comes from the active map and goes back through PoolMapFlood, both here and in
    /// OnPooled.
    /// </summary>
    private MapFlood mapFlood;

    public static MapLayoutModuleV7 CreateMe(GameModel model)
    {
        MapLayoutModuleV7 module = GetModuleByType<MapLayoutModuleV7>("UIPrefabs/MapLayoutModuleV7");
        module.gameModel = model;

        HUDBranch hud = GetGameRootHelper.GetGameRoot(LazySingletonBehavior<UIManager>.Instance.Root).GetHudScreenBranch();
        hud.OptionsTray.ForceHelpModuleVisible(false);
        module.callToActionWidget = hud.CallToActionWidget;
        module.playerInfoBarWidget = hud.PlayerInfoBarWidget;
        module.gameModel = model;
        // Icons on every region are turned on here and off again in OnPooled.
        module.ShowHideMapIcons(true);

        return module;
    }

    public void SetData()
    {
        //We need to re-flood the board if we click on a pool
        //you know, just in case.
        if (mapFlood != null)
        {
            // Returns the flood from an earlier SetData call, so the module holds only one.
            gameModel.activeMap.PoolMapFlood(mapFlood);
        }
        mapFlood = gameModel.activeMap.GetMapFlood();
        BackgroundManager.HideLoadingBackground();
        SoundManager.StopLoopingSound(5f);
        gameRoot = GetGameRootHelper.GetGameRoot(this);
        focusCameraManager = gameRoot.FocusCameraManager;
        focusCameraManager.SetFixedTopDownMap(this, true, false);

        playerInfoBarWidget.Hide();

        scenarioNameLabel.text = Localize.Strings.T("Scenario");
        scenarioTitleLabel.text = Localize.Strings.T(gameModel.activeScenario.ScenarioName);
        // Rules at index 0 supply the text. For example, maxBuildPoints 100 and victoryPointLimit
        // 5 give "100pt Armies, 5VP to win".
        ArmyMakeupRule armyRull = gameModel.activeScenario.GetArmyMakeupRule(0);
        VictoryPointRule vpRull = gameModel.activeScenario.GetVictoryPointRule(0);
        scenarioObjectiveLabel.text = Localize.Strings.T("{0}pt Armies, {1}VP to win", armyRull.maxBuildPoints, vpRull.victoryPointLimit);

        //nub out the action stuff
        callToActionWidget.Hide();

        var mfloodLayer = LayerMask.NameToLayer("ARUI");

        mapFlood.gameObject.layer = mfloodLayer;

        // Name labels are built once per SetData, while UpdateMovementFlood runs again on every
        // selection.
        SetPlayerNameLabels();
        UpdateMovementFlood();
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        // Each message type is checked in turn, not as exclusive branches, and the base class sees
        // only unconsumed messages.
        ObjectSelectMessage msg = coreMessage as ObjectSelectMessage;

        if (msg != null && msg.IsRegion)
        {
            SelectRegion(msg.Region);
            coreMessage.Consumed = true;
        }

        ScanMessage scanMessage = coreMessage as ScanMessage;

        if (scanMessage != null && scanMessage.IsRegions)
        {
            List<Region> regions = scanMessage.Regions;
            // A scan selects its first region, and a scan with an empty list is still consumed.
            if (regions.Count > 0)
            {
                SelectRegion(regions[0]);
            }
            coreMessage.Consumed = true;
        }

        ControlCardMessage ccMessage = coreMessage as ControlCardMessage;

        if (ccMessage != null)
        {
            coreMessage.Consumed = true;
        }

        ButtonMessage buttonMessage = coreMessage as ButtonMessage;

        if (buttonMessage != null)
        {
            // Every button message is consumed, but only confirm acts.
            coreMessage.Consumed = true;

            if (buttonMessage.ConfirmClicked)
            {
                OnDone();
                coreMessage.Consumed = true;
            }
        }

        if (!coreMessage.Consumed)
        {
            base.HandleMessage(coreMessage);
        }
    }

    private void SelectRegion(Region region)
    {
        lastSelectedRegion = region;
        UpdateMovementFlood();
    }

    private void UpdateMovementFlood()
    {
        // Everything is cleared and redrawn. The selection is drawn last, so its colours are the
        // last ones set on that region.
        mapFlood.ClearAllRegionFloods();
        mapFlood.ClearArrowPath(null);
        // Removes labels from the front until the list is empty, destroying each one.
        while (regionLabels.Count > 0)
        {
            GameObject regLab = regionLabels[0];
            regionLabels.RemoveAt(0);
            Destroy(regLab);
        }
        SetSpawnFloods();

        SetRegionLabels();
        SetSelectedRegion(lastSelectedRegion);
    }

    private void SetSpawnFloods()
    {
        List<Region> startingZones = gameModel.AllDeploymentZones;

        for (int i = 0; i < startingZones.Count; ++i)
        {
            Region r = startingZones[i];
            if (r == null)
                continue;

            List<Region> regions = new List<Region>();
            regions.Add(r);
            // A zone with no applicable army index gets no flood or path.
            var armyIndexes = GolemUtils.ConvertFromBitfield(r.DeploymentData.applicableArmyIdx);
            if (armyIndexes.Length < 1)
            {
                continue;
            }

            Color hlColor = Color.white;
            // A zone shared by several armies stays white, and a zone for one army takes that
            // army's colour: 0.4 alpha for the fill and full alpha for the path.
            if (armyIndexes.Length==1)
            {
                var army = gameModel.GetArmyByIndex(armyIndexes[0]);
                hlColor = army.ArmyColor;
            }
            hlColor.a = 0.4f;
            mapFlood.SetFloodColor(r, hlColor, hlColor);
            hlColor.a = 1f;
            mapFlood.ConstructMovementLinePath(regions, hlColor);
        }
    }

    private void SetPlayerNameLabels()
    {
        while (playerNameLabels.Count > 0)
        {
            var labl = playerNameLabels[0];
            playerNameLabels.RemoveAt(0);
            Destroy(labl);
        }

        for (int i = 0; i < gameModel.Armies.Count; ++i)
        {
            Army a = gameModel.Armies[i];
            // No label is made for the world army or for the local participant's army.
            if (a == gameModel.WorldArmy || a == gameModel.participant.Army)
            {
                continue;
            }

            SetPlayerNameLabel(a);
        }
    }

    private void SetPlayerNameLabel(Army army)
    {
        float xAverage = 0f;
        float yAverage = 0f;
        float numRegions = 0;
        Region firstRegion = null;
        List<Region> startingZones = gameModel.AllDeploymentZones;

        for (int i = 0; i < startingZones.Count; ++i)
        {
            Region r = startingZones[i];
            if (r == null)
                continue;

            if (r.IsDeploymentZoneForArmy(army.PlayerNumber) == false)
                continue;

            // The sigil goes at the first matching zone in AllDeploymentZones order.
            if (firstRegion == null)
            {
                firstRegion = r;
            }

            xAverage += r.worldPos.x;
            yAverage += r.worldPos.z;
            ++numRegions;
        }

        // An army with no deployment zone only logs an error and gets no sigil.
        if (firstRegion == null)
        {
            log.Error("Army " + army.ArmyName + " has no deployment zones!");
            return;
        }

        GameObject newObj = Instantiate(RegionSigilPrefab) as GameObject;
        playerNameLabels.Add(newObj);
        // The sigil is put on layer 0, while the flood is on the ARUI layer.
        int index = 0;
        newObj.layer = index;

        Transform trans = newObj.transform;
        Vector3 tempVec = firstRegion.worldPos;
        // Height 5 keeps the sigil above the board at the zone's x and z.
        tempVec.y = 5f;
        trans.position = tempVec;
        MapIcon mapIcon = newObj.GetComponent<MapIcon>();
        mapIcon.SetData(army);
    }

    private void SetRegionLabels()
    {
        for (int j = 0; j < gameModel.activeMap.mapTiles.Count; ++j)
        {
            Tile t = gameModel.activeMap.mapTiles[j];
            // Each tile is labelled through its region at local point (0, 2); tiles with no region
            // there get no label.
            Region r = t.getRegionFromLocalPoint(0, 2);

            if (r == null)
                continue;

            SetRegionLabel(r);
        }
    }

    private void SetRegionLabel(Region region)
    {
        if (region == null)
            return;

        List<Region> regions = new List<Region>();
        regions.Add(region);
        // A white path outlines each labelled region.
        mapFlood.ConstructMovementLinePath(regions, Color.white);

        Tile nameTile = region.parentTile;
        string indexString = nameTile.tileRef.setID;
        string idString = nameTile.tileRef.id;

        GameObject newObj = Instantiate(RegionLabelPrefab) as GameObject;

        regionLabels.Add(newObj);

        Transform regLabTrans = newObj.transform;
        // The label is parented to the region, offset by 50 on x and z, and turned 90 degrees on x
        // to lie flat.
        regLabTrans.parent = region.GameRep.thisTransform;
        regLabTrans.localPosition = new Vector3(50f, 2f, 50f);
        regLabTrans.localRotation = Quaternion.Euler(90f, 0f, 0f);
        regLabTrans.localScale = Vector3.one;

        TextMesh regionLabel = newObj.GetComponent<TextMesh>();
        // The id comes first and the set second. For example, id "7" and setID "2" give "7-2".
        regionLabel.text = string.Format("{0}-{1}", idString, indexString);

    }

    private void SetSelectedRegion(Region region)
    {
        if (region == null)
            return;

        List<Region> regions = new List<Region>();
        regions.Add(region);
        mapFlood.ConstructMovementLinePath(regions, highlightColor);
        mapFlood.SetFloodColor(region, highlightColor, highlightColor);
    }

    private bool IsValidRegion(Region region)
    {
        if (region == null || region.CurrentTerrainType == TerrainType.TerrainType_Invalid)
            return false;

        return true;
    }

    public void OnBack()
    {
        log.Error("Can't back out now, chummer!");
    }

    public void OnDone()
    {
        Pool();

        // Pooling happens before the army deployment module is initialized.
        gameModel.armyDeploymentModule.Initialize();
    }

    private void ShowHideMapIcons(bool shouldShow)
    {
        Map map = gameModel.activeMap;
        // Every grid cell is visited, and empty cells are skipped.
        for (int x = 0; x < map.mapWidth; ++x)
        {
            for (int y = 0; y < map.mapDepth; ++y)
            {
                Region r = map.GetRegionFromIndex(x, y);
                if (r != null)
                {
                    r.GameRep.ShowMapIcon(shouldShow);
                }
            }
        }
    }

    protected override void OnPooled()
    {
        // The check covers pooling before SetData, when no camera manager has been stored yet.
        if (focusCameraManager != null)
        {
            focusCameraManager.SetFixedTopDownMap(this, false, false);
            focusCameraManager.UnregisterModule(this);
        }

        while (regionLabels.Count > 0)
        {
            GameObject regLab = regionLabels[0];
            regionLabels.RemoveAt(0);
            Destroy(regLab);
        }

        while (playerNameLabels.Count > 0)
        {
            var labl = playerNameLabels[0];
            playerNameLabels.RemoveAt(0);
            Destroy(labl);
        }

        ShowHideMapIcons(false);

        // The HUD is restored: the call-to-action stays hidden and the player info bar is shown
        // again.
        if (callToActionWidget!=null)
        {
            callToActionWidget.Hide();
        }
        if (playerInfoBarWidget!=null)
        {
            playerInfoBarWidget.Show();
        }

        if (mapFlood != null)
        {
            // With no model, the flood is only logged and the reference is kept.
            if (gameModel!=null)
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

}
