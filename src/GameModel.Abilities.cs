// General Manager Script
// General manager script for simulation

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZENVORIA.Logging;
using CielaSpike;
using Ionic.Zip;
using Invoker = System.Action<string>;

using GolemArcana;
using ActionEngine;
using Localize;

public partial class GameModel : MonoBehaviour
{
    /// <summary>
    /// Given one ICombatParticipant, this method will combine all the status effects owned by all armies
    /// that are targeting the ICombatParticipant parameter given. This will also optionally get all the status
    /// effects for the active player owned by the World Army or the player's army.
    /// </summary>
    public List<StatusEffect> CopyAllTargetedStatusEffects(ICombatParticipant target, bool includeWorld = false)
    {
        List<StatusEffect> list = new List<StatusEffect>();

        for (int i = 0; i < this.armies.Count; i++)
        {
            list.AddRange(armies[i].CopyStatusEffectsTargeting(target));
        }

        if (includeWorld)
        {
            for (int i = 0; i < participant.Army.OwnedStatusEffects.Count; i++)
            {
                var se = participant.Army.OwnedStatusEffects[i];

                if (se as Modification != null)
                {
                    list.Add(se);
                }
                else if (se.Target == target)
                {
                    list.Add(se);
                }
            }

            for (int i = 0; i < worldArmy.OwnedStatusEffects.Count; i++)
            {
                var se = worldArmy.OwnedStatusEffects[i];

                if (se.Target is Region)
                {
                    if (target.CurrentLocation != (se.Target as Region))
                    {
                        continue;
                    }
                }

                if (se as Modification != null)
                {
                    list.Add(se);
                }
                else if (se.Target == target || se.Target == target.CurrentLocation.TargetableParticipant())
                {
                    list.Add(se);
                }
            }
        }

        return list;
    }

