/*
 * Builds the networked match state: the map and its tiles and regions, the world army, the player
 * armies, their alliances and deployment order, and then the first upkeep of the game. Each RPC
 * method applies its change only when the sender is the host player; otherwise it forwards the
 * same call to the server. The server applies it, logs it and rebroadcasts it buffered to the
 * other peers. Map building runs CreateMap, then CreateTile per tile, CreateRegion per cell,
 * FinalizeRegionIndexes and SetupSpawnLocationsAndMana, with tile and region work queued through
 * ContentManager buffered processes. SetupSpawnLocationsAndMana ends by calling InitializeGame
 * when IsGameInitialized is true, and InitializeGame starts the InitialUpkeep coroutine.
 */
using ActionEngine;
using CielaSpike;
using fastJSON;
using GolemArcana;
using ZENVORIA.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using UnityEngine;

public partial class GameModel : MonoBehaviour
{
    // Methods

    private void InitializeGame()
    {
        // Guard so a second call does nothing once gameInitializedDone is true; this flag is not
        // set anywhere in this method.
        if (gameInitializedDone)
        {
            return;
        }
        // FinishGameInit runs before the enemy lists are built, so every army and alliance it sets
        // up is in place for the loops below.
        this.FinishGameInit();
        // Each alliance marks as enemies all armies that are not its allies, skipping the world
        // army. With alliances A{army1} and B{army2}, A gains army2 and B gains army1.
        for (int i = 0; i < this.alliances.Count; i++)
        {
            for (int j = 0; j < this.armies.Count; j++)
            {
                if (!this.alliances[i].IsAlly(this.armies[j].GUID) && this.armies[j].GUID != this.WorldArmy.GUID)
                {
                    this.alliances[i].AddToEnemies(this.armies[j]);
                }
            }
        }
        // Initiative, phase count and per-phase AP come after the alliance setup, and per-phase AP
        // is computed only after every golem is set up below.
        this.DetermineArmyInitiative();
        this.CalculateNumberOfPhases();
        for (int i = 0; i < this.armies.Count; i++)
        {
            // A dummy golem, when present, is marked deployed before its SetupGolem call.
            Golem dummyGolem = this.armies[i].DummyGolem;
            if (dummyGolem != null)
            {
                dummyGolem.MyDeploymentState = DeploymentState.DeploymentState_Deployed;
                dummyGolem.SetupGolem();
            }
            // Every army is told about every other army, never about itself, so with N armies
            // there are N*(N-1) EnemyArmyInitialized calls.
            for (int j = 0; j < this.armies.Count; j++)
            {
                if (i == j)
                {
                    continue;
                }
                this.armies[i].EnemyArmyInitialized(this.armies[j]);
            }
            this.armies[i].ForEachGolem((Golem g) => {
                g.SetupGolem();
            });
        }
        this.CalculateAPPerPhase();
        // AP is reset for CurrentPhase only after CalculateAPPerPhase has filled in the per-phase
        // values.
        this.ResetAllArmyAPForPhase(CurrentPhase);
        
        //populate capture locations
        if (this.AllCaptureLocations.Count < 1 && this.activeScenario.captureLocations != null && this.activeScenario.captureLocations.Length > 0)
        {
            for (int ir = 0; ir < this.activeScenario.captureLocations.Length; ir++)
            {
                CaptureZone captureZone = this.activeScenario.captureLocations[ir];
                Region regionFromIndex = this.GetRegion(captureZone.position.x, captureZone.position.y, false);
                if (regionFromIndex != null)
                {
                    regionFromIndex.SetAsCaptureZone(captureZone);
                    if (!this.AllCaptureLocations.Contains(regionFromIndex))
                    {
                        this.AllCaptureLocations.Add(regionFromIndex);
                    }
                }
            }
        }

        // The initial upkeep runs as a coroutine because each army's upkeep action yields until it
        // completes.
        this.StartCoroutine(this.InitialUpkeep());
    }

    IEnumerator InitialUpkeep()
    {
        // abilityActive stays true for the whole upkeep pass; it is not cleared in this method.
        abilityActive = true;

        // One PerformUpkeep instance, with its begin-turn step skipped, is reused for every army's
        // invocation.
        var upkeep = new PerformUpkeep();
        upkeep.skipBeginTurn = true;

        // CurrentArmyOrder is the position in armyOrder, and CurrentArmy is the army GUID stored
        // at that position. Both are set before each invocation so the action sees the army it is
        // working on.
        for (int ArmyIndex = 0; ArmyIndex < armyOrder.Count; ArmyIndex++)
        {
            CurrentArmyOrder = ArmyIndex;
            CurrentArmy = armyOrder[CurrentArmyOrder];

            var invocation = new ActionInvocation(environment, upkeep);
            // Yielding on Run makes the armies' upkeeps strictly sequential: army 0 finishes
            // before army 1 starts.
            yield return invocation.Run();
        }

        // Both values are reset to -1 after the pass so that no army remains current.
        CurrentArmyOrder = CurrentArmy = -1;

        // The handshake reports this peer's own GUID once every army has had its upkeep.
        HandshakeInitializeGameDone(Network.player.guid);
    }

