/*
 * Resolves a charge on the board. SetData finds the charging golem from the ability's owner and
 * queues a move for each target golem whose destination differs from where it stands. It then
 * queues the charge into the goal region or, failing that, the adjacent region, and runs the queue
 * as one composite action in a coroutine. A pooled map flood shows the allowed destinations,
 * darkening the rest, and draws arrow paths: green for the charger and red for pushed golems.
 * After the moves finish, regions the charger can no longer fit are pruned from the recorded
 * flood; when the local player owns the attack, region selects and confirm presses pick a
 * destination, and a confirm once one is set broadcasts that this UI is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ActionEngine;
using GolemArcana;
using static Pathing;
using Localize;
using UnityEngine;

public class GolemChargeResolutionModuleV6 : UIModule
{
    // Action data
    private Ability ability;
    /// <summary>
    /// Holds the target golems keyed to their destination regions (targets), plus the charge's
    /// goalRegion and adjacentRegion; both the fit checks and the destination flood are built from
    /// it.
    /// </summary>
    private ChargeAction.ChargeData chargeData;
    /// <summary>
    /// Gates all input handling: only when true do region selects and confirm presses change the
    /// destination or finish the module.
    /// </summary>
    private bool isAttackerOwner;

    // Helper Items
    private Knight knight;
    private Golem golem;
    private GameRoot gameRoot;
    private GameModel gameModel;
    private MapFlood mapFlood;
    private CallToActionWidget callToActionWidget;
    private FocusCameraManagerV5 focusCamera;
    /// <summary>
    /// One composite shared by SetData and DisplacementActionRoutine; displacement moves are added
    /// to it ahead of the charge.
    /// </summary>
    private CompositeAction compositeMove = new CompositeAction("ChargeResolutionCompositeMove");
    /// <summary>
    /// Last destination set built by UpdateMovementFlood. Once it exists, CanSelect accepts only
    /// its regions, and DisplacementActionRoutine prunes it in place.
    /// </summary>
    private PathResult lastFlood;
    /// <summary>
    /// Written by UpdateMovementPath and read by PathComplete to choose the path colour and whether
    /// to keep the arrows, so it reflects the golem of the most recent UpdateMovementPath call.
    /// </summary>
    private bool pathingAttackerGolem;

    /// <summary>
    /// Arrow objects of the charger's latest drawn path, kept so ChargeRegionSelected can clear
    /// them before a new path is drawn.
    /// </summary>
    private List<GameObject> attackerGolemPath;

    /// <summary>
    /// Region previewed by the last select; a second select or a confirm on this same region
    /// commits it as directedRegion.
    /// </summary>
    private Region lastRegionSelected;

    /// <summary>
    /// Committed destination of the charger. While it is non-null, region selects are ignored and a
    /// confirm finishes the module.
    /// </summary>
    Region directedRegion;

    public static GolemChargeResolutionModuleV6 CreateMe()
    {
        return GetModuleByType<GolemChargeResolutionModuleV6>(null);
    }

    // Called From Game Root
    public void SetData(Ability ability, ChargeAction.ChargeData chargeData, bool isAttackerOwner)
    {
        // Set Action data
        this.ability = ability;
        this.chargeData = chargeData;
        this.isAttackerOwner = isAttackerOwner;

        // Store Game Root and associated Helper items
        gameRoot = UIManager.Instance.Root as GameRoot;
        gameModel = gameRoot.GetGameModel();
        focusCamera = gameRoot.FocusCameraManager;
        focusCamera.IsOffset(this, true);

        // Knight or Attacker?
        knight = ability.Owner as Knight;
        golem = ability.Owner as Golem;

        Relic relic = ability.Owner as Relic;

        // Ability can be owned by golem, knight, or relic
        if (golem == null)
        {
            if (knight != null)
            {
                golem = knight.Golem;
            }
            else if (relic != null)
            {
                golem = relic.Golem;
            }
        }

        // Focus Camera on player charging golem
        focusCamera.AddPointOfInterest(this, golem);

        callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;

        // Get the path flood associated with this C2A message
        if (mapFlood != null)
        {
            // A flood still held from an earlier use is returned to the pool before a fresh one is
            // taken, so the module never holds two.
            gameModel.activeMap.PoolMapFlood(mapFlood);
            mapFlood = gameModel.activeMap.GetMapFlood();
        }
        else
        {
            mapFlood = gameModel.activeMap.GetMapFlood();
        }

        const int defaultLayer = 0;
        // Puts the flood on Unity's layer 0, the built-in Default layer.
        mapFlood.gameObject.layer = defaultLayer;

        SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);

        // Apply displacements
        List<Golem> golems = new List<Golem>(chargeData.targets.Keys);
        // Keys are copied to a list before iterating. Each moving target gets its red path drawn
        // and is either displaced at once or queued.
        for (int i = 0; i < golems.Count; ++i)
        {
            Golem displacedGolem = golems[i];

            Region region = chargeData.targets[displacedGolem];
            // Ignore golems that are not going anywhere
            if (region == displacedGolem.CurrentLocation)
            {
                continue;
            }

            MovementType displaceMovementType = displacedGolem.GetGolemMovementType();

            UpdateMovementPath(displaceMovementType, displacedGolem, region);

            // Colossus targets are not queued: their displacement is sent straight to the game
            // model with the local player's guid.
            if (displacedGolem.golemClass == GolemClass.GolemClass_Colossus)
            {
                gameModel.DisplaceGolem(displacedGolem.PID, region.PID, (int)displaceMovementType, Network.player.guid);
                SoundManager.PlaySound(SoundConstants.SFX_GOLEM_PUSH_COMPLETE_00);
            }
            else
            {
                // Other targets get a TargetingInfo for their displacement movement, and their
                // move is bracketed by matching Push and Pop TargetGolem actions on that same
                // targeting.
                TargetingInfo targeting = new TargetingInfo(gameModel, displacedGolem.GetGolemMovementForDisplacement(displaceMovementType));

                compositeMove.AddChild(new TargetGolem(gameModel, targeting, TargetGolem.TargetAction.PushTargeting));
                compositeMove.AddChild(new MoveAction(displacedGolem, region, displaceMovementType, true, false, false, false, false, null));
                compositeMove.AddChild(new TargetGolem(gameModel, targeting, TargetGolem.TargetAction.PopTargeting));
            }
        }

        // Apply CHARGE
        GolemMovement charge = golem.GetGolemMovement();

        // True only when the goal region is obstructed and the charger is a Colossus. In that case
        // the obliterate ability carries the charge movement and the goal is taken without a fit
        // check.
        bool isColossus = chargeData.goalRegion.CurrentObstructionSize > 0 && golem.golemClass == GolemClass.GolemClass_Colossus;

        if (isColossus)
        {
            golem.colossusObliterateAbility.moveAbility = charge;
        }

        // Try Goal first
        if (isColossus || CouldFit(chargeData.goalRegion, golem, chargeData))
        {
            // Both charge branches flag the movement as a charge and skip its end-here check
            // before queuing Push, SetIsRunning(true), the ability, SetIsRunning(false) and Pop,
            // in that order.
            charge.skipEndHereCheck = true;
            charge.isCharge = true;
            directedRegion = chargeData.goalRegion;
            UpdateMovementPath(charge.MoveType, golem, directedRegion);

            Ability activeAbility = isColossus ? golem.colossusObliterateAbility : (Ability)charge;

            TargetingInfo targeting = new TargetingInfo(gameModel, activeAbility);
            targeting.SetTarget(directedRegion);

            compositeMove.AddChild(new TargetGolem(gameModel, targeting, TargetGolem.TargetAction.PushTargeting));
            compositeMove.AddChild(new SetIsRunning(activeAbility, true));
            compositeMove.AddChild(activeAbility);
            compositeMove.AddChild(new SetIsRunning(activeAbility, false));
            compositeMove.AddChild(new TargetGolem(gameModel, targeting, TargetGolem.TargetAction.PopTargeting));
        }
        // Then try adjacent
        else if (CouldFit(chargeData.adjacentRegion, golem, chargeData))
        {
            charge.skipEndHereCheck = true;
            charge.isCharge = true;

            directedRegion = chargeData.adjacentRegion;
            UpdateMovementPath(charge.MoveType, golem, directedRegion);

            TargetingInfo targeting = new TargetingInfo(gameModel, charge);
            targeting.SetTarget(directedRegion);

            compositeMove.AddChild(new TargetGolem(gameModel, targeting, TargetGolem.TargetAction.PushTargeting));
            compositeMove.AddChild(new SetIsRunning(charge, true));
            compositeMove.AddChild(charge);
            compositeMove.AddChild(new SetIsRunning(charge, false));
            compositeMove.AddChild(new TargetGolem(gameModel, targeting, TargetGolem.TargetAction.PopTargeting));
        }
        // Pat on the back for charging where you are
        else
        {
            directedRegion = golem.CurrentLocation;
            // Neither region fits, so the charger's own region becomes the destination and nothing
            // is queued for it.
            log.Debug("Charge failed to place attacker " + golem.Name + " in either goal: " + chargeData.goalRegion.Name + " or adjacent: " + chargeData.adjacentRegion.Name);
        }

        // With nothing queued (no moving targets and no fitting region), no coroutine starts and
        // lastFlood is not pruned.
        if (compositeMove.ChildCount > 0)
        {
            StartCoroutine(DisplacementActionRoutine());
        }

        HandleVisibility();
    }


    #region Overrides

    protected override void OnPooled()
    {
        // The flood goes back to the active map's pool only when the game model is known;
        // otherwise the error is logged and mapFlood stays set.
        if (this.mapFlood != null)
        {
            if (gameModel != null)
            {
                gameModel.activeMap.PoolMapFlood(this.mapFlood);
                this.mapFlood = null;
            }
            else
            {
                Debug.LogError("Game Model is NULL can't pull MAP FLOOD!");
            }
        }

        if (focusCamera != null)
        {
            focusCamera.UnregisterModule(this);
        }

        if (callToActionWidget != null)
        {
            callToActionWidget.Hide();
        }

        base.OnPooled();
    }

    protected override void HandleVisibility()
    {
        bool wasVisible = SetRepresentationActive(this.Visible);

        if (wasVisible && this.Visible)
        {
            Refresh();
        }

        // The flood object's active state follows Visible, so a hidden module shows no flood on
        // the map.
        if (this.mapFlood != null)
        {
            if (this.Visible)
            {
                this.mapFlood.gameObject.SetActive(true);
            }
            else
            {
                this.mapFlood.gameObject.SetActive(false);
            }
        }

        // Listen for prefab ready if representation was turned on
        // and needs to create it's Objects
        if (wasVisible && this.representationOn)
        {
            this.StartCoroutine(this.HandleVisibilityTriggers());
        }
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        {
            // Object selects are handled and returned before the base class sees them. From
            // ButtonMessages only confirm clicks are diverted, so other presses and all other
            // messages fall through to base.HandleMessage.
            ObjectSelectMessage message = coreMessage as ObjectSelectMessage;
            if (message != null)
            {
                HandleObjectSelectMessage(message);
                return;
            }
        }

        {
            ButtonMessage message = coreMessage as ButtonMessage;
            if (message != null)
            {
                if (message.ConfirmClicked)
                {
                    HandleConfirmMessage(message);
                    return;
                }
            }
        }
        
        base.HandleMessage(coreMessage);
    }

    #endregion

    #region Message Handling

    private void HandleObjectSelectMessage(ObjectSelectMessage message)
    {
        // Trace with confirm held: a select on region A first previews A, making
        // lastRegionSelected A. The second call then finds A equal to lastRegionSelected and
        // commits it, so one held select both previews and commits.
        if (this.isAttackerOwner && message.IsRegion && this.directedRegion == null)
        {
            ChargeRegionSelected(message.Region);
            // Also handle directly the case where the user began his drag on a region but then
            // switches to 2 fingered rotation, which causes the first region to not be registered
            if (lastRegionSelected != null && message.ConfirmHeld && this.directedRegion == null)
            {
                ChargeRegionSelected(lastRegionSelected);
            }
        }
        // The select is consumed whether or not it was used, including when a destination is
        // already set.
        message.Consumed = true;
    }

    public void HandleConfirmMessage(ButtonMessage message)
    {
        // If we are the attacker then user is confirming the attack
        if (this.isAttackerOwner)
        {
            // Only proceed if a region has already been selected
            if (directedRegion != null)
            {
                gameModel.BroadcastUIDone(this.name);
            }
            else if (lastRegionSelected != null && directedRegion == null)
            {
                ChargeRegionSelected(lastRegionSelected);
            }
        }
        message.Consumed = true;
    }

    #endregion

    #region Toggling Visibility

    private void Refresh()
    {
        // Clears arrows and flood colours, then rebuilds the destination set, which also replaces
        // lastFlood.
        if (mapFlood != null)
        {
            mapFlood.ClearArrowPath(null);
            mapFlood.ClearAllRegionFloods();

            UpdateMovementFlood();
        }

        if (focusCamera != null)
        {
            focusCamera.ClearPointsOfInterest(this);
        }

        // The call-to-action is hidden when the game model is missing or cannot control the
        // ability's owner.
        if (gameModel == null || !gameModel.CanControl(ability.Owner))
        {
            if (callToActionWidget != null)
            {
                callToActionWidget.Hide();
            }
        }
    }

    #endregion

    private IEnumerator DisplacementActionRoutine()
    {
        // Runs the whole composite in the game environment and waits for it to finish before
        // pruning.
        var invocation = new ActionEngine.ActionInvocation(gameModel.Environment, compositeMove);
        yield return invocation.Run();

        Modification.MarkAllModificationsDirty();

        if (lastFlood != null)
        {
            // Walks backwards so RemoveAt never shifts entries not yet visited. regionList and
            // pathingData are removed at the same index so they stay aligned.
            for (var i = lastFlood.regionList.Count - 1; i >= 0; i--)
            {
                var region = lastFlood.regionList[i];
                // The charger's current region is kept even when CanFit would reject it.
                if (region != golem.CurrentLocation && !region.CanFit(golem))
                {
                    lastFlood.regionList.RemoveAt(i);
                    lastFlood.pathingData.RemoveAt(i);
                    if (mapFlood != null)
                    {
                        mapFlood.SetFloodColor(region, MapFlood.darkenColor, MapFlood.darkenColor);
                    }
                }
            }

            // Example: goal and adjacent were recorded; the charger now stands in the goal, and
            // the adjacent cannot fit it. One region is left, so the destination becomes the
            // current region and the player is asked to confirm.
            if (lastFlood.regionList.Count <= 1)
            {
                directedRegion = golem.CurrentLocation;
                callToActionWidget.SetData(Strings.T("CONFIRM TO CONTINUE"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
            }
        }
    }

    private void UpdateMovementFlood()
    {
        mapFlood.ClearAllRegionFloods();

        // The adjacent region is added first, then the goal; the adjacent region also counts when
        // the charger already stands in it.
        PathResult path = new PathResult(new List<Region>(), new List<GridPathData>(), true);

        if (CouldFit(chargeData.adjacentRegion, golem, chargeData) || chargeData.adjacentRegion == golem.CurrentLocation)
        {
            path.regionList.Add(chargeData.adjacentRegion);
        }

        if (CouldFit(chargeData.goalRegion, golem, chargeData))
        {
            path.regionList.Add(chargeData.goalRegion);
        }

        // With no region in the set, the charger's own region becomes the destination and every
        // map region is darkened.
        if (path.regionList.Count == 0)
        {
            directedRegion = golem.CurrentLocation;
        }

        // One default GridPathData per region keeps pathingData the same length as regionList,
        // which the index-based removal in DisplacementActionRoutine relies on.
        for (var i = 0; i < path.regionList.Count; i++)
        {
            path.pathingData.Add(new GridPathData());
        }

        FloodComplete(path);
    }

    private void FloodComplete(PathResult path)
    {
        // Stored as lastFlood, which makes CanSelect restrict selection to these regions.
        lastFlood = path;
        Region[,] allRegions = gameModel.activeMap.MapRegions;
        int widthMax = allRegions.GetLength(0);
        int heightMax = allRegions.GetLength(1);
        for (int i = 0; i < widthMax; ++i)
        {
            for (int j = 0; j < heightMax; ++j)
            {
                // Each map cell not in the set is darkened; cells in the set keep their colour.
                if (!path.regionList.Contains(allRegions[i, j]))
                {
                    mapFlood.SetFloodColor(allRegions[i, j], MapFlood.darkenColor, MapFlood.darkenColor);
                }
            }
        }
    }


    private void UpdateMovementPath(MovementType movementType, Golem g, Region region)
    {
        // Determine if it is the displaced golem or Attacker
        if (g == golem)
        {
            pathingAttackerGolem = true;
        }
        else
        {
            pathingAttackerGolem = false;
        }

        // Check if selected region is valid
        if (pathingAttackerGolem && !CanSelect(region))
        {
            callToActionWidget.SetData(Strings.T("GOLEM CANNOT CHARGE HERE"), CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
            List<Region> path = new List<Region>();
            path.Add(region);
            attackerGolemPath = mapFlood.ConstructMovementLinePath(path, Color.red);
            return;
        }

        // Determines te actual physical path of the golem and adds it into a line flood
        const int minSpread = 1;
        const int dashLevel = 0;
        const bool ignoreFriends = true;
        // The found path is delivered to PathComplete.
        gameModel.activeMap.FindPath(new PathCompleteDelegate(PathComplete), g, movementType, 
            minSpread, dashLevel, ignoreFriends, region, true);
    }

    private void PathComplete(PathResult path)
    {
        // Drops the result once the flood has been pooled.
        if (mapFlood == null)
        {
            return;
        }

        Color pathColor = Color.red;

        // Green for attacker
        if (pathingAttackerGolem)
        {
            pathColor = Color.green;

            // Add Goal to path
            if (directedRegion != null && path.regionList[path.regionList.Count - 1] != directedRegion)
            {
                path.regionList.Add(directedRegion);
            }
        }

        List<GameObject> arrows = mapFlood.ConstructMovementLinePath(path.regionList, pathColor);

        // Only the charger's arrows are kept; arrows drawn for pushed golems are not tracked.
        if (pathingAttackerGolem)
        {
            attackerGolemPath = arrows;
        }
    }

    /// <summary>
    /// Predicts occupancy after all displacements resolve together: start from current sub-regions,
    /// add each target arriving from elsewhere, subtract each target leaving, then add the charger.
    /// </summary>
    private bool CouldFit(Region region, Golem attackerGolem, ChargeAction.ChargeData chargeData)
    {
        int predictedSize = region.OccupiedSubRegions;

        // Add up the predicted size anyone else plans to be there, since this action happens simultaneously
        List<Golem> golems = new List<Golem>(chargeData.targets.Keys);
        for (int i = 0; i < golems.Count; ++i)
        {
            Golem g = golems[i];
            Region reg = chargeData.targets[g];
            if (reg == region && !reg.ContainsGolem(g))
            {
                predictedSize += g.footprint.Size;
            }
            // Take away any golem that may be leaving the region
            if (region.ContainsGolem(g) && reg != region)
            {
                predictedSize -= g.footprint.Size;
            }
        }
        // Example: 2 occupied, a size-1 target arriving and a size-2 target leaving give 1. A
        // size-2 charger makes 3, within the limit of 4, so it fits; a size-4 charger would make 5
        // and would not.
        return predictedSize + attackerGolem.footprint.Size <= 4;
    }

    private bool CanSelect(Region region)
    {
        // Before any flood is recorded, every region is selectable.
        if (lastFlood != null)
        {
            if (lastFlood.regionList.Contains(region))
            {
                return true;
            }
            return false;
        }
        return true;
    }

    #region Charging
    void ChargeRegionSelected(Region region)
    {
        // Null and Deeps regions are ignored outright, leaving the current preview and message
        // untouched.
        if (region == null || region.CurrentTerrainType == TerrainType.TerrainType_Deeps)
        {
            return;
        }

        //
        // If we had previously clicked on the same region, then update directedRegion
        // Otherwise, we have new info that we must update
        //

        // Remove Attacker golem's path display
        if (attackerGolemPath != null)
        {
            // Clears whatever charger path was drawn last, including a red single-region line.
            mapFlood.ClearArrowPath(attackerGolemPath);
        }

        // If selecting Same Region, only fire if we can select the region, otherwise we
        // virtually do nothing
        if (lastRegionSelected == region && CanSelect(lastRegionSelected))
        {
            directedRegion = region;

            // Notify the game model what the process is so collisions can be detected
            if (region != golem.CurrentLocation)
            {
                gameModel.DisplaceGolem(golem.PID, directedRegion.PID, (int)golem.GetGolemMovementType(), Network.player.guid);
                SoundManager.PlaySound(SoundConstants.SFX_GOLEM_PUSH_COMPLETE_00);
            }

            callToActionWidget.SetData(Strings.T("CONFIRM TO CONTINUE"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
        }
        else // Fires on toggle
        {
            // A new region, or an unselectable repeat, is only previewed. UpdateMovementPath shows
            // the negative message itself for an unselectable region, so this branch adds only the
            // sound.
            lastRegionSelected = region;
            UpdateMovementPath(golem.GetGolemMovementType(), golem, lastRegionSelected);
            if (CanSelect(region))
            {
                callToActionWidget.SetData(Strings.T("CONFIRM SELECTION"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_POSITIVE_TAP_01);
            }
            else
            {
                SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
            }
        }
    }

    #endregion
}
