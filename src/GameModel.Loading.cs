/*
 * Restores a saved match into the running GameModel. On the host, LoadGame first sets ActiveModel
 * to this model on every relic, ancient one, golem, knight, ability, movement and carried relic.
 * It then queues ContentManager buffered processes that build tiles from asset bundles, attach
 * golem prefabs, build constructs from a resources prefab, and finally reconnect regions, active
 * constructs and invalid regions before signalling the handshake. Each queued delegate reads its
 * target from CurrentBufferedProcess.args[0] and must call FinishBufferedProcess. FinishLoadGame
 * completes setup afterwards, and CompareArmies gives armies a tie-broken order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Parse;
using System.Security.Cryptography;

using ZENVORIA.Logging;

using GolemArcana;

public partial class GameModel : MonoBehaviour {

    /// <summary>
    /// Pairs a figure number with an oid code and a UI representation; the constructor just copies
    /// the three arguments.
    /// </summary>
    public struct ValkaliMetaData {
        public string figureNumber;
        public int oidCode;
        public UIRep uiRep;

        public ValkaliMetaData(string figureNumber, int oidCode, UIRep uirep) {
            this.figureNumber = figureNumber;
            this.oidCode = oidCode;
            this.uiRep = uirep;
        }

        /// <summary>
        /// Validity rests only on figureNumber, so a default struct (null figure number) is invalid
        /// while a zero oidCode or null uiRep still counts as valid.
        /// </summary>
        public bool IsValid {
            get { return !String.IsNullOrEmpty(figureNumber); }
        }
    }
    
    /// <summary>
    /// Callable as a Unity RPC. A caller whose sendingPlayer differs from ServerManager.hostPlayer
    /// only forwards the call to the server with hostPlayer as the argument, so the server runs the
    /// host branch.
    /// </summary>
    [RPC]
    public void LoadGame(string sendingPlayer) {
        bool isHost = ServerManager.hostPlayer == sendingPlayer;

        if (isHost) {
            // Precondition for the host branch: LoadFromSave must be true, otherwise loading stops
            // here with an exception before anything is queued.
            if (!LoadFromSave) {
                throw new ArgumentNullException("Cannot load saved game with NULl save file");
            }
            
            // load in these tiles first
            foreach(TileSerializer tileSeri in ActiveSaveFile.activeMap.mapTiles) {
                // One buffered process per saved tile; the serializer is passed in args and read
                // back through CurrentBufferedProcess, so the delegate only works while
                // ContentManager is running it as the current process.
                LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
                    (ContentManager.BufferedProcess.ProcessDelegate)delegate () {
                        ContentManager.BufferedProcess bp = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;
                        TileSerializer _tserializer = (TileSerializer)bp.args[0];
                        TileInstance tileInstance = _tserializer.tileInstance;
                        // Builds the bundle key from set name and id, e.g. setName "Core" and
                        // setID 2 give "core_2", which GetAssetBundleByName then maps to the real
                        // bundle name.
                        string bundleName = string.Format("{0}_{1}", tileInstance.tileRef.setName, tileInstance.tileRef.setID).ToLowerInvariant();
                        bundleName = LazySingletonBehavior<ContentManager>.Instance.GetAssetBundleByName(bundleName);
                        LazySingletonBehavior<ContentManager>.Instance.LoadAssetbundleAsync(
                            bundleName,
                            (ContentManager.BundleLoaded)delegate (string bundleUrl, AssetBundle bundle) {
                                // load the material for the tile
                                Material m = ContentManager.LoadTileMaterial(tileInstance.tileRef, bundle);
                                
                                // A missing material only logs an error; no tile object is created
                                // but the process still finishes so later queued work can proceed.
                                if (m != null) {
                                    // create the tile   
                                    GameObject tileGo = Instantiate(Resources.Load("Prefabs/Tiles/TileBase")) as GameObject;
                                    Tile tile = tileGo.GetComponent<Tile>();
                                    tile.Load(_tserializer, m, activeMap);
                                }
                                else {
                                    log.Error("Could not load material for tile " + tileInstance.tileName);
                                }

                                // Called inside the async bundle callback, so this process stays
                                // open until the bundle has loaded and the tile has been handled.
                                LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                            }
                        , true);
                    }
                    , new object[] { tileSeri }
                );
            }

            // Load in all the relevant gameplay objects

            // Load in all relics first
            foreach (Relic r in allRelics.Values) {
                r.ActiveModel = this;
            }

            // Load in all Ancient Ones
            foreach (AncientOne ao in allAncientOnes.Values) {
                ao.ActiveModel = this;
                foreach (Ability ability in ao.Abilities) {
                    ability.ActiveModel = this;
                }
            }

            Type constructType = typeof(Construct);
            List<Construct> allConstructs = new List<Construct>();

            // Do everything for gameplay except load in the gameobjects that constructs require
            // Do regular golems too.  Not constructs
            foreach (Golem golem in allGolems.Values) {

                // Exact type comparison: only objects whose runtime type is exactly Construct are
                // set aside here for separate handling below.
                if (golem.GetType() == constructType) {
                    allConstructs.Add(golem as Construct);
                    continue;
                }
                
                golem.ActiveModel = this;

                foreach (Knight knight in golem.knights) {
                    knight.ActiveModel = this;
                    foreach (Ability ability in knight.Abilities) {
                        ability.ActiveModel = this;
                    }
                }

                foreach (Ability ability in golem.Abilities) {
                    ability.ActiveModel = this;
                }

                if (golem.CarriedRelic != null) {
                    golem.CarriedRelic.ActiveModel = this;
                }

                // Each movement type the golem reports gets its GolemMovement wired to this model
                // as well.
                MovementType[] movementTypes = golem.GetMovementTypes();
                foreach (MovementType mType in movementTypes) {
                    GolemMovement gMovement = golem.GetGolemMovement(mType);
                    gMovement.ActiveModel = this;
                }

                if (golem.ChargeAbility != null) {
                    golem.ChargeAbility.ActiveModel = this;
                }

                if (golem.colossusObliterateAbility != null) {
                    golem.colossusObliterateAbility.ActiveModel = this;
                }

                // Next, send the Golems their gameobjects
                LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
                    delegate () {
                        Golem _golem = (Golem)LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess.args[0];
                        string bundleName = LazySingletonBehavior<ContentManager>.Instance.GetAssetBundleByName(_golem.Prefab);
                        LazySingletonBehavior<ContentManager>.Instance.LoadAssetbundleAsync(
                            bundleName,
                            delegate (string bundleUrl, AssetBundle bundle) {
                                UnityEngine.Object moldClay = ContentManager.LoadGolemPrefab(_golem.Prefab, bundle);
                                
                                if(moldClay != null) {
                                    // The dummy is recognised by reference equality with its
                                    // army's DummyGolem; it gets a " DUMMY" name suffix and its
                                    // representation is switched off.
                                    bool isDummy = _golem == _golem.Army.DummyGolem;
                                    GameObject representationGO = (GameObject) Instantiate(moldClay);
                                    GolemRepresentation golemRep = representationGO.GetComponent<GolemRepresentation>();
                                    golemRep.parentActor = _golem;
                                    golemRep.SetGolem(_golem);
                                    golemRep.name = _golem.Name;
                                    golemRep.golemClass = _golem.golemClass;
                                    _golem.GameRep = golemRep;

                                    // Strips Unity's "(Clone)" suffix and tags the name, e.g.
                                    // "Golem(Clone)" with figure 12 and PID 3 becomes "Golem
                                    // GID:12, PID:3".
                                    representationGO.name = representationGO.name.Replace("(Clone)", string.Empty) + (isDummy ? " DUMMY" : string.Format("  GID:{0}, PID:{1}", _golem.FigureNumber, _golem.PID));

                                    // Runs only after GameRep and the representation's golem links
                                    // are set.
                                    _golem.SetupGolem();

                                    if (isDummy) {
                                        golemRep.SetActive(false);
                                    }

                                    // Player 0 is by default on the left, player 1 is on the right.
                                    Army army = _golem.Army;
                                    // Player 0 faces +x and player 1 faces -x; a null army or any
                                    // other player number keeps the prefab's rotation.
                                    if (army != null && army.PlayerNumber == 0) {
                                        _golem.GameRep.thisTransform.localRotation = Quaternion.LookRotation(new Vector3(1, 0, 0));
                                    } else if (army != null && army.PlayerNumber == 1) {
                                        _golem.GameRep.thisTransform.localRotation = Quaternion.LookRotation(new Vector3(-1, 0, 0));
                                    }

                                    // A deployed golem saved with zero or less health is treated
                                    // as dead: hidden, marked dead and moved to no region. A golem
                                    // that is not deployed keeps its state even at zero health.
                                    if (_golem.CurrentHealth <= 0 && _golem.MyDeploymentState == DeploymentState.DeploymentState_Deployed) {
                                        representationGO.SetActive(false);
                                        _golem.MyDeploymentState = DeploymentState.DeploymentState_Dead;
                                        _golem.MoveToRegion(null, MovementType.MovementType_None, false);
                                    }
                                }else {
                                    log.Error("Could not load prefab for goelm " + _golem.Name);
                                }

                                LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                            }
                        , true);

                    }
                    , new object[] { golem }
                );
            }

            // For constructs: Create gameObjects but dont add Base Prefab
            foreach (Construct construct in allConstructs) {

                construct.ActiveModel = this;

                foreach (Ability ability in construct.Abilities) {
                    ability.ActiveModel = this;
                }

                // Constructs use the shared Resources prefab instead of an asset bundle, so this
                // process finishes synchronously at its end.
                LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
                    delegate () {
                        Construct _construct = (Construct)LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess.args[0];

                        UnityEngine.Object constructBase = Resources.Load("Prefabs/ConstructPrefabs/Construct");
                        GameObject representationGO = (GameObject)Instantiate(constructBase);
                        GolemRepresentation golemRep = representationGO.GetComponent<GolemRepresentation>();
                        golemRep.parentActor = _construct;
                        golemRep.SetGolem(_construct);
                        golemRep.name = _construct.Name;
                        golemRep.golemClass = _construct.golemClass;
                        _construct.GameRep = golemRep;

                        // Finish initializing the Construct
                        representationGO.name = representationGO.name.Replace("(Clone)", string.Empty) + string.Format(" CID:{0}, PID:{1}", _construct.FigureNumber, _construct.PID);
                        _construct.GameRep.CreateFlag(_construct);

                        // Unlike golems, any construct at zero or less health is marked dead
                        // regardless of its deployment state.
                        if (_construct.CurrentHealth <= 0) {
                            representationGO.SetActive(false);
                            _construct.MyDeploymentState = DeploymentState.DeploymentState_Dead;
                            _construct.MoveToRegion(null, MovementType.MovementType_None);
                        }
                        LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                    }
                    , new object[] { construct }
                );
            }

            // Next add all tiles into their respective spot and regions into their respective spot
            LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess(
                delegate () {
                    // Having Golems on the map is important.  Restore their Active Constructs.
                    activeMap.ReconnectRegionsToTiles(ActiveSaveFile.activeMap, this);
                    // Queued after all tile, golem and construct processes. Once regions are
                    // reconnected, each living construct is set as the active construct of its
                    // current location.
                    for (int i = 0; i < allConstructs.Count; i++) {
                        Construct construct = allConstructs[i];
                        if (construct.Alive) {
                            construct.CurrentLocation.SetActiveConstruct(construct);
                        }
                    }
                
                    // recreate the invalid regions for the map            
                    CreateInvalidRegion(-999, -999, ActiveSaveFile.activeMap.invalidTileGUID, 0, Network.player.guid);
                    // The first CreateInvalidRegion call uses -999,-999, type 0 and the map's
                    // invalid tile GUID. The saved grid's two dimensions then bound the scan for
                    // further invalid cells.
                    int goodCount = ActiveSaveFile.activeMap.mapRegionTileIDs.GetLength(0);
                    int otherCount = ActiveSaveFile.activeMap.mapRegionTileIDs.GetLength(1);
                    int tileIndex;

                    for (int i = 0; i < goodCount; i++) {
                        for (int j = 0; j < otherCount; j++) {
                            tileIndex = ActiveSaveFile.activeMap.mapRegionTileIDs[i, j];
                            // Negative ids mark invalid cells and are negated before use, e.g. -7
                            // at [2,3] calls CreateInvalidRegion(2, 3, 7, 1, ...).
                            if (tileIndex < 0) {
                                CreateInvalidRegion(i, j, tileIndex * -1, 1, Network.player.guid);
                            }
                        }
                    }

                    // Signalled only after tiles, regions and active constructs have been
                    // restored.
                    HandshakeInitializeGameDone(Network.player.guid);
                    LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess();
                }
                , new object[] { }
            );

            //Network Views are nice, but in all cases they have slower response time than an RPC.
            if (Network.isServer) {
                // OthersBuffered also delivers the call to clients that connect later; receivers
                // get the server's guid as sendingPlayer and take the host branch when it matches
                // their ServerManager.hostPlayer.
                thisNetworkView.RPC("LoadGame", RPCMode.OthersBuffered, Network.player.guid);
            }
          
        }
        else {
            thisNetworkView.RPC("LoadGame", RPCMode.Server, ServerManager.hostPlayer);
        }
    }

    // Finaklize after all ppl have loaded into the game
    private void FinishLoadGame() {

        // Saved event data is reactivated before the game flags are set and initialization
        // finishes.
        if (ActiveSaveFile.HasEventData) {
            LazySingletonBehavior<GolemEventManager>.Instance.SetEventAsActive(ActiveSaveFile.ActiveEventId, ActiveSaveFile.ActiveScenarioUnlockCode);
        }
        // Clears ServerManager.loadFromSave once the saved data has been consumed.
        ServerManager.loadFromSave = null;

        // All three flags are set before FinishGameInit and the UI initialization run.
        GameStarted = GameInitialized = gameInitializedDone = true;
        FinishGameInit();
        FinishUIInitialization(setPlayerData: true);

        GameRoot _gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        // Throws unless the UI root is a GameRoot.
        if (_gameRoot == null) {
            throw new ApplicationException("FinishLoadGame - GameRoot is NULL");
        }
        _gameRoot.Init();
        GetGameRootHelper.GetGameRoot(_gameRoot).GetHudScreenBranch().HUDModule.Hidden = false;

        // Visits every ordered pair of distinct armies, so n armies give n(n-1) calls, e.g. 3
        // armies give 6.
        for (int i = 0; i < armies.Count; ++i) {
            for (int j = 0; j < armies.Count; ++j) {
                if (i == j) {
                    continue;
                }

                armies[i].EnemyArmyInitialized(armies[j]);
            }
        }

        // The start sound and hiding the loading background come last, after the UI is visible and
        // armies are linked.
        SoundManager.PlaySound(SoundConstants.SFX_SCENARIO_START_00);
        BackgroundManager.HideLoadingBackground();
    }


    /// <summary>
    /// Used to sort armies.  Returnes 1 if a is more important than b
    /// </summary>
    private int CompareArmies(Army a, Army b) {
        // the world should always be last
        if (a.GUID == WorldArmy.GUID) { return -1; }
        // The world-army checks come before everything else, so an army whose GUID matches
        // WorldArmy.GUID gets -1 as a and 1 as b before any other comparison.
        if (b.GUID == WorldArmy.GUID) { return 1; }

        // are they equal?
        if (a == b) {
            // Reference equality; the world-army checks above are done before it.
            return 0;
        }

        // How about we sort on Strength?
        int aStrength = a.GetTotalBuildPoints();
        // Tie-break chain: build points, then golem count, knight count, ancient one count, and
        // finally player number. Example: equal build points of 40 but 3 golems against 2 returns
        // 1.
        int bStrength = b.GetTotalBuildPoints();
        if (aStrength == bStrength) {

            // Next try go by how many Golems
            int aGolems = a.GolemCount();
            int bGolems = b.GolemCount();
            if (aGolems == bGolems) {
                int aKnights = a.GetKnightCount();
                int bKnights = b.GetKnightCount();
                if (aKnights == bKnights) {
                    if (a.GetAncientOnesCount() == b.GetAncientOnesCount()) {
                        return a.PlayerNumber.CompareTo(b.PlayerNumber);
                    }
                    return a.GetAncientOnesCount().CompareTo(b.GetAncientOnesCount());
                }
                return aKnights.CompareTo(bKnights);
            }
            return aGolems.CompareTo(bGolems);
        }
        return aStrength.CompareTo(bStrength);
    }

    public delegate void ShowedFloaties();
}