    private void FinishUIInitialization(bool setPlayerData)
    {
        //Create the top left UI to play the game
        HUDBranch hudBranch = null;
        // The HUD is built only when the UI root is a GameRoot that has a HUD screen branch;
        // either one missing gets a single error log.
        var gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        if (gameRoot != null)
        {
            hudBranch = gameRoot.GetHudScreenBranch();
            if (hudBranch != null)
            {
                hudBranch.CreateOptionsTray();
                // The player info bar is filled from the current army only when setPlayerData is
                // requested.
                if (setPlayerData)
                {
                    hudBranch.PlayerInfoBarWidget.SetData(GetArmy(CurrentArmy));
                    hudBranch.PlayerInfoBarWidget.Show();
                }

                hudBranch.CreateGameSuperViewModule();
                hudBranch.gameSuperViewModule.EnableOverviewButton(true);

                // The overview module receives the full armies list, which includes the world army
                // once CreateMap has inserted it.
                hudBranch.gameSuperViewModule.SetData(armies);
            }
        }
        if (gameRoot == null || hudBranch == null)
        {
            log.Error("Could not create options tray");
        }

        // The debug trigger strings are cleared whether or not the HUD could be built.
        DebugModule._debugModule.triggerExecutionStrings.Clear();
    }

    [RPC]
    public void SetDeploymentOrder(int deploymentOrderValue, string sendingPlayer)
    {
        // Both the host and the server apply the order. The server then relays it buffered, with
        // its own GUID as sender, so peers that join later replay it. A non-host caller only
        // forwards the request to the server.
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            // ArmyOrderSet is cleared before sorting and set again by each sort method. An invalid
            // value reaches the default branch and leaves it false.
            this.ArmyOrderSet = false;
            DeploymentOrder deploymentOrder = (DeploymentOrder)deploymentOrderValue;
            switch(deploymentOrder)
            {
                case DeploymentOrder.DeploymentOrder_APV:
                    this.SortArmiesByAPV();
                    break;
                case DeploymentOrder.DeploymentOrder_PlayerOrder:
                    this.SortArmiesByPlayerOrder();
                    break;
                case DeploymentOrder.DeploymentOrder_Random:
                    this.SortArmiesRandomly();
                    break;
                default:
                    log.Error("SetDeploymentOrder recieved an invalid value: " + deploymentOrder);
                    break;
            }

            if (UnityEngine.Network.isServer)
            {
                serverLog.Info(string.Format("SetDeploymentOrder,{0}", deploymentOrderValue));
                this.thisNetworkView.RPC("SetDeploymentOrder", RPCMode.OthersBuffered,
                        new object[] { deploymentOrderValue, UnityEngine.Network.player.guid });
            }
        }
        else
        {
            this.thisNetworkView.RPC("SetDeploymentOrder", RPCMode.Server,
                new object[] { deploymentOrderValue, ServerManager.hostPlayer });
        }
    }

    /// <summary>
    /// armyOrder ends up holding army GUIDs. CurrentDeployingArmy is an index into armyOrder, not a
    /// GUID.
    /// </summary>
    private void SortArmiesByAPV()
    {
        // sort armies on APV	
        List<Army> tempArmyList = new List<Army>(armies);
        // The world army always sorts first. The rest sort by total APV in descending order
        // because b is compared to a; APVs of 30 and 45 give the 45 army first.
        tempArmyList.Sort(new Comparison<Army>((Army a, Army b) => {
            if (a.GUID == WorldArmy.GUID) return -1;
            if (b.GUID == WorldArmy.GUID) return 1;
            return b.getArmyTotalAPV().CompareTo(a.getArmyTotalAPV());
        }));

        // A new list replaces armyOrder, so no entries survive from an earlier sort.
        armyOrder = new List<int>();
        for (int i = 0; i < tempArmyList.Count; ++i)
        {
            armyOrder.Add(tempArmyList[i].GUID);
        }

        //assign CurrentDeployingArmy to the first army which isnt the world
        for (int i = 0; i < armyOrder.Count; ++i)
        {
            // With the world army at position 0, this loop normally sets CurrentDeployingArmy to
            // 1.
            var army = GetArmy(armyOrder[i]);
            if (army != WorldArmy)
            {
                CurrentDeployingArmy = i;
                break;
            }
        }

        this.ArmyOrderSet = true;
    }

    private void SortArmiesByPlayerOrder()
    {
        // sort armies by player number
        List<Army> tempArmyList = new List<Army>(armies);
        // The world army sorts first, and the other armies follow in ascending PlayerNumber order.
        // An army compared with itself returns 0.
        tempArmyList.Sort(new Comparison<Army>((Army a, Army b) => {
            if (a.GUID == WorldArmy.GUID) return -1;
            if (b.GUID == WorldArmy.GUID) return 1;
            if (a == b) return 0;
            return a.PlayerNumber.CompareTo(b.PlayerNumber);
        }));

        armyOrder = new List<int>();
        for (int i = 0; i < tempArmyList.Count; ++i)
        {
            armyOrder.Add(tempArmyList[i].GUID);
        }

        //assign CurrentDeployingArmy to the first army which isnt the world
        for (int i = 0; i < armyOrder.Count; ++i)
        {
            var army = GetArmy(armyOrder[i]);
            if (army != WorldArmy)
            {
                CurrentDeployingArmy = i;
                break;
            }
        }

        ArmyOrderSet = true;
    }

    private void SortArmiesRandomly()
    {
        // The world army is removed from the pool and added first. The other armies are then drawn
        // from the pool one at a time.
        List<Army> tempArmyList = new List<Army>(armies);
        armyOrder = new List<int>();
        //First deploy the world army
        tempArmyList.Remove(WorldArmy);
        armyOrder.Add(WorldArmy.GUID);
        while (tempArmyList.Count > 0)
        {
            //randomly select from the available armies
            int randomIdx = UnityEngine.Random.Range(0, tempArmyList.Count);
            Army army = tempArmyList[randomIdx];
            tempArmyList.Remove(army);
            armyOrder.Add(army.GUID);
        }
        //assign CurrentDeployingArmy to the first army which isnt the world
        for (int i = 0; i < armyOrder.Count; ++i)
        {
            var army = GetArmy(armyOrder[i]);
            if (army != WorldArmy)
            {
                CurrentDeployingArmy = i;
                break;
            }
        }

        ArmyOrderSet = true;
    }

    [RPC]
    public void DeployNextArmy(int sentArmyIdx, string sendingPlayer)
    {
        // Sender handling follows SetDeploymentOrder: the host or server applies the change, the
        // server relays it buffered, and other callers forward it to the server.
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            // The index advances only when the message names the army that is currently deploying.
            // If CurrentDeployingArmy is 1 and two messages both carry 1, it moves to 2 once and
            // the second message is ignored.
            if (sentArmyIdx == CurrentDeployingArmy)
                CurrentDeployingArmy++;

            if (UnityEngine.Network.isServer)
            {
                serverLog.Info(string.Format("DeployNextArmy,{0}", sentArmyIdx));
                this.thisNetworkView.RPC("DeployNextArmy", RPCMode.OthersBuffered,
                        new object[] { sentArmyIdx, UnityEngine.Network.player.guid });
            }
        }
        else
        {
            this.thisNetworkView.RPC("DeployNextArmy", RPCMode.Server,
                new object[] { sentArmyIdx, ServerManager.hostPlayer });
        }
    }

    [RPC]
    public void CreateMap(string mapReferenceJSON, int mapArmyId, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            // The map reference arrives as JSON text, is parsed into a Hashtable and then
            // converted to a MapReference. The active map is reset before the new reference is
            // assigned.
            MapReference mapReference = JSONInterpreter_Structs.InterpretMapReference((Hashtable)JSON.Parse(mapReferenceJSON));
            this.activeMap.Reset();
            this.activeMap.mapRef = mapReference;
            // A map with no tiles stops here. The world army is not created, and nothing is
            // relayed to other peers.
            if (mapReference.mapLayout.Length < 1)
            {
                log.Error("MapReference contains no tiles! " + this.activeScenario.uiRep.name);
                return;
            }
            // The world army takes the supplied id, has no facing and is given its own alliance
            // -1. Inserting it at index 0 makes it the first army, and BeginCreateArmy depends on
            // that when it numbers player armies from armies.Count - 1.
            this.worldArmy = new Army(mapArmyId, "worldPlayer", -1, null, GameFacing.GameFacing_None);
            this.worldArmy.Username = worldArmy.ArmyName = "World";
            this.worldArmy.SetAlliance(new Alliance(-1));
            armies.Insert(0, this.worldArmy);

            // Only the server allocates GUIDs and drives the creation RPCs. Clients build the same
            // objects from the buffered messages.
            if (UnityEngine.Network.isServer)
            {
                serverLog.Info(string.Format("CreateMap,{0}", mapArmyId));
                this.thisNetworkView.RPC("CreateMap", RPCMode.OthersBuffered,
                    new object[] { mapReferenceJSON, mapArmyId, UnityEngine.Network.player.guid });

                // The region at (-999, -999) is created with addToMap 0, so it becomes
                // activeMap.invalidRegion instead of taking a map cell.
                int invalidRegionGuid = ServerManager.GetNextUniqueID();
                CreateInvalidRegion(-999, -999, invalidRegionGuid, 0, UnityEngine.Network.player.guid);

                for (int i = 0; i < mapReference.mapLayout.Length; ++i)
                {
                    TileInstance instance = mapReference.mapLayout[i];
                    int tileGuid = ServerManager.GetNextUniqueID();

                    // Only the final tile in the layout carries isLastTile = 1. That flag later
                    // triggers region finalization and spawn setup once that tile has loaded.
                    int isLastTile = (i == mapReference.mapLayout.Length - 1) ? 1 : 0;
                    CreateTile(tileGuid, instance.tileName, 
                        (int)instance.tileOrientation, instance.tilePos.x, instance.tilePos.y, isLastTile, 
                        UnityEngine.Network.player.guid);
                }
            }

            // The loop collects distinct spawn army indexes and stops after a third is found. A
            // count of exactly 2 therefore means the map has exactly two spawning armies.
            List<int> distinctArmyIndexes = new List<int>(3);
            for (int i = 0; i < mapReference.spawnLocations.Length; ++i)
            {
                int armyIdx = mapReference.spawnLocations[i].applicableArmyIdx;
                if (!distinctArmyIndexes.Contains(armyIdx))
                {
                    distinctArmyIndexes.Add(armyIdx);
                    if (distinctArmyIndexes.Count > 2)
                        break;
                }
            }

            // The rotation is 0 unless the two-army case below picks another value.
            DefaultTwoPlayerRotations = 0;

            //If theres two and only two army spawn locations where they arent adjecent
            // offset it so that they ARE adjecent
            if (distinctArmyIndexes.Count == 2)
            {
                Vector3[] sums = { Vector3.zero, Vector3.zero };
                int[] counts = { 0, 0 };
                // int.MaxValue marks an empty slot. The first two distinct army indexes claim
                // slots 0 and 1 in the order they appear.
                int[] lastSeenArmyIdx = { int.MaxValue, int.MaxValue };

                foreach (DeploymentLocation spawnLocation in mapReference.spawnLocations)
                {
                    int armyIdx = spawnLocation.applicableArmyIdx;
                    int setIdx = 0;

                    if (lastSeenArmyIdx[0] == armyIdx)
                        setIdx = 0;
                    else if (lastSeenArmyIdx[1] == armyIdx)
                        setIdx = 1;
                    else
                    {
                        for (int j = 0; j < 2; ++j)
                        {
                            if (lastSeenArmyIdx[j] == int.MaxValue)
                            {
                                lastSeenArmyIdx[j] = armyIdx;
                                setIdx = j;
                                break;
                            }
                        }
                    }

                    // Each spawn position is added to its army's slot so the centroid can be taken
                    // below. Because only two distinct armies exist here, every location lands in
                    // one of the two slots.
                    sums[setIdx] += (Vector3)spawnLocation.position;
                    counts[setIdx]++;
                }

                // Dividing each sum by its count gives each army's centroid; both counts are at
                // least 1 in this branch.
                sums[0] = sums[0] * (1.0f / counts[0]);
                sums[1] = sums[1] * (1.0f / counts[1]);

                // The delta points from army 1's centroid to army 0's, and its larger horizontal
                // component decides the rotation. Centroids (2,0,8) and (3,0,1) give delta
                // (-1,0,7); 7 > 1 and z > 0, so the result is 1.
                Vector3 delta = sums[0] - sums[1];

                float absX = Mathf.Abs(delta.x);
                float absZ = Mathf.Abs(delta.z);

                if (absZ > absX)
                {
                    if (delta.z > 0)
                    {
                        //upper right, lower left
                        DefaultTwoPlayerRotations = 1; 
                    }
                    else
                    {
                        //lower right, upper left
                        DefaultTwoPlayerRotations = 2;
                    }
                }
                else
                {
                    if (delta.x > 0)
                    {
                        //lower right, upper left
                        DefaultTwoPlayerRotations = 3;
                    }
                    else
                    {
                        //upper right, lower left
                        DefaultTwoPlayerRotations = 0;
                    }
                }
            }

        }
        else
        {
            this.thisNetworkView.RPC("CreateMap", RPCMode.Server,
                new object[] { mapReferenceJSON, mapArmyId, ServerManager.hostPlayer });
        }
    }
    /// <summary>
    /// Set by CreateMap to a value from 0 to 3 and added into the default facing computed in
    /// BeginCreateArmy.
    /// </summary>
    public int DefaultTwoPlayerRotations { get; private set; }

    [RPC]
    void CreateTile(int tileId, string tileInstanceJSON, int tileOrientation, int xPos, int yPos, int lastTile, string sendingPlayer)
    {
        // Sender handling follows the same host, server and forward pattern as the other RPCs
        // here.
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (UnityEngine.Network.isServer)
            {
                serverLog.Info(string.Format("CreateTile,{0},{1},{2},{3}", 
                    tileId, tileOrientation, xPos, yPos));
                this.thisNetworkView.RPC("CreateTile", RPCMode.OthersBuffered,
                    new object[] { tileId, tileInstanceJSON, tileOrientation, xPos, yPos, lastTile, UnityEngine.Network.player.guid });
            }

            // The tile build is queued as a buffered process. The arguments passed after the
            // lambda are read back by position from CurrentBufferedProcess.args, so their order
            // must match the indexes 0 to 5 used below.
            LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(() => 
            {
                var buffer = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;
                int _tileId = (int)buffer.args[0];
                string _tileInstanceJSON = (string)buffer.args[1];
                int _tileOrientation = (int)buffer.args[2];
                int _xPos = (int)buffer.args[3];
                int _yPos = (int)buffer.args[4];
                int _lastTile = (int)buffer.args[5];

                //Load the tileRef to figure out the assetbundle
                //reverse lookup the name for the tileref for the instance
                string tileReferenceUrl = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName(_tileInstanceJSON);
                // The tile reference JSON is loaded first because the asset bundle name is derived
                // from its set name and set id.
                LazySingletonBehavior<ContentManager>.Instance.LoadContentAsync(tileReferenceUrl,
                    (url, bytes) => {
                        TileInstance instance = default(TileInstance);
                        instance.tileName = _tileInstanceJSON;
                        instance.tileOrientation = _tileOrientation;
                        instance.tilePos = new GridPoint(_xPos, _yPos);
                        instance.tileRef = JSONInterpreter_Structs.InterpretTileReference((Hashtable)JSON.Parse(Encoding.UTF8.GetString(bytes)));

                        // The bundle key is "{setName}_{setID}" in lower case; set "Forest" with
                        // id 2 gives "forest_2", which is then resolved to a bundle URL.
                        string assetBundleUrl = string.Format("{0}_{1}", instance.tileRef.setName, instance.tileRef.setID).ToLowerInvariant();
                        assetBundleUrl = LazySingletonBehavior<ContentManager>.Instance.GetAssetBundleByName(assetBundleUrl);
                        //we need to load the asset bundle for the tileref
                        LazySingletonBehavior<ContentManager>.Instance.LoadAssetbundleAsync(
                            assetBundleUrl,
                            (bundleUrl, bundle) => {
                                //Load the correct material from the asset bundle for the specific tile
                                Material tileMat = ContentManager.LoadTileMaterial(instance.tileRef, bundle);
                                // A missing material is only logged, and the tile is still created
                                // with a null material.
                                if (tileMat == null)
                                {
                                    log.Error("Couldnt load material for Tile " + instance.tileName);
                                }

                                GameObject tileObj = (GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/Tiles/TileBase"));
                                Tile tileInstance = tileObj.GetComponent<Tile>();

                                tileInstance.GUID = _tileId;
                                tileInstance.SetTileInstance(instance, tileMat);

                                // Only the server creates regions. It walks x in the outer loop
                                // and z in the inner loop, so regionIdx counts 0 to width*depth-1
                                // in that order. CreateRegion uses this same index to pick
                                // tile.tileRef.regions[idx].
                                this.activeMap.AddTileToMap(tileInstance, true);
                                if (UnityEngine.Network.isServer)
                                {
                                    int regionIdx = 0;
                                    for (int xCoord = 0; xCoord < instance.tileRef.width; ++xCoord)
                                    {
                                        for (int zCoord = 0; zCoord < instance.tileRef.depth; ++zCoord)
                                        {
                                            int regionGuid = ServerManager.GetNextUniqueID();
                                            CreateRegion(_tileId, regionGuid, regionIdx, xCoord, zCoord,
                                                UnityEngine.Network.player.guid);

                                            ++regionIdx;
                                        }
                                    }

                                    // Region finalization and spawn setup are sent only after the
                                    // last tile's regions have been queued.
                                    if (_lastTile == 1)
                                    {
                                        FinalizeRegionIndexes(UnityEngine.Network.player.guid);
                                        SetupSpawnLocationsAndMana(UnityEngine.Network.player.guid);
                                    }
                                }
                                // The buffered process is finished only inside the innermost
                                // bundle callback, after the tile is on the map and its regions
                                // have been requested.
                                LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                            }, true
                        );

                    }, null, true
                );
            }
            ,tileId, tileInstanceJSON, tileOrientation, xPos, yPos, lastTile, sendingPlayer);
        }
        else
        {
            this.thisNetworkView.RPC("CreateTile", RPCMode.Server,
                new object[] { tileId, tileInstanceJSON, tileOrientation, xPos, yPos, lastTile, ServerManager.hostPlayer });
        }
    }

    [RPC]
    void CreateRegion(int tileId, int regionId, int idx, int xCoord, int zCoord, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (UnityEngine.Network.isServer)
            {
                serverLog.Info(string.Format("CreateRegion,{0},{1},{2},{3},{4}", 
                    tileId, regionId, idx, xCoord, zCoord));
                this.thisNetworkView.RPC("CreateRegion", RPCMode.OthersBuffered,
                    new object[] { tileId, regionId, idx, xCoord, zCoord, UnityEngine.Network.player.guid });
            }

            // Only tileId, regionId and idx are read back from the buffered args; xCoord and
            // zCoord are passed along but not used here.
            LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(() =>
            {
                var buffer = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;
                int _tileId = (int)buffer.args[0];
                int _regionId = (int)buffer.args[1];
                int _idx = (int)buffer.args[2];

                Tile tile = activeMap.GetTile(_tileId);

                // If the tile is not on the map, this logs an error and returns without building
                // the region.
                if (tile == null)
                {
                    log.Error("Tile was null when trying to create region! " + _tileId);
                    return;
                }

                Region region = new Region();
                var regionPrefab = UnityEngine.Resources.Load("Prefabs/Tiles/RegionPrefab");
                UnityEngine.Object regionInstance = UnityEngine.Object.Instantiate(regionPrefab,  Vector3.zero, Quaternion.identity);
                GameObject regionObj = (GameObject)regionInstance;

                RegionRepresentation gameRep = regionObj.GetComponent<RegionRepresentation>();
                region.GameRep = gameRep;

                gameRep.parentActor = region;
                region.parentTile = tile;
                // The region representation is parented to the tile's transform with region scale
                // and identity rotation before the region is initialized. Its local position is
                // set later in FinalizeRegionIndexes.
                gameRep.thisTransform.parent = tile.thisTransform;
                gameRep.thisTransform.localScale = Region.REGION_SCALE;
                gameRep.thisTransform.localRotation = Quaternion.identity;

                //we have to wait until after we set the tile before we can set the position of the region
                region.InitializeInstance(tile.tileRef.regions[_idx], worldArmy, _regionId, this);

                tile.regions.Add(region);
                // Every created region is owned by the world army and is added to the tile's
                // region list.
                this.worldArmy.AddParticipant(region);
                

                LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
            }, tileId, regionId, idx, xCoord, zCoord, sendingPlayer);
        }
        else
        {
            this.thisNetworkView.RPC("CreateRegion", RPCMode.Server,
                new object[] { tileId, regionId, idx, xCoord, zCoord, ServerManager.hostPlayer });
        }
    }

    [RPC]
    void CreateInvalidRegion(int x, int z, int uid, int addToMap, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {            
            // Cell indexes are shifted by the map minimum and scaled to 100 units per cell, less
            // 50. For x = 0 with mapMinX = -2, this gives (-2)*100 - 50 = -250.
            Vector3 pos = new Vector3((float)(x + activeMap.mapMinX) * 100.0f - 50.0f, 
                0, 
                (float)(z + activeMap.mapMinZ) * 100.0f - 50.0f);
            GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(this.activeMap.defaultRegionPrefab, pos, Quaternion.identity);
            RegionRepresentation rep = gameObject.GetComponent<RegionRepresentation>();
            Region region = new Region();
            region.GameRep = rep;
            rep.parentActor = region;
            region.parentTile = null;
            rep.thisTransform.parent = activeMap.thisTransform;
            rep.thisTransform.localScale = Region.REGION_SCALE;
            region.InitializeInstance(this.activeMap.defaultRegionReference, WorldArmy, uid, this);

            GridPoint worldPos = activeMap.convertRegionIndexToWorldPoint(x, z);
            GridPoint mapPos = new GridPoint(x, z);
            region.setPosition(worldPos, mapPos);

            //Disable any components on our instance which can move golems or do anything
            Collider[] mapColliders = rep.gameObject.GetComponentsInChildren<Collider>();
            for (int i = 0; i < mapColliders.Length; ++i)
            {
                Collider col = mapColliders[i];
                if (col is BoxCollider)
                {
                    col.enabled = false;
                }
            }

            
            // With addToMap 1 the region fills a map cell. With any other value it becomes the
            // single activeMap.invalidRegion.
            if (addToMap == 1)
            {
                activeMap.SetRegionIndexes(x, z, region);
            }
            else
            {
                activeMap.invalidRegion = region;
            }

            // Unlike the other creation RPCs, this one builds the region immediately instead of
            // through a buffered process, and relays it afterwards.
            if (UnityEngine.Network.isServer)
            {
                serverLog.Info(string.Format("CreateInvalidRegion,{0},{1},{2},{3}", 
                    x, z, uid, addToMap));
                this.thisNetworkView.RPC("CreateInvalidRegion", RPCMode.OthersBuffered,
                    new object[] { x, z, uid, addToMap, UnityEngine.Network.player.guid });
            }
        }
        else
        {
            this.thisNetworkView.RPC("CreateInvalidRegion", RPCMode.Server,
                new object[] { x, z, uid, addToMap, ServerManager.hostPlayer });
        }
    }

    [RPC]
    void FinalizeRegionIndexes(string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            // The work is queued behind the tile and region processes already buffered, so it runs
            // after those earlier steps rather than at the moment the RPC arrives.
            LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(() =>
            {
                // The region lookup array is rebuilt at the full map size before any region is
                // stored into it.
                activeMap.RefreshMapRegionArray(activeMap.mapWidth, activeMap.mapDepth);
                //set our idx into the array for easier lookup
                for (int ti = 0; ti < activeMap.mapTiles.Count; ++ti)
                {
                    Tile tile = activeMap.mapTiles[ti];

                    for (int xCoord = 0; xCoord < tile.tileRef.width; ++xCoord)
                    {
                        for (int zCoord = 0; zCoord < tile.tileRef.depth; ++zCoord)
                        {
                            GridPoint worldPos = tile.convertTilePointToWorld(xCoord, zCoord);
                            Region region = tile.getRegionFromLocalPoint(xCoord, zCoord);
                            // Each region's local position is 100 units per cell from the tile's
                            // transform offset, at height 1, and is cached on the region.
                            region.GameRep.thisTransform.localPosition = new Vector3(xCoord * 100 + tile.transformOffset.x, 
                                1.0f, 
                                zCoord * 100 + tile.transformOffset.z);
                            region.CachedLocalPosition = region.GameRep.thisTransform.localPosition;
                            // Map indexes are world points shifted by the map minimum. World point
                            // (3,-2) with mapMinX = -1 and mapMinZ = -4 becomes index (4,2).
                            int wX = worldPos.x - activeMap.mapMinX;
                            int wZ = worldPos.y - activeMap.mapMinZ;
                            region.setPosition(worldPos, new GridPoint(wX, wZ)); 

                            activeMap.SetRegionIndexes(wX, wZ, region);
                        }
                    }
                }

                // The server then walks every map cell. Each real region gets a new GUID for every
                // ability slot, and each empty cell is filled by a relayed invalid region with
                // addToMap 1.
                if (UnityEngine.Network.isServer)
                {
                    //update the combat participants
                    for (int i = 0; i < activeMap.mapWidth; ++i)
                    {
                        for (int j = 0; j < activeMap.mapDepth; ++j)
                        {
                            Region region = activeMap.GetRegionFromIndex(i, j);
                            if (region != null)
                            {
                                for (int k = 0; k < region.AbilityCount; ++k)
                                {
                                    int abilityGuid = ServerManager.GetNextUniqueID();
                                    SetCombatParticipantAbilityPID(region.PID, k, abilityGuid,
                                        UnityEngine.Network.player.guid);
                                }
                            }
                            else
                            {
                                int invalidRegionGuid = ServerManager.GetNextUniqueID();
                                CreateInvalidRegion(i, j, invalidRegionGuid, 1, UnityEngine.Network.player.guid);
                            }
                        }
                    }
                }
                LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
            }, null);

            if (UnityEngine.Network.isServer)
            {
                serverLog.Info("FinalizeRegionIndexes");
                this.thisNetworkView.RPC("FinalizeRegionIndexes", RPCMode.OthersBuffered,
                    new object[] { UnityEngine.Network.player.guid });
            }
        }
        else
        {
            this.thisNetworkView.RPC("FinalizeRegionIndexes", RPCMode.Server,
                new object[] { ServerManager.hostPlayer });
        }
    }

    [RPC]
    void SetupSpawnLocationsAndMana(string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(() =>
            {
                // A map without spawn locations is only logged; setup continues with the mana
                // rules.
                if (activeMap.mapRef.spawnLocations.Length > 0)
                {
                    for (int i = 0; i < activeMap.mapRef.spawnLocations.Length; ++i)
                    {
                        DeploymentLocation zone = activeMap.mapRef.spawnLocations[i];
                        Region rFromIdx = activeMap.GetRegionFromIndex(zone.position.x, zone.position.y);
                        // A spawn location becomes a deployment zone only when its cell has a
                        // region whose terrain is not None, Mountains or Void.
                        if (rFromIdx != null && rFromIdx.CurrentTerrainType != TerrainType.TerrainType_None 
                            && rFromIdx.CurrentTerrainType != TerrainType.TerrainType_Mountains 
                            && rFromIdx.CurrentTerrainType != TerrainType.TerrainType_Void)
                        {
                            rFromIdx.SetAsDeploymentZone(true, zone);
                            this.AllDeploymentZones.Add(rFromIdx);
                        }
                    }
                }
                else
                {
                    log.Error("Scenario has no valid spawn locations!");
                }

                //apply any regions that need improved terrain values
                if (this.activeScenario.manaDistributionRules.Length > 0)
                {
                    for (int i = 0; i < this.activeScenario.manaDistributionRules.Length; i++)
                    {
                        ManaDistributionRule rule = this.activeScenario.manaDistributionRules[i];
                        Region regionFromIndex = this.activeMap.GetRegionFromIndex(rule.position.x, rule.position.y);
                        if (regionFromIndex != null)
                        {
                            // Each mana rule is applied to the region at its position; rules
                            // pointing at empty cells are logged as warnings and skipped.
                            regionFromIndex.setManaWell(rule);
                        }
                        else
                        {
                            log.Warn("ManaDistributionRule had invalid region index! [" + rule.position.x + ", " + rule.position.y + "]");
                        }
                    }
                }

                // The map is marked initialized before InitializeGame runs. InitializeGame is
                // called here only when IsGameInitialized already holds.
                activeMap.isInitialized = true;

                if (IsGameInitialized)
                {
                    InitializeGame();
                }

                LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
            }, null);

            if (UnityEngine.Network.isServer)
            {
                serverLog.Info("SetupSpawnLocationsAndMana");
                this.thisNetworkView.RPC("SetupSpawnLocationsAndMana", RPCMode.OthersBuffered,
                    new object[] { UnityEngine.Network.player.guid });
            }
        }
        else
        {
            this.thisNetworkView.RPC("SetupSpawnLocationsAndMana", RPCMode.Server,
                new object[] { ServerManager.hostPlayer });
        }
    }

    [RPC]
    public void BeginCreateArmy(string ownerPlayer, int armyID, int factionID, int allianceID, int golemCount, int knightCount, 
        int ancientOneCount, int totalArmyJSONSize, string stylus, string sendingPlayer, int bannerClip)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            // With the world army already at index 0 from CreateMap, the first player army gets
            // number 0, which indexes both armyMakeupRules and defaultFacings.
            int armyNumber = armies.Count - 1;
            GameFacing facing = activeScenario.armyMakeupRules[armyNumber].preferedFacing;
            if (facing == GameFacing.GameFacing_None)
            {
                // The fallback facing adds the two-player rotation to the default facing and wraps
                // the result into 1 to 4. A default of 2 with rotation 3 gives (2 + 3 - 1) % 4 + 1
                // = 1.
                facing = (GameFacing)(((int)defaultFacings[armyNumber % defaultFacings.Length] + DefaultTwoPlayerRotations - 1) % 4 + 1);
            }
            var army = new Army(armyID, ownerPlayer, armyNumber, stylus, facing);
            armies.Add(army);
            // The army is prepared here to receive a makeup JSON of totalArmyJSONSize.
            army.BeginSetArmyMakeupJSON(totalArmyJSONSize);
            // An existing alliance with this id is reused; otherwise a new one is created. The
            // army joins that alliance's allies and is made an enemy of the world army's team.
            var newAlliance = GetAlliance(allianceID);
            if (newAlliance == null)
                newAlliance = new Alliance(allianceID);

            alliances.Add(newAlliance);
            newAlliance.AddToAllies(army);
            this.WorldArmy.Team.AddToEnemies(army);

            // A faction id of 0 is replaced with the mercenary faction and logged as a warning.
            if (factionID == 0)
            {
                log.Warn("ARMY WAS MISSING FACTION, SETTING VALUE TO MERCS!");
                factionID = (int)Faction.Faction_Mercenary_Kings;
            }

            army.SetFaction((Faction)factionID);
            totalGolemCount += golemCount + 1;
            totalKnightCount += knightCount;
            totalAncientOneCount += ancientOneCount;

            // The name and account id are read from ServerManager.playerData keyed by the owner
            // player, so that entry must already exist.
            army.Username = ServerManager.playerData[ownerPlayer].name;
            army.AccountID = ServerManager.playerData[ownerPlayer].accountId;

            army.BannerClip = (BannerClip)bannerClip;

            if (UnityEngine.Network.isServer)
            {
                log.Debug("GAMEMODEL Creating army for player: " + ownerPlayer + ", current army count: " + armies.Count);
                // The relayed call names ServerManager.hostPlayer as sender rather than this
                // peer's GUID, so receivers pass the host check.
                this.thisNetworkView.RPC("BeginCreateArmy", RPCMode.OthersBuffered,
                    new object[]
                    {
                        ownerPlayer, armyID, factionID, allianceID, golemCount, knightCount, ancientOneCount, totalArmyJSONSize, stylus,
                        ServerManager.hostPlayer, bannerClip
                    });
            }
        }
        else
        {
            this.thisNetworkView.RPC("BeginCreateArmy", RPCMode.Server,
                new object[]
                {
                        ownerPlayer, armyID, factionID, allianceID, golemCount, knightCount, ancientOneCount, totalArmyJSONSize, stylus,
                        ServerManager.hostPlayer, bannerClip
                });
        }
    }
}
