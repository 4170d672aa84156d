/*
 * Builds the pieces of a match (armies, golems, knights, relics, ancient ones and constructs) and
 * keeps every peer's copy in step through RPCs that share one relay pattern. A call whose sender
 * is not ServerManager.hostPlayer is forwarded to the server. The server relays it to the others
 * under its own guid, and each peer then applies it locally. Creation work is queued as
 * ContentManager buffered processes that load JSON stats and asset bundles asynchronously and call
 * FinishBufferedProcess when done. Only the server draws IDs from ServerManager.GetNextUniqueID
 * and passes them down, so every peer registers the same PIDs in allGolems, allKnights, allRelics
 * and allAncientOnes, which the lookup helpers at the end read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GolemArcana;
using ZENVORIA.Logging;

public partial class GameModel : MonoBehaviour
{
    #region *** Networking ***

    /// <summary>
    /// Entry point for building one army. Non-host callers only forward the call. On the host
    /// branch the server first relays the makeup JSON and every peer stores it on the Army. Only
    /// the server then walks the makeup and spawns golems, knights, relics and ancient ones through
    /// their own RPCs, so the IDs it draws reach everyone unchanged.
    /// </summary>
    [RPC]
    public void CreateArmy(string ownerPlayer, int armyID, string armyMakeupJSON, string sendingPlayer)
    {
        // The sender check splits relaying from applying. The server relays with
        // Network.player.guid, so a receiving peer applies the call only when that guid equals
        // ServerManager.hostPlayer.
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (Network.isServer)
            {
                // The relay goes out before the server's own processing and before any of the
                // creation RPCs issued further down.
                thisNetworkView.RPC("CreateArmy", RPCMode.Others, ownerPlayer, armyID, armyMakeupJSON, Network.player.guid);
            }

            // GetArmy must return an existing Army for this ID; this method does not create one.
            Army army = GetArmy(armyID);

            // When SetArmyMakeupJSON returns false nothing further happens on this peer,
            // InitializeGame included.
            if (army.SetArmyMakeupJSON(armyMakeupJSON))
            {
                if (Network.isServer)
                {
                    // At this point the host and players have both received the Army Makeup JSON from the RPC downstream of here.
                    // Build the golems and knights that the army Makeup defines and set them to deployment.
                    ArmyMakeup armyMakeup = army.ArmyMakeup;
                    // One pass per selected golem. Each golem's knights and relic are created
                    // right after it and keyed by the golem PID drawn in the same pass.
                    for (int i = 0; i < armyMakeup.selectedGolems.Length; i++)
                    {
                        GolemSelection golemSelection = armyMakeup.selectedGolems[i];
                        //Generate the golems PID here, so we don't run into concurrency issues that can arise when generating
                        // in the RPC calls
                        int golemPID = ServerManager.GetNextUniqueID();
                        // armyOrderIdx is zero-based while flags start at 1, so an order index of
                        // 0 gives flag 1 and an index of 2 gives flag 3.
                        int flagNumber = golemSelection.armyOrderIdx + 1;

                        // The real golem is sent with asDummy false and the server's guid as
                        // sender; CreateGolem applies it only if that guid matches
                        // ServerManager.hostPlayer.
                        CreateGolem(golemSelection.golemId, armyID, golemPID, flagNumber, false, Network.player.guid);
                        //NOTE: We are going to make a dummy golem for the first golem
                        if (i == 0)
                        {
                            // Only the first selection also yields a dummy copy of the same
                            // figure. The dummy has flag -1 and its own fresh PID, distinct from
                            // golemPID, and gets no knight or relic.
                            CreateGolem(golemSelection.golemId, armyID, ServerManager.GetNextUniqueID(), -1, true, Network.player.guid);
                        }
                        // Stays false unless a non-empty knight entry is found, so a null array,
                        // an empty array or one holding only empty strings all fall through to the
                        // generic knight below.
                        bool assignedKnight = false;
                        if (golemSelection.assignedKnights != null)
                        {
                            for (int knightIndex = 0; knightIndex < golemSelection.assignedKnights.Length; knightIndex++)
                            {
                                // Each entry is a data name that CreateKnight resolves through
                                // GetJSONDataFileByName.
                                string knightGuid = golemSelection.assignedKnights[knightIndex];
                                //NOTE: Generate teh knightPID here, so we don't run into concurrency issues with the CreateKnight RPC call.
                                int knightID = ServerManager.GetNextUniqueID();

                                // The ID is drawn before this check, so an empty entry still
                                // consumes one unique ID without creating a knight.
                                if (!string.IsNullOrEmpty(knightGuid))
                                {
                                    // Inside this branch sendingPlayer already equals
                                    // ServerManager.hostPlayer, so CreateKnight takes its host
                                    // branch on the server.
                                    CreateKnight(knightGuid, golemPID, knightID, sendingPlayer);
                                    assignedKnight = true;
                                }
                            }
                        }

                        if (!assignedKnight)
                        {
                            log.Warn("Golem " + golemPID + " was missing a knight! Creating a generic, but it should be defined in the army!");
                            // UnityEngine.Random.Range with int arguments excludes the upper
                            // bound, so knightNumber runs from 1 to 12.
                            int knightNumber = UnityEngine.Random.Range(1, 13);
                            string digits = knightNumber.ToString();
                            // Left-pads the number to three digits: 7 gives padCount 2 and "K007",
                            // and 12 gives padCount 1 and "K012".
                            int padCount = 3 - digits.Length;
                            string knightFigureNumber = "K";
                            for (int j = 0; j < padCount; j++)
                            {
                                knightFigureNumber += "0";
                            }
                            knightFigureNumber += digits;
                            int knightID = ServerManager.GetNextUniqueID();
                            log.Debug("Chose Random Generic Knight: " + knightFigureNumber);
                            // The random pick happens only on the server, and the resulting name
                            // travels in the RPC, so every peer builds the same generic knight.
                            CreateKnight(knightFigureNumber, golemPID, knightID, sendingPlayer);
                        }

                        // At most one relic per golem. A null or empty assignedRelic skips it
                        // without drawing an ID.
                        if (!string.IsNullOrEmpty(golemSelection.assignedRelic))
                        {
                            //Generate the relic PID here, so we don't run into concurrency issues
                            int relicPID = ServerManager.GetNextUniqueID();
                            CreateRelic(golemSelection.assignedRelic, golemPID, relicPID, sendingPlayer);
                        }
                    }

                    // Ancient ones belong to the army rather than to a golem, so they receive
                    // armyID. A null array or empty entries are skipped.
                    if (armyMakeup.selectedAncientOnes != null)
                    {
                        for (int i = 0; i < armyMakeup.selectedAncientOnes.Length; i++)
                        {
                            string selectedAncientOne = armyMakeup.selectedAncientOnes[i];
                            if (!string.IsNullOrEmpty(selectedAncientOne))
                            {
                                int ancientOnePID = ServerManager.GetNextUniqueID();
                                CreateAncientOne(selectedAncientOne, armyID, ancientOnePID, sendingPlayer);
                            }
                        }                            
                    }

                    // army.Team.GUID is logged under the allianceId label.
                    serverLog.Info(string.Format("CreateArmy, owner:{0}, armyId:{1}, allianceId:{2}, stylus:{3}",
                        ownerPlayer, armyID, army.Team.GUID, army.SelectedStylusName));
                }
                // Runs on every peer that accepted the makeup, not only the server. Each creation
                // callback below repeats this same IsGameInitialized check before calling
                // InitializeGame.
                if (IsGameInitialized)
                {
                    InitializeGame();
                }
            }
        }
        else
        {
            // The forwarded call names hostPlayer as sender, so when it reaches the server it
            // takes the host branch there.
            thisNetworkView.RPC("CreateArmy", RPCMode.Server, ownerPlayer, armyID, armyMakeupJSON, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Pre-increments the shared static counter and returns that slot of AVAILABLE_OIDS. Once the
    /// counter passes the end, every later call returns the last entry. With a three-entry array
    /// and the counter at 2, the call moves it to 3 and returns element 2, and so does every call
    /// after. Each golem takes one value for deductionOID, so golems beyond the array length share
    /// the last value.
    /// </summary>
    public static int GetNextOID()
    {
        currentOIDIndex++;
        if (currentOIDIndex < AVAILABLE_OIDS.Length)
        {
            return AVAILABLE_OIDS[currentOIDIndex];
        }
        else
        {
            return AVAILABLE_OIDS[AVAILABLE_OIDS.Length - 1];
        }
    }

    /// <summary>
    /// Uses the same pre-increment-and-clamp scheme as GetNextOID, but over AVAILABLE_STRINGS with
    /// its own counter. CreateGolem calls both once per golem, so the two counters advance
    /// together.
    /// </summary>
    public static string GetNextString()
    {
        currentString++;
        if (currentString < AVAILABLE_STRINGS.Length)
        {
            return AVAILABLE_STRINGS[currentString];
        }
        else
        {
            return AVAILABLE_STRINGS[AVAILABLE_STRINGS.Length - 1];
        }
    }

    /// <summary>
    /// Clears the active map's effects tied to one army. An unknown ID is logged and leaves the map
    /// unchanged.
    /// </summary>
    public void DestroyArmyGlobalEffects(int armyId)
    {
        Army army = GetArmy(armyId);
        if (army == null)
        {
            log.Error("Cannot find Army to cleanup " + armyId);
            return;
        }
        activeMap.ClearMapEffectsForArmy(army);
    }

    /// <summary>
    /// Records the event with Tracker, then runs the same status-effect cleanup used for a
    /// withdrawal.
    /// </summary>
    public void GolemKilled(Golem golem)
    {
        Tracker.WriteSingleEvent("gk", "tp", golem.PID.ToString());
        GolemRemovedFromGame(golem);
    }

    /// <summary>
    /// Differs from GolemKilled only in the event key sent to Tracker.
    /// </summary>
    public void GolemWithdrawn(Golem golem)
    {
        Tracker.WriteSingleEvent("gw", "tp", golem.PID.ToString());
        GolemRemovedFromGame(golem);
    }

    /// <summary>
    /// Strips from every army the status effects this golem's abilities produced, so they do not
    /// outlive the golem. The passive ability is removed by source alone. Each active ability goes
    /// through RemoveStatusEffectsFromSourceTargeting together with the golem itself.
    /// </summary>
    private void GolemRemovedFromGame(Golem golem)
    {
        Ability ability;
        for (int j = 0; j < armies.Count; j++)
        {
            // The passive check does not depend on j, so the same ability is checked and removed
            // once per army.
            ability = golem.passiveAbility;
            if (ability != null && ability.type != AbilityType.AbilityType_None)
            {
                armies[j].RemoveStatusEffectsFromSource(ability);
            }

            for (int i = 0; i < golem.AbilityCount; i++)
            {
                ability = golem.GetAbility(i);
                // Null slots and abilities typed AbilityType_None are skipped without ending the
                // loop.
                if (ability == null || ability.type == AbilityType.AbilityType_None)
                {
                    continue;
                }

                armies[j].RemoveStatusEffectsFromSourceTargeting(ability, golem);
            }
        }
    }

    /// <summary>
    /// Unlike the creation RPCs, the server applies the concession locally before relaying it. An
    /// unknown army ID returns before the relay, so other peers never receive that call.
    /// </summary>
    [RPC]
    public void ArmyConcedes(int armyId, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            Army army = GetArmy(armyId);
            if (army == null)
            {
                log.Error(string.Format("Army ID {0} not found. Concession cannot occur", armyId));
                return;
            }
            else
            {
                log.Debug(string.Format("GAMEMODEL: Army {0}[{1}-{2}]Concedes: ", army.PlayerNumber, army.ArmyName, army.GUID));
                // Runs on every peer that receives the host-sent call, the server included.
                army.ArmyConcedes();
                if (Network.isServer)
                {
                    serverLog.Info(string.Format("ArmyConcedes,{0}", armyId));
                    thisNetworkView.RPC("ArmyConcedes", RPCMode.Others, armyId, Network.player.guid);
                }
            }
        }
        else
        {
            thisNetworkView.RPC("ArmyConcedes", RPCMode.Server, armyId, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Builds one golem in three asynchronous steps: queue a buffered process, load the stats JSON,
    /// then load the prefab's asset bundle and instantiate it. figureNumber, armyID and uid are
    /// read back from the buffered process arguments, while flagNumber and asDummy are captured by
    /// the closures. Every failure goes through HandleGolemCreationException.
    /// </summary>
    [RPC]
    public void CreateGolem(string figureNumber, int armyID, int uid, int flagNumber, bool asDummy, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            log.Debug("GAMEMODEL: CreateGolem: " + figureNumber);
            if (Network.isServer)
            {
                serverLog.Info(string.Format("CreateGolem,{0},{1},{2},{3},{4}", figureNumber, armyID, uid, flagNumber, asDummy));
                // Relays before queueing, so clients receive the server's uid and every peer
                // registers the golem under the same PID.
                thisNetworkView.RPC("CreateGolem", RPCMode.Others, figureNumber, armyID, uid, flagNumber, asDummy, Network.player.guid);
            }

            // The argument array also carries sendingPlayer at index 3, which the queued action
            // never reads.
            ContentManager.Instance.AddBufferedProcess(
                    () =>
                    {
                        // The casts below depend on the order of the argument array passed at the
                        // end of this AddBufferedProcess call.
                        ContentManager.BufferedProcess checkProcess = ContentManager.Instance.CurrentBufferedProcess;

                        string _figureNumber = (string)checkProcess.args[0];
                        int _armyID = (int)checkProcess.args[1];
                        int _uid = (int)checkProcess.args[2];

                        Golem golem = new Golem();
                        golem.golemStatsFile = _figureNumber;
                        // Declared outside the callbacks so each catch can pass the instantiated
                        // body, or null if none exists yet, to the cleanup handler.
                        GameObject bodyGO = null;

                        try
                        {
                            string statsFile = ContentManager.Instance.GetJSONDataFileByName(golem.golemStatsFile);
                            ContentManager.Instance.LoadContentAsync(statsFile, (string url, byte[] bytes) =>
                            {
                                try
                                {
                                golem.LoadJSONFromFile(statsFile, bytes, environment, this);
                                golem.PID = _uid;
                                // Each golem takes one OID and one string from the shared static
                                // pools, in the order the stats callbacks run.
                                golem.deductionOID = GetNextOID();
                                golem.deductionString = GetNextString();
                                golem.FlagNumber = flagNumber;
                                golem.IsDummy = asDummy;

                                log.Info("CreateGolem: " + _figureNumber + ", PID: " + _uid + ", Prefab: " + golem.Prefab);

                                // golem.Prefab is mapped to an asset bundle name, and the prefab
                                // is then taken from that loaded bundle.
                                string asset = ContentManager.Instance.GetAssetBundleByName(golem.Prefab);
                                ContentManager.Instance.LoadAssetbundleAsync(asset, (string bundleUrl, AssetBundle bundle) =>
                                {
                                    try
                                    {
                                    // Instantiate golem game object
                                    Object prefab = ContentManager.LoadGolemPrefab(golem.Prefab, bundle);
                                    // A missing prefab is turned into an exception so the catch
                                    // below runs the same cleanup as any other failure.
                                    if (prefab == null)
                                    {
                                        log.Error("Could not load Golem Prefab " + golem.Prefab);
                                        throw new System.Exception("Could not load Golem Prefab " + golem.Prefab);
                                    }

                                    bodyGO = (GameObject)Instantiate(prefab);
                                    // The prefab must carry a GolemRepresentation. The model golem
                                    // and its scene object are linked in both directions here.
                                    GolemRepresentation rep = bodyGO.GetComponent<GolemRepresentation>();
                                    rep.parentActor = golem;
                                    rep.SetGolem(golem);
                                    rep.name = golem.Name;
                                    rep.golemClass = golem.golemClass;
                                    golem.GameRep = rep;

                                    // Strips Unity's "(Clone)" suffix and appends a label. For
                                    // figure G with PID 5, "Foo(Clone)" becomes "Foo  GID:G,
                                    // PID:5", or "Foo DUMMY" for a dummy.
                                    bodyGO.name = bodyGO.name.Replace("(Clone)", string.Empty) + (asDummy ? (" DUMMY") : (string.Format("  GID:{0}, PID:{1}", _figureNumber, _uid)));

                                    Army army = GetArmy(_armyID);
                                    golem.AddToArmy(army, asDummy);

                                    // HACK: Force Golems to face the correct direction to avoid initialization problems.
                                    golem.GameRep.thisTransform.localRotation = Quaternion.LookRotation(new Vector3(1.0f, 0.0f, 0.0f));
                                    // Dummies are registered in allGolems too, under their own
                                    // PID, and count toward the total logged against
                                    // totalGolemCount.
                                    allGolems[golem.PID] = golem;
                                    log.Debug(string.Format("AllGolems Count:{0}. Expected:{1}", allGolems.Count, totalGolemCount));

                                    if (!asDummy)
                                    {
                                        // Only real golems are announced through
                                        // BroadcastGolemCreated.
                                        BroadcastGolemCreated(golem);
                                    }

                                    // Only the server draws ability IDs. Each one is relayed
                                    // through an RPC that finds the golem by PID, so the allGolems
                                    // entry made above must already exist.
                                    if (Network.isServer)
                                    {
                                        // One ID per ability slot. Every peer matches the ID to
                                        // its ability by the slot index i.
                                        for (int i = 0; i < golem.AbilityCount; i++)
                                        {
                                            //Generate the next Unique ID here, so we don't run into concurrency issues that can arise when generating
                                            // in the RPC calls
                                            int abilityId = ServerManager.GetNextUniqueID();
                                            SetCombatParticipantAbilityPID(golem.PID, i, abilityId, Network.player.guid);
                                        }

                                        // One ID per movement type the golem reports. The enum is
                                        // sent as an int.
                                        foreach (MovementType moveType in golem.GetMovementTypes())
                                        {
                                            //Generate the next Unique ID here, so we don't run into concurrency issues that can arise when generating
                                            // in the RPC calls
                                            int abilityId = ServerManager.GetNextUniqueID();
                                            SetGolemMovementAbilityPID(golem.PID, (int)moveType, abilityId, Network.player.guid);
                                        }

                                        //Generate the next Unique ID here, so we don't run into concurrency issues that can arise when generating
                                        // in the RPC calls
                                        int chargeAbilityId = ServerManager.GetNextUniqueID();
                                        SetGolemChargePID(golem.PID, chargeAbilityId, Network.player.guid);

                                        // Only Colossus-class golems get an obliterate ID, while
                                        // every golem gets the charge ID above.
                                        if (golem.golemClass == GolemClass.GolemClass_Colossus)
                                        {
                                            //Generate the next Unique ID here, so we don't run into concurrency issues that can arise when generating
                                            // in the RPC calls
                                            int obliterateAbilityId = ServerManager.GetNextUniqueID();
                                            SetGolemColossusObliteratePID(golem.PID, obliterateAbilityId, Network.player.guid);
                                        }
                                    }
                                    if (IsGameInitialized)
                                    {
                                        InitializeGame();
                                    }

                                    // Reached only when every step succeeded. Each catch finishes
                                    // the process on its own path.
                                    ContentManager.Instance.FinishBufferedProcess();
                                    }
                                    catch (System.Exception ex)
                                    {
                                        // Failures inside the bundle callback are cleaned up, and
                                        // the buffered process is still finished.
                                        HandleGolemCreationException(ex, _figureNumber, _uid, _armyID, golem, bodyGO);
                                        ContentManager.Instance.FinishBufferedProcess();
                                    }

                                }, true);
                                }
                                catch (System.Exception ex)
                                {
                                    HandleGolemCreationException(ex, _figureNumber, _uid, _armyID, golem, bodyGO);
                                    ContentManager.Instance.FinishBufferedProcess();
                                }
                            }, null, true);
                        }
                        catch (System.Exception ex)
                        {
                            // This catch covers only the synchronous part: the stats file lookup
                            // and the load request. It cleans up and then rethrows rather than
                            // finishing the process.
                            HandleGolemCreationException(ex, _figureNumber, uid, armyID, golem, bodyGO);
                            throw ex;
                        }

                    },
                    new object[] { figureNumber, armyID, uid, sendingPlayer }
             );
        }
        else
        {
            thisNetworkView.RPC("CreateGolem", RPCMode.Server, figureNumber, armyID, uid, flagNumber, asDummy, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Undoes a partly built golem. It logs the error, shows a popup, drops the PID from allGolems,
    /// removes the golem from its army, destroys any instantiated body and lowers totalGolemCount
    /// by one.
    /// </summary>
    private void HandleGolemCreationException(System.Exception ex, string figureNumber, int uid, int armyID, Golem golem, GameObject bodyGO)
    {
        log.Error("CreateGolem GOLEM CREATION EXCEPTION [" + figureNumber + "] " + ex.Message + "\n\n" + ex.StackTrace + "\n\n");
        UIManager.Instance.Root.AddChild(Popup.CreateMe("ERROR", "Unable to create Golem OID#: " + figureNumber + "\n" + ex.Message, null, null, Popup.PopupSize.Small, true));
        allGolems.Remove(uid);
        Army army = GetArmy(armyID);
        army.RemoveParticipant(golem);
        if (bodyGO != null)
        {
            Destroy(bodyGO);
        }
        totalGolemCount -= 1;
    }

    /// <summary>
    /// Attaches one knight, loaded from named JSON data, to an existing golem. It relies on
    /// CreateGolem having already registered that golem in allGolems. If GetGolem finds nothing,
    /// the knight is dropped with an error.
    /// </summary>
    [RPC]
    public void CreateKnight(string knightJSON, int golemId, int knightId, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (Network.isServer)
            {
                serverLog.Info(string.Format("CreateKnight,{0},{1}", golemId, knightId));
                thisNetworkView.RPC("CreateKnight", RPCMode.Others, knightJSON, golemId, knightId, Network.player.guid);
            }

            ContentManager.Instance.AddBufferedProcess(
                () =>
                {
                    ContentManager.BufferedProcess checkProcess = ContentManager.Instance.CurrentBufferedProcess;

                    string _knightJSON = (string)checkProcess.args[0];
                    int _golemId = (int)checkProcess.args[1];
                    int _knightId = (int)checkProcess.args[2];

                    string knightFile = ContentManager.Instance.GetJSONDataFileByName(_knightJSON);
                    ContentManager.Instance.LoadContentAsync(knightFile, (string url, byte[] bytes) =>
                    {
                        // GetGolem runs inside the load callback, so the golem only needs to exist
                        // by the time the file has loaded.
                        Golem golem = GetGolem(_golemId);
                        if (golem == null)
                        {
                            log.Error("Trying to add knight to null golem " + _golemId);
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }
                        Knight knight = new Knight(golem);

                        if (knight == null)
                        {
                            log.Error("Couldn't Instantiate a new Knight...");
                            return;
                        }

                        // Load Knight Template
                        Hashtable knightTable = (Hashtable)fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));

                        // FromJSON fills the knight from the parsed template first, and the
                        // server-drawn PID is assigned after it.
                        knight.FromJSON(knightTable, environment);
                        knight.PID = _knightId;

                        golem.AddKnight(knight);
                        allKnights[knight.PID] = knight;

                        if (IsGameInitialized)
                        {
                            InitializeGame();
                        }

                        // As with golems, ability IDs are sent only from the server, and only
                        // after the knight is registered.
                        if (Network.isServer)
                        {
                            for (int i = 0; i < knight.AbilityCount; i++)
                            {
                                //Generate the next Unique ID here, so we don't run into concurrency issues that can arise when generating
                                // in the RPC calls
                                int abilityId = ServerManager.GetNextUniqueID();
                                SetCombatParticipantAbilityPID(_knightId, i, abilityId, Network.player.guid);
                            }
                        }

                        ContentManager.Instance.FinishBufferedProcess();

                    }, null, true);
                },
                new object[] { knightJSON, golemId, knightId }
             );
        }
        else
        {
            thisNetworkView.RPC("CreateKnight", RPCMode.Server, knightJSON, golemId, knightId, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Follows the same relay, queue and load flow as CreateKnight, but the ancient one joins an
    /// army directly. It is given the army and this model, added as an army participant and
    /// registered in allAncientOnes under the server-drawn PID.
    /// </summary>
    [RPC]
    public void CreateAncientOne(string ancientOneJSON, int armyId, int ancientOneId, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (Network.isServer)
            {
                serverLog.Info(string.Format("CreateAncientOne,{0},{1}", armyId, ancientOneId));
                thisNetworkView.RPC("CreateAncientOne", RPCMode.Others, ancientOneJSON, armyId, ancientOneId, Network.player.guid);
            }

            ContentManager.Instance.AddBufferedProcess(
                () =>
                {
                    ContentManager.BufferedProcess checkProcess = ContentManager.Instance.CurrentBufferedProcess;

                    string _ancientOneJSON = (string)checkProcess.args[0];
                    int _armyId = (int)checkProcess.args[1];
                    int _ancientOneId = (int)checkProcess.args[2];

                    string ancientOneFile = ContentManager.Instance.GetJSONDataFileByName(_ancientOneJSON);
                    ContentManager.Instance.LoadContentAsync(ancientOneFile, (string url, byte[] bytes) =>
                    {
                        Army army = GetArmy(_armyId);
                        // When the army is missing, the ancient one is logged and dropped, and the
                        // buffered process is still finished.
                        if (army == null)
                        {
                            log.Error("Trying to add ancient one to null army " + _armyId);
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }

                        AncientOne ancientOne = new AncientOne();

                        // Load Ancient One Template
                        Hashtable ancientOneTable = (Hashtable)fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));

                        ancientOne.FromJSON(ancientOneTable, environment);
                        ancientOne.PID = _ancientOneId;
                        ancientOne.Army = army;
                        ancientOne.ActiveModel = this;
                        army.AddParticipant(ancientOne);
                        allAncientOnes[ancientOne.PID] = ancientOne;

                        if (IsGameInitialized)
                        {
                            InitializeGame();
                        }

                        if (Network.isServer)
                        {
                            for (int i = 0; i < ancientOne.AbilityCount; i++)
                            {
                                //Generate the next Unique ID here, so we don't run into concurrency issues that can arise when generating
                                // in the RPC calls
                                int abilityId = ServerManager.GetNextUniqueID();
                                SetCombatParticipantAbilityPID(_ancientOneId, i, abilityId, Network.player.guid);
                            }
                        }

                        ContentManager.Instance.FinishBufferedProcess();

                    }, null, true);
                },
                new object[] { ancientOneJSON, armyId, ancientOneId }
             );
        }
        else
        {
            thisNetworkView.RPC("CreateAncientOne", RPCMode.Server, ancientOneJSON, armyId, ancientOneId, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Loads a relic and attaches it both to its golem and, as a participant, to that golem's army,
    /// then registers it in allRelics. On the server it is called from CreateArmy; other peers
    /// reach it through the relay.
    /// </summary>
    [RPC]
    private void CreateRelic(string relicJSON, int golemId, int relicID, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (Network.isServer)
            {
                serverLog.Info(string.Format("CreateRelic,{0},{1}", golemId, relicID));
                thisNetworkView.RPC("CreateRelic", RPCMode.Others, relicJSON, golemId, relicID, Network.player.guid);
            }

            ContentManager.Instance.AddBufferedProcess(
                    () =>
                    {
                        ContentManager.BufferedProcess checkProcess = ContentManager.Instance.CurrentBufferedProcess;

                        string _relicJSON = (string)checkProcess.args[0];
                        int _golemId = (int)checkProcess.args[1];
                        int _relicID = (int)checkProcess.args[2];

                        string relicFile = ContentManager.Instance.GetJSONDataFileByName(_relicJSON);
                        ContentManager.Instance.LoadContentAsync(relicFile, (string url, byte[] bytes) =>
                        {
                            Golem golem = GetGolem(_golemId);
                            if (golem == null)
                            {
                                log.Error("Trying to add relic to null golem " + _golemId);
                                ContentManager.Instance.FinishBufferedProcess();
                                return;
                            }
                            Relic relic = new Relic(this);

                            if (relic == null)
                            {
                                log.Error("Couldn't Instantiate a new relic...");
                                return;
                            }

                            // Load Relic Template
                            Hashtable relicTable = (Hashtable)fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(bytes));

                            relic.FromJSON(relicTable, environment);
                            relic.PID = _relicID;

                            // The relic is attached to the golem first and joins the golem's army
                            // afterwards. golem.Army is used without a check, so the golem must
                            // already belong to an army.
                            golem.AddRelic(relic);
                            allRelics[relic.PID] = relic;

                            golem.Army.AddParticipant(relic);
                            relic.Army = golem.Army;

                            if (IsGameInitialized)
                            {
                                InitializeGame();
                            }

                            if (Network.isServer)
                            {
                                for (int i = 0; i < relic.AbilityCount; i++)
                                {
                                    //Generate the next Unique ID here, so we don't run into concurrency issues that can arise when generating
                                    // in the RPC calls
                                    int abilityId = ServerManager.GetNextUniqueID();
                                    SetCombatParticipantAbilityPID(_relicID, i, abilityId, Network.player.guid);
                                }
                            }

                            ContentManager.Instance.FinishBufferedProcess();
                        }, null, true);
                    },
                    new object[] { relicJSON, golemId, relicID }
             );
        }
        else
        {
            thisNetworkView.RPC("CreateRelic", RPCMode.Server, relicJSON, golemId, relicID, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Spawns a construct from a parent relic into a map region. Unlike golems it uses one fixed
    /// Resources prefab instead of an asset bundle, is marked deployed at once and is spawned into
    /// the region. It receives ability and movement IDs but no charge or obliterate ID.
    /// </summary>
    [RPC]
    public void CreateConstruct(string figureNumber, int armyID, int parentRelicId, int regionId, int uid, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            // Server passed -1 by convention and will be the only one that generates UIDs.
            if (uid == -1 && Network.isServer)
            {
                //Generate the next Unique ID here, so we don't run into concurrency issues that can arise when generating
                // in the RPC calls
                uid = ServerManager.GetNextUniqueID();
            }

            // On the server, uid holds a real ID by this point, so relayed calls never carry -1.
            if (Network.isServer)
            {
                serverLog.Info(string.Format("CreateConstruct,{0},{1},{2},{3},{4}", figureNumber, armyID, parentRelicId, regionId, uid));
                thisNetworkView.RPC("CreateConstruct", RPCMode.Others, figureNumber, armyID, parentRelicId, regionId, uid, Network.player.guid);
            }

            ContentManager.Instance.AddBufferedProcess(
                    () =>
                    {
                        ContentManager.BufferedProcess checkProcess = ContentManager.Instance.CurrentBufferedProcess;

                        string _figureNumber = (string)checkProcess.args[0];
                        int _armyID = (int)checkProcess.args[1];
                        int _parentRelicId = (int)checkProcess.args[2];
                        int _regionId = (int)checkProcess.args[3];
                        int _uid = (int)checkProcess.args[4];

                        // Both the parent relic and the region must resolve on this peer. If
                        // either is missing, the process ends with an error and no construct.
                        Relic parentRelic = GetRelic(_parentRelicId);
                        if (parentRelic == null)
                        {
                            log.Error("Trying to create construct but parent relic was null! " + _parentRelicId);
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }

                        Region spawnRegion = GetRegionByPID(_regionId);
                        if (spawnRegion == null)
                        {
                            log.Error("Trying to create construct but spawn region was null! " + _regionId);
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }

                        Construct construct = new Construct(parentRelic);

                        construct.golemStatsFile = _figureNumber;
                        GameObject bodyGO = null;

                        string statsFile = ContentManager.Instance.GetJSONDataFileByName(_figureNumber);
                        ContentManager.Instance.LoadContentAsync(statsFile, (string url, byte[] bytes) =>
                        {
                            try
                            {
                                construct.LoadJSONFromFile(statsFile, bytes, environment, this);
                                construct.SetParentRelic(parentRelic);
                                construct.PID = _uid;

                                log.Info("CreateConstruct: " + _figureNumber + ", PID: " + _uid);

                                // Instantiate golem game object
                                Object prefab = Resources.Load("Prefabs/ConstructPrefabs/Construct");

                                bodyGO = (GameObject)Instantiate(prefab);
                                GolemRepresentation rep = bodyGO.GetComponent<GolemRepresentation>();
                                rep.parentActor = construct;
                                rep.SetGolem(construct);
                                rep.name = construct.Name;
                                rep.golemClass = construct.golemClass;
                                construct.GameRep = rep;

                                // Labelled like golems but with CID, e.g. "Construct CID:G, PID:9"
                                // for the fixed prefab.
                                bodyGO.name = bodyGO.name.Replace("(Clone)", string.Empty) + string.Format(" CID:{0}, PID:{1}", _figureNumber, _uid);

                                Army army = GetArmy(_armyID);
                                construct.AddToArmy(army, false);
                                // Constructs share allGolems with golems, so GetGolem and the PID
                                // setters find them too.
                                allGolems[construct.PID] = construct;
                                // Set straight to deployed, with no deployment step.
                                construct.MyDeploymentState = DeploymentState.DeploymentState_Deployed;

                                if (Network.isServer)
                                {
                                    for (int i = 0; i < construct.AbilityCount; i++)
                                    {
                                        //Generate the next Unique ID here, so we don't run into concurrency issues that can arise when generating
                                        // in the RPC calls
                                        int abilityId = ServerManager.GetNextUniqueID();
                                        SetCombatParticipantAbilityPID(construct.PID, i, abilityId, Network.player.guid);
                                    }

                                    foreach (MovementType moveType in construct.GetMovementTypes())
                                    {
                                        //Generate the next Unique ID here, so we don't run into concurrency issues that can arise when generating
                                        // in the RPC calls
                                        int abilityId = ServerManager.GetNextUniqueID();
                                        SetGolemMovementAbilityPID(construct.PID, (int)moveType, abilityId, Network.player.guid);
                                    }
                                }

                                // Flag creation and spawning run after registration. A failure at
                                // this stage still triggers the full cleanup in the catch.
                                construct.GameRep.CreateFlag(construct);
                                construct.SpawnConstruct(spawnRegion);
                            }
                            catch (System.Exception ex)
                            {
                                log.Error("CreateConstruct CONSTRUCT CREATION EXCEPTION [" + _figureNumber + "] " + ex.Message + "\n\n" + ex.StackTrace + "\n\n");
                                UIManager.Instance.Root.AddChild(Popup.CreateMe("Error", "Unable to create Construct OID#: " + _figureNumber + "\n" + ex.Message, null, null, Popup.PopupSize.Small, true));
                                allGolems.Remove(_uid);
                                Army army = GetArmy(_armyID);
                                army.RemoveParticipant(construct);
                                if (bodyGO != null)
                                {
                                    Destroy(bodyGO);
                                }
                                totalGolemCount -= 1;

                                ContentManager.Instance.FinishBufferedProcess();
                                // After cleanup and finishing the process, the exception is
                                // rethrown out of the load callback.
                                throw ex;
                            }

                            ContentManager.Instance.FinishBufferedProcess();
                        }, null, true);
                    },
                    new object[] { figureNumber, armyID, parentRelicId, regionId, uid }
             );
        }
        else
        {
            thisNetworkView.RPC("CreateConstruct", RPCMode.Server, figureNumber, armyID, parentRelicId, regionId, uid, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Gives the ability in one slot of any combat participant its network PID. It is queued as a
    /// buffered process like the creation steps, and its values come from the closure, so no
    /// argument array is passed. An empty slot is skipped silently.
    /// </summary>
    [RPC]
    private void SetCombatParticipantAbilityPID(int combatParticipantId, int abilityIndex, int abilityId, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (Network.isServer)
            {
                serverLog.Info(string.Format("SetCombatParticipantAbilityPID,{0},{1},{2}", combatParticipantId, abilityIndex, abilityId));
                thisNetworkView.RPC("SetCombatParticipantAbilityPID", RPCMode.Others, combatParticipantId, abilityIndex, abilityId, Network.player.guid);
            }

            ContentManager.Instance.AddBufferedProcess(
                    () =>
                    {
                        // The lookup happens when the queued action runs, so the participant must
                        // be registered by then.
                        ICombatParticipant combatParticipant = GetCombatParticipant(combatParticipantId);
                        if (combatParticipant == null)
                        {
                            log.Error("Could not find CombatParticipant to set abilityIDs for: " + combatParticipantId);
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }
                        // abilityIndex is the slot number the server looped over, so both sides
                        // must build their abilities in the same order.
                        Ability ability = combatParticipant.GetAbility(abilityIndex);
                        if (ability != null)
                        {
                            ability.PID = abilityId;
                        }

                        ContentManager.Instance.FinishBufferedProcess();

                    }, null);
        }
        else
        {
            thisNetworkView.RPC("SetCombatParticipantAbilityPID", RPCMode.Server, combatParticipantId, abilityIndex, abilityId, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// The movement type arrives as an int because it crosses the network, and is cast back to
    /// MovementType. A golem that lacks that movement logs an error but still finishes the process.
    /// </summary>
    [RPC]
    private void SetGolemMovementAbilityPID(int combatParticipantId, int movementType, int desiredAbilityId, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (Network.isServer)
            {
                serverLog.Info(string.Format("SetGolemMovementAbilityPID,{0},{1},{2}", combatParticipantId, movementType, desiredAbilityId));
                thisNetworkView.RPC("SetGolemMovementAbilityPID", RPCMode.Others, combatParticipantId, movementType, desiredAbilityId, Network.player.guid);
            }

            ContentManager.Instance.AddBufferedProcess(
                    () =>
                    {
                        // A participant that is not a Golem is treated the same as a missing one.
                        Golem golem = GetCombatParticipant(combatParticipantId) as Golem;
                        if (golem == null)
                        {
                            log.Error("Could not find the Golem CombatParticipant to set GolemMovementAbility ID's for: " + combatParticipantId);
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }

                        MovementType typeOfMovement = (MovementType)movementType;
                        GolemMovement golemMovement = golem.GetGolemMovement(typeOfMovement);
                        if (golemMovement != null)
                        {
                            golemMovement.PID = desiredAbilityId;
                        }
                        else
                        {
                            log.Error("Golem does not have " + typeOfMovement);
                        }
                        ContentManager.Instance.FinishBufferedProcess();
                    }, null);
        }
        else
        {
            thisNetworkView.RPC("SetGolemMovementAbilityPID", RPCMode.Server, combatParticipantId, movementType, desiredAbilityId, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Assigns the charge ability's PID. The server sends this once for every golem it creates.
    /// </summary>
    [RPC]
    private void SetGolemChargePID(int combatParticipantId, int desiredAbilityId, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (Network.isServer)
            {
                serverLog.Info(string.Format("SetGolemChargePID,{0},{1}", combatParticipantId, desiredAbilityId));
                thisNetworkView.RPC("SetGolemChargePID", RPCMode.Others, combatParticipantId, desiredAbilityId, Network.player.guid);
            }

            ContentManager.Instance.AddBufferedProcess(
                    () =>
                    {
                        Golem golem = GetCombatParticipant(combatParticipantId) as Golem;
                        if (golem == null)
                        {
                            log.Error("Could not find the Golem CombatParticipant to set Charge ID for: " + combatParticipantId);
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }

                        golem.ChargeAbility.PID = desiredAbilityId;
                        ContentManager.Instance.FinishBufferedProcess();
                    }, null);
        }
        else
        {
            thisNetworkView.RPC("SetGolemChargePID", RPCMode.Server, combatParticipantId, desiredAbilityId, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Counterpart of SetGolemChargePID for colossusObliterateAbility. The server sends it only for
    /// Colossus-class golems.
    /// </summary>
    [RPC]
    private void SetGolemColossusObliteratePID(int combatParticipantId, int desiredAbilityId, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (Network.isServer)
            {
                serverLog.Info(string.Format("SetGolemColossusObliteratePID,{0},{1}", combatParticipantId, desiredAbilityId));
                thisNetworkView.RPC("SetGolemColossusObliteratePID", RPCMode.Others, combatParticipantId, desiredAbilityId, Network.player.guid);
            }

            ContentManager.Instance.AddBufferedProcess(
                    () =>
                    {
                        Golem golem = GetCombatParticipant(combatParticipantId) as Golem;
                        if (golem == null)
                        {
                            log.Error("Could not find the Golem CombatParticipant to set Charge ID for: " + combatParticipantId);
                            ContentManager.Instance.FinishBufferedProcess();
                            return;
                        }

                        golem.colossusObliterateAbility.PID = desiredAbilityId;
                        ContentManager.Instance.FinishBufferedProcess();
                    }, null);
        }
        else
        {
            thisNetworkView.RPC("SetGolemColossusObliteratePID", RPCMode.Server, combatParticipantId, desiredAbilityId, ServerManager.hostPlayer);
        }
    }



    #endregion // NETWORKING

    #region *** External Methods ***
    #region *** Participant Utilities ***

    /// <summary>
    /// Linear scan of alliances by GUID that returns the first match, or null when none matches.
    /// </summary>
    public Alliance GetAlliance(int uid)
    {
        for (int i = 0; i < alliances.Count; i++)
        {
            if (alliances[i].GUID == uid)
            {
                return alliances[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Looks up allGolems, which holds golems, dummies and constructs by PID. TryGetValue leaves
    /// golem null when the PID is absent.
    /// </summary>
    public Golem GetGolem(int uid)
    {
        Golem golem = null;
        allGolems.TryGetValue(uid, out golem);
        return golem;
    }
    #endregion // Participant Utilities
    #endregion // External Methods
}