    /********************************************************/
#region RPC CALLS
    /********************************************************/
    /// <summary>
    /// Given a generic attack result to determine critical hits, execute dice roll locally.
    /// If the primaryDieRoll is Rules.NEEDS_DIE_ROLL, simulate the dice roll.
    /// </summary>
	[RPC]
    public void RollDice(int primaryDieRoll, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer) { 
            if (Network.isServer)
            {
                // If we do not have a primary die roll, simulate one
                if (primaryDieRoll == Rules.NEEDS_DIE_ROLL)
                {
                    primaryDieRoll = Rules.RollDice();
                }

                serverLog.Info(string.Format("RollDice,{0}", primaryDieRoll));
                thisNetworkView.RPC("RollDice", RPCMode.OthersBuffered, primaryDieRoll, Network.player.guid);
            }

            BroadcastRollDice(primaryDieRoll);
        }
        else
        {
            thisNetworkView.RPC("RollDice", RPCMode.Server, primaryDieRoll, ServerManager.hostPlayer);
        }

    }

    /// <summary>
    /// Given a generic attack result to determine critical hits, execute this attack locally and then
    /// broadcast to the rest of the players what happened on the client who initiated this attack. This method
    /// is a wrapper around the EvaluateActiveAbility coroutine.
    /// 
    /// userID = the id of the creator of this ability (as recorded on the server)
    /// abilityID = the id for the ability to be evaluated (as recorded on the server)
    /// targetID = the id for the target of the ability (as recorded on the server)
    /// primaryDieRoll = the number used for the roll to be evaluated for critical hits for this ability
    /// dryRun = if this ability is a "dry run" meaning that it is run to determine what it can affect
    /// 
    /// </summary>
    [RPC]
    public void UseAbility(int userID, int abilityID, int targetID, int primaryDieRoll, bool dryRun, bool ignoreCost, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            abilityActive = true;
            if (Network.isServer)
            {
                // If we do not have a primary die roll, simulate one
                if (primaryDieRoll == Rules.NEEDS_DIE_ROLL)
                {
                    primaryDieRoll = Rules.RollDice();
                }
            }

            try
            {
                Golem activeGolem = null;
                Ability ability = null;
                Army activeArmy = null;

                ICombatParticipant target = null;

                ICombatParticipant source = null;
                source = GetCombatParticipant(userID);
                if (source != null)
                {
                    ability = source.GetAbilityByPID(abilityID);
                    ability.IgnoreCooldownCosts = ignoreCost;
                    activeArmy = source.Army;
                    if (source is Golem)
                    {
                        activeGolem = source as Golem;
                        if (ability == activeGolem.colossusObliterateAbility)
                        {
                            activeGolem.colossusObliterateAbility.moveAbility.IgnoreCooldownCosts = ignoreCost;
                        }
                        
                        // Check if we need to activate our deployment upon teleportal/move
                        if (activeGolem.MyDeploymentState == DeploymentState.DeploymentState_WillBeDeployed)
                        {
                            if (ability is GolemMovement || ability is ColossusObliterateAbility)
                            {
                                activeGolem.GameRep.UpdateFlag(activeGolem.FlagNumber);
                                activeGolem.GameRep.gameObject.SetActive(true);
                                activeGolem.MyDeploymentState = DeploymentState.DeploymentState_Deployed;
                            }
                        }
                    }
                    else if (source is Knight)
                        activeGolem = (source as Knight).Golem;
                    else if (source is Relic)
                    {
                        activeGolem = (source as Relic).Golem;
                        if (!dryRun)
                        {
                            activeGolem.HasUsedRelicDuringGame = true;
                            activeGolem.HasUsedRelicThisRound = true;
                        }
                    }
                }

                // Prepare the ability for dry running, if the ability cannot be dry run,
                // send a UI message that it is done, set the active ability to false, and return
                if (dryRun && !ability.PrepareForDryRun())
                {
                    log.Info("Dry run requested, but impossible. Aborting.");
                    LazySingletonBehavior<UIManager>.Instance.DeployMessage(new AbilityDoneMessage(lastTargetInfo, dryRun));

                    abilityActive = false;
                    Modification.MarkAllModificationsDirty();
                    return;
                }

                // Clear the scratchpad since we are going to be executing this ability
                ClearScratchpad();

                TargetingInfo targetInfo = new TargetingInfo(this, ability, primaryDieRoll);
                if (targetID == Rules.TARGET_MAP_WIDE_ID)
                {
                    targetInfo.SetMapAsTarget();
                }
                else if (targetID == Rules.TARGET_DUMMY_ID)
                {
                    targetInfo.SetTarget(source.Army.DummyGolem, true);
                }
                else
                {
                    target = GetCombatParticipant(targetID);
                    targetInfo.SetTarget(target, false);
                }

                StartCoroutine(EvaluateActiveAbility(targetInfo, dryRun, ignoreCost));
            }
            catch(System.Exception e)
            {
                abilityActive = false;

                log.Error("USE ABILITY EXCEPTION " + e.Message + "\n\n" + e.StackTrace + "\n\n");
                throw;
            }

            if (Network.isServer)
            {
                serverLog.Info(string.Format("UseAbility,{0},{1},{2},{3},{4},{5}", userID, abilityID, targetID, primaryDieRoll, dryRun, ignoreCost));
                thisNetworkView.RPC("UseAbility", RPCMode.OthersBuffered, userID, abilityID, targetID, primaryDieRoll, dryRun, ignoreCost, Network.player.guid);
            }
        }
        else
        {
            thisNetworkView.RPC("UseAbility", RPCMode.Server, userID, abilityID, targetID, primaryDieRoll, dryRun, ignoreCost, ServerManager.hostPlayer);
        }
        
	}

    /// <summary>
    /// Given a golem to displace and a region to displace them to, use the golem's movement ability to displace them to the desired region.
    /// </summary>
    [RPC]
    public void DisplaceGolem(int golemID, int regionID, int moveType, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            // Get the golem via ID
            var golem = GetGolem(golemID);
            if(golem == null)
            {
                log.Error("Golem was null " + golemID);
                return;
            }

            // Get the region via ID
            var region = GetRegionByPID(regionID);
            if (region == null)
            {
                log.Error("Region was null " + regionID);
                return;
            }

            // Determine the movement
            var movementType = (MovementType)moveType;
            bool colossusDisplaceLargeObliterate = false;            
            if (golem.golemClass == GolemClass.GolemClass_Colossus && region.CurrentObstructionSize > 0)
            {
                colossusDisplaceLargeObliterate = true;
            }
            
            Ability displaceMovement = golem.GetGolemMovementForDisplacement(movementType);
            if(displaceMovement == null)
            {
                log.Warn("Golem " + golem.Name + " is missing movement type " + movementType.ToString() + ", using first move type instead!");
                displaceMovement = golem.GetGolemMovementForDisplacement(0);
            }

            // if colossus displacement destroys obstacles, set the movement ability
            if (colossusDisplaceLargeObliterate)
            {
                if (!Network.isClient)
                    SetColossusObliterateMoveAbility(golem.PID, displaceMovement.PID, Network.player.guid);
                displaceMovement = golem.colossusObliterateAbilityForDisplacement;
            }

            if (!Network.isClient)
                UseAbility(golem.PID, displaceMovement.PID, regionID, 100, false, true, Network.player.guid);

            if (Network.isServer)
            {
                serverLog.Info(string.Format("DisplaceGolem, {0}, {1}, {2}", golemID, regionID, moveType));
                thisNetworkView.RPC("DisplaceGolem", RPCMode.OthersBuffered, golemID, regionID, moveType, Network.player.guid);
            }
        }
        else
        {
            thisNetworkView.RPC("DisplaceGolem", RPCMode.Server, golemID, regionID, moveType, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Sets the scripted charge data that should be used
    /// </summary>
    [RPC]
    public void SetChargeDataForGolem(int golemID, int meleeAbilityID, int startRegionID, int endRegionID, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            // Get the golem via ID
            var golem = GetGolem(golemID);
            if (golem == null)
            {
                log.Error("Trying to set charge data for golem: " + golemID + ", but golem was null!");
                return;
            }

            Ability meleeAbility = golem.GetAbilityByPID(meleeAbilityID);
            Region startRegion = GetRegionByPID(startRegionID);
            Region endRegion = GetRegionByPID(endRegionID);

            golem.ChargeAbility.SetChargeData(meleeAbility, startRegion, endRegion);

            if (Network.isServer)
            {
                serverLog.Info(string.Format("SetChargeDataForGolem,{0},{1},{2},{3}", golemID, meleeAbilityID, startRegionID, endRegionID));
                thisNetworkView.RPC("SetChargeDataForGolem", RPCMode.OthersBuffered, golemID, meleeAbilityID, startRegionID, endRegionID, Network.player.guid);
            }
        }
        else
        {
            thisNetworkView.RPC("SetChargeDataForGolem", RPCMode.Server, golemID, meleeAbilityID, startRegionID, endRegionID, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Given the golem to select it's move ability for obliteration, sets the obliterateMoveAbility for the golem.
    /// </summary>
    [RPC]
    public void SetColossusObliterateMoveAbility(int golemID, int moveAbilityID, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            // Get the golem via ID
            var golem = GetGolem(golemID);
            if (golem == null)
            {
                log.Error("Trying to set obliterate's move ability for golem: " + golemID + ", but golem was null!");
                return;
            }

            Ability moveAbility = golem.GetAbilityByPID(moveAbilityID);
            if(moveAbility == null)
            {
                log.Error("Trying to set obliterate's move ability for golem: " + golemID + ", but the ability was null!");
                return;
            }

            golem.colossusObliterateAbility.moveAbility = moveAbility;

            if (Network.isServer)
            {
                serverLog.Info(string.Format("SetColossusObliterateMoveAbility,{0},{1}", golemID, moveAbilityID));
                thisNetworkView.RPC("SetColossusObliterateMoveAbility", RPCMode.OthersBuffered, golemID, moveAbilityID, Network.player.guid);
            }
        }
        else
        {
            thisNetworkView.RPC("SetColossusObliterateMoveAbility", RPCMode.Server, golemID, moveAbilityID, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Given a generic attack result to determine critical hits, execute dice roll through the RollDice method.
    /// 
    /// This method is somewhat egregious as it potentially logs two identical actions.
    /// </summary>
	[RPC]
    public void SetPrimaryDieRoll(int dieRoll, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer) {
            if (!Network.isClient)
                RollDice(dieRoll, sendingPlayer);

            if (Network.isServer)
            {
                serverLog.Info(string.Format("SetPrimaryDieRoll,{0}", dieRoll));
                thisNetworkView.RPC("SetPrimaryDieRoll", RPCMode.OthersBuffered, dieRoll, Network.player.guid);
            }
        }
        else
        {
            thisNetworkView.RPC("SetPrimaryDieRoll", RPCMode.Server, dieRoll, ServerManager.hostPlayer);
        }
    }
#endregion
    /// <summary>
    /// Runs the targeted ability through the action engine.
    /// </summary>
    /// <param name="targetInfo"></param>
    /// <param name="dryRun"></param>
    /// <param name="ignoreCost"></param>
    public IEnumerator EvaluateActiveAbility(TargetingInfo targetInfo, bool dryRun = false, bool ignoreCost = false)
    {
        targetInfoStack.Add(targetInfo);

        var hpCost = 0;

#region COST CALCULATION
        Cost? cost = null;
        if (!dryRun && !ignoreCost)
        {
            // Calculate the cost for the ability
            cost = (targetInfo.ActiveAbility.CalculateCost(0));

            // If this is a Golem, we need to pay for HP
            if (targetInfo.ActiveGolem != null)
            {
                if (cost.Value.hpCost.Current != 0)
                {
                    hpCost = cost.Value.hpCost.Current;

                    if (hpCost < targetInfo.ActiveGolem.CurrentHealth)
                    {
                        FlagAsDamaged(targetInfo.ActiveGolem);
                        FlagAsHurt(targetInfo.ActiveGolem);
                    }
                    else
                    {
                        var activeAbility = targetInfo.ActiveAbility;
                        var activeStatusEffect = targetInfo.ActiveStatusEffect;
                        ICombatParticipant killer = null;
                        var target = targetInfo.ActiveGolem;

                        if (activeAbility != null)
                        {
                            killer = activeAbility.Owner;
                        }
                        if(activeStatusEffect != null)
                        {
                            killer = activeStatusEffect.Creator;
                        }

                        FlagForDeath(killer, target);
                    }
                }
            }
        }
#endregion

#region DICE ROLLING
        // Handles automatically rolling something as a debug or not
        if (!dryRun && targetInfo.primaryDieRoll == Rules.MANUAL_DIE_ROLL)
        {
            int debugRoll = DebugModule.DesiredNextDieRollValue;
            if(debugRoll >= 0)
            {
                // Somewhere in our debug-earth we chose to roll for something
                targetInfo.primaryDieRoll = debugRoll;
                DebugModule.ClearDesiredNextDieRollValue();
            }
        }
#endregion

        // Pull the HP cost before you roll!
        if(cost != null && targetInfo.ActiveGolem != null && hpCost != 0)
        {
            targetInfo.ActiveGolem.ModifyHealth(hpCost, Operation.Operation_Subtract);
        }

        // Lock in the targets and mark the ability as running
        targetInfo.ActiveAbility.IsRunning = true;

        var invocation = new ActionInvocation(environment, targetInfo.ActiveAbility);
        yield return invocation.Run();

        if (invocation.State == ActionInvocation.InvocationState.Complete)
        {
            // Charge only if this was run online
            if(cost != null)
            {
                targetInfo.ActiveParticipant.Army.ModifyAP(-(cost.Value.apCost.Current));
                targetInfo.ActiveParticipant.Army.ModifyMana(-(cost.Value.manaCost.Current));
            }

            // Mark the targets as done
            for (int i = 0; i < targetInfo.Targets.Count; i++)
            {
                targetInfo.Targets[i].resolved = true;
            }

            targetInfo.ActiveAbility.IsRunning = false;
            targetInfo.ActiveAbility.IgnoreCooldownCosts = false;
            if (targetInfo.ActiveGolem != null && targetInfo.ActiveAbility == targetInfo.ActiveGolem.colossusObliterateAbility)
            {
                targetInfo.ActiveGolem.colossusObliterateAbility.moveAbility.IgnoreCooldownCosts = false;
            }

            string results = targetInfo.DebugResultString();
            log.Warn(results);

            var hud = GetGameRootHelper.GetGameRoot(LazySingletonBehavior<UIManager>.Instance.Root).GetHudScreenBranch();
            if(!dryRun && hud.gameSuperViewModule != null && CurrentArmyOrder != -1)
            {
                string activePlayer = Strings.T("P") + (CurrentActiveArmy.PlayerNumber + 1).ToString();
                var targets = targetInfo.GetTargetList(activePlayer);
                hud.gameSuperViewModule.UpdateBattleLog(activePlayer, targetInfo.ActiveGolem, targetInfo.ActiveAbility, targetInfo.TargetRegion,
                    targets, targetInfo.ActiveParticipant, targetInfo.ActiveRegion);
            }
        }
        else if (invocation.State == ActionInvocation.InvocationState.Error)
        {
            targetInfo.ActiveAbility.IsRunning = false;

            string error = targetInfo.ActiveAbility.Name + " Ability failed";
            if (invocation.Error != null)
            {
                error = error + ": " + invocation.Error.ToString();
            }
            log.Error(error);
        }
        else
        {
            targetInfo.ActiveAbility.IsRunning = false;

            string error = targetInfo.ActiveAbility + " ended with unrecognized invocation state: " + invocation.State;
            log.Error(error);
        }
        lastTargetInfo = targetInfo;

        targetInfoStack.Remove(targetInfo);
        if(targetInfoStack.Count == 0)
        {
            lastTargetInfo.currentTargetIndex = 0;

            log.Debug("Deploying AbilityDoneMessage");
            LazySingletonBehavior<UIManager>.Instance.DeployMessage(new AbilityDoneMessage(lastTargetInfo, dryRun));
        }
        else
            log.Warn("Standard Targeting Pop " + targetInfoStack.Count);

        abilityActive = false;
        Modification.MarkAllModificationsDirty();
    }

    /// <summary>
    /// Synchronization RPC to ensure that charge actions happen together since they are in a coroutine.
    /// Since the ActiveAction is still executing on the host side at the time of the charge everything
    /// needs to be synchronized up with the client performing the actuall action sequence.
    /// </summary>
    [RPC]
    public void FinishChargeActions(string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (Network.isServer)
            {
                thisNetworkView.RPC("FinishChargeActions", RPCMode.OthersBuffered, Network.player.guid);
            }

            StartCoroutine(EvaluateChargeActions(lastTargetInfo));
        }
        else
        {
            thisNetworkView.RPC("FinishChargeActions", RPCMode.Server, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Called on all machines for ability charge that can be manually sequenced instead
    /// of j6st using random impulse on colliders.
    /// NOTE: you MUST invoke an event of type target at the end.
    /// </summary>
    public IEnumerator EvaluateChargeActions(TargetingInfo targetInfo)
    {
        if (targetInfo.chargeData != null)
        {
            bool iOwnAttacker = Network.connections.Length < 1 || targetInfo.chargeData.attacker.Army == GetArmy(Network.player.guid);
            LazySingletonBehavior<UIManager>.Instance.DeployMessage(new EvaluateChargeMessage(targetInfo.ActiveAbility, targetInfo.chargeData, iOwnAttacker));
        }
        else if(Network.isServer)
        {
            FinishPushActions(Network.player.guid);
        }

        yield break;
    }

    /// <summary>
    /// Synchronization RPC to ensure that push actions happen together since they are in a coroutine.
    /// Since the ActiveAction is still executing on the host side at the time of the pull the end resulting
    /// displacement needs to let the movement manager execute to completion and then total up all the current 
    /// displacements to figure out where we were in the map and then see if it's cool where we end up.
    /// </summary>
    [RPC]
    public void FinishPushActions(string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (Network.isServer)
            {
                thisNetworkView.RPC("FinishPushActions", RPCMode.OthersBuffered, Network.player.guid);
            }

            StartCoroutine(EvaluatePushActions(lastTargetInfo));
        }
        else
        {
            thisNetworkView.RPC("FinishPushActions", RPCMode.Server, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Called on all machines since all of them will be active in the execution of the push process.
    /// NOTE: you MUST invoke an event of type target at the end.
    /// </summary>
    public IEnumerator EvaluatePushActions(TargetingInfo targetInfo)
    {
        if (targetInfo.pushData.Count == 0 && Network.isServer)
        {
            FinishTeleportActions(Network.player.guid);
        }
        // for each push, hand off an animation request to the ui
        for (var i = 0; i < targetInfo.pushData.Count; ++i)
        {

            var pushData = targetInfo.pushData[i];
            if (pushData != null)
            {
                if (!pushData.pushed.Alive)
                {
                    log.Debug("GameModel::EvaluatePushActions: Skipping dead Golem " + pushData.pushed.Name);
                    continue;
                }

                bool iOwnAttacker = Network.connections.Length < 1 || pushData.attacker.Army == GetArmy(Network.player.guid);
                var moveType = pushData.pushed.GetGolemMovementType(0);
                Region directedRegion = null;

                if (pushData.pushBehavior != PushBehavior.PushBehavior_Chosen && pushData.pushBehavior != PushBehavior.PushBehavior_Drag)
                {
                    // Total up all the displacements to see where you end up
                    Region startingRegion = pushData.pushed.CurrentLocation == null ? pushData.pushed.LastLocation : pushData.pushed.CurrentLocation;

                    directedRegion = startingRegion;
                    Region lastDirectedRegion = null;
                    Region lastValidRegion = null;
                    bool ignoreEnd = false;

                    Vector3 directedVector = Vector3.zero;
                    if (pushData.pushBehavior == PushBehavior.PushBehavior_Random)
                    {
                        // Calculate a random direction to push this golem on the first step
                        directedVector = Rules.GetRandomDirection(activeMap, pushData.pushed, pushData.pushed.CurrentLocation);
                    }

                    for (int j = 0; j < pushData.distance; ++j)
                    {
                        switch (pushData.pushBehavior)
                        {
                            case PushBehavior.PushBehavior_Random:
                            case PushBehavior.PushBehavior_Directional:
                            case PushBehavior.PushBehavior_Home:
                            case PushBehavior.PushBehavior_Pull:
                            case PushBehavior.PushBehavior_AttackerToTarget:
                                ignoreEnd = false;
                                if(HACK_enablePushThroughDislacement && j < pushData.distance - 1 && directedRegion != null) 
                                {
                                    ignoreEnd = (lastDirectedRegion == directedRegion);
                                    lastDirectedRegion = directedRegion;
                                }
                                directedRegion = Rules.GetDisplacementRegionDirectional(
                                    pushData.ability,
                                    pushData.pushBehavior,
                                    activeMap,
                                    pushData.attacker,
                                    pushData.attacker.CurrentLocation,
                                    pushData.target,
                                    pushData.target.CurrentLocation,
                                    pushData.pushed,
                                    directedRegion,
                                    directedVector,
                                    ignoreEnd);

                                if(directedRegion != null && directedRegion.CanEndHere(pushData.pushed, MovementType.MovementType_Walk))
                                {
                                    lastValidRegion = directedRegion;
                                }

                                if (directedRegion != null)
                                {
                                    log.Info("PUSH RESULT: " + directedRegion.mapIndex.x + ", " + directedRegion.mapIndex.y);
                                }
                                break;
                        }
                    }

                    // If you didn't end up anywhere valid in the end, end up with the last
                    // valid region or use the starting region if you never had a valid
                    // region for the entire amount of the pushes
                    if(directedRegion == null || !directedRegion.CanEndHere(pushData.pushed, MovementType.MovementType_Walk))
                    {
                        directedRegion = lastValidRegion == null ? startingRegion : lastValidRegion;
                    }
                }

                LazySingletonBehavior<UIManager>.Instance.DeployMessage(
                    new EvaluatePushMessage(
                        pushData.ability,
                        pushData.attacker,
                        pushData.pushed,
                        moveType,
                        pushData.distance,
                        pushData.pushBehavior,
                        iOwnAttacker,
                        directedRegion,
                        null));
            }
        }

        yield break;
    }

    /// <summary>
    /// Synchronization RPC to ensure that teleport actions happen together since they are in a coroutine.
    /// Since the ActiveAction is still executing on the host side at the time of the movement the end resulting
    /// displacement needs to let the movement manager execute to completion and then total up all the current 
    /// displacements to figure out where we were in the map and then see if it's cool where we end up.
    /// </summary>
    [RPC]
    public void FinishTeleportActions(string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            if (Network.isServer)
            {
                thisNetworkView.RPC("FinishTeleportActions", RPCMode.OthersBuffered, Network.player.guid);
            }

            StartCoroutine(EvaluateTeleportActions(lastTargetInfo));
        }
        else
        {
            thisNetworkView.RPC("FinishTeleportActions", RPCMode.Server, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Called on all machines since all of them will be active in the execution of the movement process.
    /// NOTE: you MUST invoke an event of type target at the end.
    /// </summary>
    public IEnumerator EvaluateTeleportActions(TargetingInfo targetInfo)
    {
        if (targetInfo.teleportData.Count == 0)
        {
            // Broadcast that this ability is done since there was no target invocation at all
            BroadcastUIDone(name);
        }

        // for each movement, hand off an animation request to the ui
        for (var i = 0; i < targetInfo.teleportData.Count; ++i)
        {

            var teleportData = targetInfo.teleportData[i];
            if (teleportData != null)
            {
                if (!teleportData.target.Alive)
                {
                    continue;
                }

                bool iOwnAttacker = Network.connections.Length < 1 || teleportData.attacker.Army == GetArmy(Network.player.guid);

                LazySingletonBehavior<UIManager>.Instance.DeployMessage(
                    new EvaluateTeleportMessage(
                        teleportData.ability,
                        teleportData.target,
                        teleportData.regionCover,
                        iOwnAttacker));
            }
        }
        yield break;
    }

#region PICKUP AND DROPPING RELICS                
    [RPC]
    public void PickUpRelic(int golemId, int regionId, int inactiveRelicIndex, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            var golem = GetGolem(golemId);
            if(golem == null)
            {
                log.Error("PickUpRelic could not get Golem " + golemId);
                return;
            }

            var region = GetRegionByPID(regionId);
            if(region == null)
            {
                log.Error("PickUpRelic could not get region " + regionId);
                return;
            }

            golem.PickUpRelic(region, inactiveRelicIndex);
            golem.Army.ModifyAP(-1);

            if (Network.isServer)
            {
                serverLog.Info(string.Format("PickUpRelic,{0},{1},{2}", golemId, regionId, inactiveRelicIndex));
                thisNetworkView.RPC("PickUpRelic", RPCMode.OthersBuffered, golemId, regionId, inactiveRelicIndex, Network.player.guid);
            }
        }
        else
        {
            thisNetworkView.RPC("PickUpRelic", RPCMode.Server, golemId, regionId, inactiveRelicIndex, ServerManager.hostPlayer);
        }
    }

    [RPC]
    public void DropRelic(int golemId, int regionId, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            var golem = GetGolem(golemId);
            if(golem == null)
            {
                log.Error("PickUpRelic could not get Golem " + golemId);
                return;
            }

            Region region = GetRegionByPID(regionId);

            golem.DropRelic(region);

            if (Network.isServer)
            {
                serverLog.Info(string.Format("DropRelic,{0},{1}", golemId, regionId));
                thisNetworkView.RPC("DropRelic", RPCMode.OthersBuffered, golemId, regionId, Network.player.guid);
            }
        }
        else
        {
            thisNetworkView.RPC("DropRelic", RPCMode.Server, golemId, regionId, ServerManager.hostPlayer);
        }
    }
#endregion

#region SCENARIO VARIABLES
    /// <summary>
    /// Sets an int value on a var in the current led scenario
    /// </summary>
    [RPC]
    public void SetScenarioIntVar(string varName, int val, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            scenarioIntVars[varName] = val;

            if (Network.isServer)
            {
                serverLog.Info(string.Format("SetScenarioIntVar,{0},{1}", varName, val));
                thisNetworkView.RPC("SetScenarioIntVar", RPCMode.OthersBuffered, varName, val, Network.player.guid);
            }
        }
        else
        {
            thisNetworkView.RPC("SetScenarioIntVar", RPCMode.Server, varName, val, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Sets a string value on a var in the current led scenario
    /// </summary>
    [RPC]
    public void SetScenarioStringVar(string varName, string val, string sendingPlayer)
    {
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            scenarioStringVars[varName] = val;

            if (Network.isServer)
            {
                serverLog.Info(string.Format("SetScenarioStringVar,{0},{1}", varName, val));
                thisNetworkView.RPC("SetScenarioStringVar", RPCMode.OthersBuffered, varName, val, Network.player.guid);
            }
        }
        else
        {
            thisNetworkView.RPC("SetScenarioStringVar", RPCMode.Server, varName, val, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Returns a string value from the scenario that is led
    /// </summary>
    public string GetScenarioStringVar(string varName)
    {
        string outVar = string.Empty;
        if(!scenarioStringVars.TryGetValue(varName, out outVar))
        {
            log.Debug("Tried to get Scenario string var " + varName + ", but there was no value for that key!");
        }

        return outVar;
    }

    /// <summary>
    /// Returns an int value from the scenario that is led
    /// </summary>
    public int GetScenarioIntVar(string varName)
    {
        int outVar = 0;
        if(!scenarioIntVars.TryGetValue(varName, out outVar))
        {
            log.Debug("Tried to get Scenario int var " + varName + ", but there was no value for that key!");
        }

        return outVar;
    }
#endregion

#region SELECTION BROADCASTS
    public void BroadcastGolemCreated(Golem g)
    {
        if (OnGolemCreated != null)
        {
            OnGolemCreated.Invoke(g);
        }
    }

    /// <summary>
    /// Broadcast from the UI what golem was selected
    /// </summary>
    /// <param name="g"></param>
    public void BroadcastGolemSelected(Golem g)
    {
        NetworkBroadcastGolemSelected(g.PID, Network.player.guid);
    }

    /// <summary>
    /// Broadcast from the UI what golem was selected 
    /// </summary>
    [RPC]
    public void NetworkBroadcastGolemSelected(int pid, string sendingPlayer)
    {
        log.Info(sendingPlayer + " " + "NetworkBroadcastGolemSelected");
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            var g = GetGolem(pid);
            if(g == null)             
            {
                log.Error("NetworkBroadcastGolemSelected couldn't find Golem " + pid);
                return;
            }

            if (OnGolemSelected != null)
            {
                OnGolemSelected.Invoke(g);
            }

            if (Network.isServer)
            {
                serverLog.Info(string.Format("NetworkBroadcastGolemSelected,{0}", pid));
                thisNetworkView.RPC("NetworkBroadcastGolemSelected", RPCMode.OthersBuffered, pid, Network.player.guid);
            }
        }
        else
        {
            thisNetworkView.RPC("NetworkBroadcastGolemSelected", RPCMode.Server, pid, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Broadcast from the UI what region was selected
    /// </summary>
    public void BroadcastRegionSelected(Region r)
    {
        NetworkBroadcastRegionSelected(r.PID, Network.player.guid);
    }

    /// <summary>
    /// Broadcast from the UI what region was selected
    /// </summary>
    [RPC]
    public void NetworkBroadcastRegionSelected(int pid, string sendingPlayer)
    {
        log.Info(sendingPlayer + " " + "NetworkBroadcastRegionSelected");
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            var r = GetRegionByPID(pid);
            if (r == null)
            {
                log.Error("NetworkBroadcastRegionSelected couldn't find Region " + pid);
                return;
            }

            if (OnRegionSelected != null)
            {
                OnRegionSelected.Invoke(r);
            }

            if (Network.isServer)
            {
                serverLog.Info(string.Format("NetworkBroadcastRegionSelected,{0}", pid));
                thisNetworkView.RPC("NetworkBroadcastRegionSelected", RPCMode.OthersBuffered, pid, Network.player.guid);
            }
        }
        else
        {
            thisNetworkView.RPC("NetworkBroadcastRegionSelected", RPCMode.Server, pid, ServerManager.hostPlayer);
        }
    }

    /// <summary>
    /// Broadcast from the UI what construct was selected
    /// </summary>
    /// <param name="c"></param>
    public void BroadcastConstructSelected(Construct c)
    {
        NetworkBroadcastConstructSelected(c.PID, Network.player.guid);
    }

    /// <summary>
    /// Broadcast from the UI what construct was selected
    /// </summary>
    [RPC]
    public void NetworkBroadcastConstructSelected(int pid, string sendingPlayer)
    {
        log.Info(sendingPlayer + " " + "NetworkBroadcastConstructSelected");
        if (sendingPlayer == ServerManager.hostPlayer)
        {
            var c = GetConstruct(pid);
            if(c == null)
            {
                log.Error("NetworkBroadcastConstructSelected couldn't find Construct " + pid);
                return;
            }

            if (OnConstructSelected != null)
            {
                OnConstructSelected.Invoke(c);
            }

            if (Network.isServer)
            {
                serverLog.Info(string.Format("NetworkBroadcastConstructSelected,{0}", pid));
                thisNetworkView.RPC("NetworkBroadcastConstructSelected", RPCMode.OthersBuffered, pid, Network.player.guid);
            }
        }
        else
        {
            thisNetworkView.RPC("NetworkBroadcastConstructSelected", RPCMode.Server, pid, ServerManager.hostPlayer);
        }
    }
#endregion

    /// <summary>
    /// Broadcast from the UI that the UI is done processing result messages and
    /// clients should anim-ate and process what has happened leading up to this call.
    /// (Remove float texts, lock in results)
    /// </summary>
    public void BroadcastUIDone(string debugModuleName)
    {
        NetworkBroadcastUIDone(Network.player.guid, debugModuleName);
    }
}
