/*
 * Shows one ability of a relic held by a golem, shades the map regions the ability can reach, and,
 * when the local player controls the golem and the ability is not passive, runs targeting through
 * a child AbilityTargetingModuleV6. SetData must come first: it caches the game model, focus
 * camera and call-to-action widget, fills the construct or ability widget, takes a map flood and
 * wires the targeting callbacks. Each time the module turns visible, DummyDryRun and Refresh
 * redraw the flood, re-centre the camera and choose the prompt text. A chosen target is previewed
 * through a pushed TargetingInfo and a UseAbility call, and a targeting info module is opened for
 * golem targets. OnConfirm commits the ability, and OnPooled gives back the flood, the camera
 * registration and any child module.
 */
using System;
using System.Collections.Generic;
using GolemArcana;
using UnityEngine;

public class RelicAbilityModuleV6 : UIModule
{
	private static readonly string prefabName = "UIPrefabs/RelicAbilityModuleV6";

	[SerializeField]
	private GolemAbilityWidgetAnchorV6 abilityAnchor;

	[SerializeField]
	private RelicConstructAbilityWidgetAnchorV6 constructAnchor;

	[SerializeField]
	private RelicPortraitWidgetAnchorV7 portraitAnchor;

	[SerializeField]
	private UILabel abilityLabel;

	[SerializeField]
	private GameObject specialRoot;

	[SerializeField]
	private UILabel specialLabel;

	[SerializeField]
	private UILabel descriptionLabel;

	[SerializeField]
	private GameObject buffVFXPrefab;

	private Golem golem;

	private Relic relic;

	private Ability ability;

	private bool isPassive;

	private GameRoot gameRoot;

	private GameModel gameModel;

	private MapFlood mapFlood;

	private CallToActionWidget callToActionWidget;

	private FocusCameraManagerV5 focusCamera;

	private AbilityTargetingModuleV6 targetingModule;

	/// <summary>
	/// Created by SetPreviewTargeting and pushed into the game model; ClearPreviewTargeting removes
	/// it, so at most one preview is pushed at a time.
	/// </summary>
	private TargetingInfo previewTargetInfo;

	/// <summary>
	/// Child opened only when a previewed target has a golem; it is pooled and nulled in several
	/// places, so every use checks it for null first.
	/// </summary>
	private GolemAbilityTargetingInfoModuleV6 targetingInfoModule;

	private GolemInfoCarouselV6 infoCarousel;

	/// <summary>
	/// The three in-flags are set by the info module's charge, push and teleport callbacks, one at
	/// a time; while any is set, HandleVisibility still toggles the flood even though the module is
	/// Hidden, and Refresh clears all three.
	/// </summary>
	private bool inCharge;

	private bool inPush;

	private bool inTeleport;

	private string TargetingInfoBookmark()
	{
		return "targetingInfo";
	}

	public static RelicAbilityModuleV6 CreateMe()
	{
		return UIModule.GetModuleByType<RelicAbilityModuleV6>(prefabName);
	}

	/// <summary>
	/// Call before showing the module; isPassive suppresses targeting, the confirm button and the
	/// prompts.
	/// </summary>
	public void SetData(Golem golem, Relic relic, Ability ability, GolemInfoCarouselV6 infoCarousel, bool isPassive = false)
	{
		this.golem = golem;
		this.relic = relic;
		this.ability = ability;
		this.infoCarousel = infoCarousel;
		this.isPassive = isPassive;
		gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
		gameModel = gameRoot.GetGameModel();
		focusCamera = gameRoot.FocusCameraManager;
		// Registers this module with the focus camera and aims it at the golem; OnPooled
		// unregisters it.
		focusCamera.IsOffset(this, true);
		focusCamera.AddPointOfInterest(this, golem);
		abilityLabel.text = Localize.Strings.T("ABILITY");
		specialLabel.text = Localize.Strings.T("SPECIAL");
		// A relic that spawns a construct uses the construct widget, any other relic the ability
		// widget; anchors survive pooling, so CreateObject runs only on first use.
		if (string.IsNullOrEmpty(relic.SpawnedConstruct))
		{
			if (!abilityAnchor.ObjectCreated)
			{
				abilityAnchor.CreateObject();
			}
			abilityAnchor.Widget.SetData(ability, isPassive, false);
		}
		else
		{
			if (!constructAnchor.ObjectCreated)
			{
				constructAnchor.CreateObject();
			}
			constructAnchor.Widget.SetData(relic, ability);
		}
		if (!portraitAnchor.ObjectCreated)
		{
			portraitAnchor.CreateObject();
		}
		portraitAnchor.Widget.SetData(relic);
		callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;
		// On a repeated SetData the old flood goes back to the map before a new one is taken, so
		// this module holds one flood at most.
		if (mapFlood != null)
		{
			gameModel.activeMap.PoolMapFlood(mapFlood);
		}
		mapFlood = gameModel.activeMap.GetMapFlood();
		mapFlood.gameObject.layer = 0;
		UpdateMovementFlood();
		// Without control or with a passive ability targetingModule is never created here, and
		// Refresh then sets no prompt.
		if (gameModel.CanControl(golem) && !isPassive)
		{
			targetingModule = AbilityTargetingModuleV6.CreateMe();
			targetingModule.SetData(ability);
			AddChild(targetingModule);
			SetupTargetingCallbacks();
		}
		specialRoot.gameObject.SetActive(true);
		descriptionLabel.text = ability.StatModSourceDescriptionLocalize;
		// Applies the current visibility; becoming visible runs the dummy use and Refresh.
		HandleVisibility();
	}

	/// <summary>
	/// Resets Hidden because opening the targeting info module sets it to true.
	/// </summary>
	public override void OnSleep()
	{
		if (targetingInfoModule != null)
		{
			targetingInfoModule.Pool();
			targetingInfoModule = null;
		}
		ClearPreviewTargeting();
		Hidden = false;
	}

	protected override void OnPooled()
	{
		ClearPreviewTargeting();
		if (mapFlood != null)
		{
			// The flood can only be returned through the game model; without one, the flood stays
			// referenced and an error is logged.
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
		if (focusCamera != null)
		{
			focusCamera.UnregisterModule(this);
		}
		if (callToActionWidget != null)
		{
			callToActionWidget.Hide();
		}
		if (targetingInfoModule != null)
		{
			targetingInfoModule.Pool();
			targetingInfoModule = null;
		}
		base.OnPooled();
	}

	protected override void HandleVisibility()
	{
		bool changed = SetRepresentationActive(Visible);
		if (changed && Visible)
		{
			DummyDryRun();
			Refresh();
		}
		// The flood follows Visible except while the module is Hidden with no charge, push or
		// teleport step running; then it keeps its last active state.
		if (!Hidden || inCharge || inPush || inTeleport)
		{
			if (mapFlood != null)
			{
				if (Visible)
				{
					mapFlood.gameObject.SetActive(true);
				}
				else
				{
					mapFlood.gameObject.SetActive(false);
				}
			}
		}
		if (changed && representationOn)
		{
			StartCoroutine(HandleVisibilityTriggers());
		}
	}

	public override void HandleMessage(UIMessage coreMessage)
	{
		ButtonMessage buttonMessage = coreMessage as ButtonMessage;
		// Confirm is handled here only for a self-targeted, affordable ability of a controlled
		// golem; the golem is selected first, then the ability is confirmed with no manual die
		// roll.
		if (buttonMessage != null && buttonMessage.ConfirmClicked && gameModel.CanControl(golem) && !isPassive && ability.targetType == AbilityTargetAffiliationType.AbilityTargetAffiliationType_Self && CanAfford())
		{
			LazySingletonBehavior<UIManager>.Instance.DeployMessage(new ObjectSelectMessage(golem, new OIDCode(golem.OIDCode), null));
			OnConfirm(false);
			coreMessage.Consumed = true;
		}
		AbilityDoneMessage abilityDoneMessage = coreMessage as AbilityDoneMessage;
		// A finished, non-dry-run use drops the relic; the carousel is refreshed here only when no
		// targeting info module is open, since that module's end callback refreshes it itself.
		if (abilityDoneMessage != null && !abilityDoneMessage.IsDryRun)
		{
			relic.DropRelic();
			if (targetingInfoModule == null)
			{
				GolemInfoCarouselV6 firstChild = (GolemInfoCarouselV6)LazySingletonBehavior<UIManager>.Instance.GetFirstChild<GolemInfoCarouselV6>();
				if (firstChild != null)
				{
					firstChild.SetData(golem, new OIDCode(golem.OIDCode));
				}
			}
			coreMessage.Consumed = true;
		}
		// The base handler runs even for consumed messages.
		base.HandleMessage(coreMessage);
	}

	private void DummyDryRun()
	{
		// Checks the ability type, not the isPassive flag, so a non-GolemPassive ability shown as
		// passive still gets the dummy use.
		if (gameModel.CanControl(golem) && ability.type != AbilityType.AbilityType_GolemPassive)
		{
			gameModel.UseAbility(relic.PID, ability.PID, Rules.TARGET_DUMMY_ID, Rules.DEFAULT_DIE_ROLL_SUCCESS, true, false, Network.player.guid);
		}
	}

	/// <summary>
	/// Resets the in-flags, redraws the flood, re-centres the camera on the golem and picks the
	/// prompt: an unconfirmed relic asks for a scan first, then affordability is checked, then
	/// self-targeted abilities ask for Confirm, and others prompt by the targeting module's state.
	/// </summary>
	private void Refresh()
	{
		inCharge = false;
		inPush = false;
		inTeleport = false;
		if (mapFlood != null)
		{
			mapFlood.ClearArrowPath(null);
			mapFlood.ClearAllRegionFloods();
			UpdateMovementFlood();
		}
		if (focusCamera != null)
		{
			focusCamera.ClearPointsOfInterest(this);
			focusCamera.AddPointOfInterest(this, golem);
		}
		if (gameModel.CanControl(golem))
		{
			if (isPassive)
			{
				if (callToActionWidget != null)
				{
					callToActionWidget.Hide();
				}
			}
			else if (targetingModule != null)
			{
				targetingModule.SetData(ability);
				if (callToActionWidget != null)
				{
					if (!relic.IsOwnershipConfirmed)
					{
						callToActionWidget.SetData(Localize.Strings.T("SCAN RELIC TO ENABLE"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
					}
					else if (CanAfford())
					{
						if (gameModel.CanControl(golem) && !isPassive && ability.targetType == AbilityTargetAffiliationType.AbilityTargetAffiliationType_Self)
						{
							callToActionWidget.SetData(Localize.Strings.T("CONFIRM TO ACTIVATE"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
						}
						else
						{
							switch (targetingModule.GetTargetState)
							{
							case AbilityTargetingModuleV6.TargetState.REGION:
								callToActionWidget.SetData(Localize.Strings.T("TAP REGION"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
								break;
							case AbilityTargetingModuleV6.TargetState.SINGLE_GOLEM:
								callToActionWidget.SetData(Localize.Strings.T("TAP GOLEM"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
								break;
							case AbilityTargetingModuleV6.TargetState.REGION_AND_GOLEMS:
								callToActionWidget.SetData(Localize.Strings.T("TAP REGION OR GOLEM"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap);
								break;
							default:
								callToActionWidget.Hide();
								break;
							}
						}
					}
					else
					{
						string msg = Localize.Strings.T("CANNOT AFFORD");
						// The AP test is not chained to the tests below it, so a later HP, mana or
						// uses flag replaces its message; for example AP and mana both short shows
						// the mana message.
						Rules.AbilityUseStatus status = Rules.GetAbilityUseStatus(ability);
						if ((status & Rules.AbilityUseStatus.NOT_ENOUGH_AP) > Rules.AbilityUseStatus.OK)
						{
							msg = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH AP");
						}
						if ((status & Rules.AbilityUseStatus.NOT_ENOUGH_HP) > Rules.AbilityUseStatus.OK)
						{
							msg = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH HP");
						}
						else if ((status & Rules.AbilityUseStatus.NOT_ENOUGH_MANA) > Rules.AbilityUseStatus.OK)
						{
							msg = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH MANA");
						}
						else if ((status & Rules.AbilityUseStatus.NOT_ENOUGH_USES_LEFT) > Rules.AbilityUseStatus.OK)
						{
							// Current uses per round picks the text: 3 gives the count form, 0 or
							// less the shut-down text, exactly 1 the once-per-round text.
							int current = ability.UsesPerRound.Current;
							if (current > 1)
							{
								msg = Localize.Strings.T("CAN ONLY USE {0} TIMES PER ROUND", current);
							}
							else if (current < 1)
							{
								msg = Localize.Strings.T("ABILITY IS SHUT DOWN, CANNOT USE");
							}
							else
							{
								msg = Localize.Strings.T("CAN ONLY USE ONCE PER ROUND");
							}
						}
						callToActionWidget.SetData(msg, CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
					}
				}
			}
		}
		else if (callToActionWidget != null)
		{
			callToActionWidget.Hide();
		}
	}

	private void SetupTargetingCallbacks()
	{
		targetingModule.OnValidTargetSelectedCallback = delegate(ICombatParticipant target)
		{
			// Ownership and cost are checked again at selection time, and a construct relic needs
			// a region that is not null and holds no construct; otherwise targeting is cancelled.
			if (!relic.IsOwnershipConfirmed || !CanAfford())
			{
				targetingModule.OnCancel();
			}
			else if (!string.IsNullOrEmpty(relic.SpawnedConstruct) && !CanPlaceConstruct(target.CurrentLocation))
			{
				ShowInvalidTargetRegions(target.CurrentLocation, Localize.Strings.T("CANNOT TARGET. REGION ALREADY CONTAINS A CONSTRUCT."));
				targetingModule.OnCancel();
			}
			else
			{
				focusCamera.ClearPointsOfInterest(this);
				focusCamera.AddPointOfInterest(this, target.CurrentLocation);
				if (mapFlood != null)
				{
					mapFlood.ClearArrowPath(null);
				}
				Cost cost;
				// A charge costs from the golem's region to the target's; any other use costs
				// ability.CalculateCost(0).
				if (targetingModule.IsCharging)
				{
					cost = Rules.CalculateChargeCost(golem, ability, golem.CurrentLocation, target.CurrentLocation);
				}
				else
				{
					cost = ability.CalculateCost(0);
				}
				// Only the first nonzero of AP, HP and mana goes into the prompt, e.g. 2 AP plus 1
				// mana reads CONFIRM 2 AP and the upper-case ability name; with all zero it shows
				// 0 and no unit.
				int costAmount = 0;
				string costUnit = string.Empty;
				if (cost.apCost.Current > 0)
				{
					costAmount = cost.apCost.Current;
					costUnit = Localize.Strings.T("AP");
				}
				else if (cost.hpCost.Current > 0)
				{
					costAmount = cost.hpCost.Current;
					costUnit = Localize.Strings.T("HP");
				}
				else if (cost.manaCost.Current > 0)
				{
					costAmount = cost.manaCost.Current;
					costUnit = Localize.Strings.T("MANA");
				}
				List<Region> list = new List<Region>();
				list.Add(target.CurrentLocation);
				if (mapFlood != null)
				{
					mapFlood.ConstructMovementLinePath(list, Color.white);
				}
				callToActionWidget.SetData(Localize.Strings.T("CONFIRM {0} {1} {2}", costAmount, costUnit, AbilityName()), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
				// Replaces any earlier preview before opening the info module for this target.
				SetPreviewTargeting(target);
				if (targetingInfoModule != null)
				{
					targetingInfoModule.Pool();
					targetingInfoModule = null;
				}
				// The info module opens only for a golem target, and Hidden hides this module
				// while it is shown.
				if (previewTargetInfo.TargetGolem != null)
				{
					targetingInfoModule = GolemAbilityTargetingInfoModuleV6.CreateMe();
					targetingInfoModule.SetData(golem, ability, previewTargetInfo, infoCarousel, targetingModule.IsCharging, false);
					AddChild(targetingInfoModule);
					Hidden = true;
					targetingInfoModule.OnChargeCallback = delegate
					{
						inCharge = true;
						inPush = false;
						inTeleport = false;
					};
					targetingInfoModule.OnPushCallback = delegate
					{
						inCharge = false;
						inPush = true;
						inTeleport = false;
					};
					targetingInfoModule.OnTeleportCallback = delegate
					{
						inCharge = false;
						inPush = false;
						inTeleport = true;
					};
					// Shows this module again, redraws it, closes the info module, then updates
					// the carousel for a living golem or pools it if the golem died.
					targetingInfoModule.OnEndCompleteCallback = delegate
					{
						Hidden = false;
						Refresh();
						targetingInfoModule.Pool();
						targetingInfoModule = null;
						GolemInfoCarouselV6 firstChild = (GolemInfoCarouselV6)LazySingletonBehavior<UIManager>.Instance.GetFirstChild<GolemInfoCarouselV6>();
						if (firstChild != null)
						{
							if (golem.Alive)
							{
								firstChild.SetData(golem, new OIDCode(golem.OIDCode));
							}
							else
							{
								firstChild.Pool();
							}
						}
					};
					targetingInfoModule.OnDieRollCallback = delegate
					{
						targetingModule.DieRollDone = true;
					};
				}
			}
		};
		// Punch-through goes straight to OnConfirm, passing on whether a manual die roll is
		// wanted.
		targetingModule.OnValidTargetPunchThroughCallback = delegate(bool useManualDieRoll)
		{
			OnConfirm(useManualDieRoll);
		};
		targetingModule.OnGenericCantTargetCallback = delegate(ICombatParticipant target, OIDCode code)
		{
			if (target.ParticipantType == ParticipantType.ParticipantType_Golem)
			{
				Golem targetGolem = target as Golem;
				// Tapping a friendly golem shows it in the carousel instead of an error; with no
				// carousel found it falls through to the error.
				if (GolemUtils.CheckAffiliation(AbilityTargetAffiliationType.AbilityTargetAffiliationType_Friendly, golem.Army, targetGolem.Army))
				{
					GolemInfoCarouselV6 firstChild = (GolemInfoCarouselV6)LazySingletonBehavior<UIManager>.Instance.GetFirstChild<GolemInfoCarouselV6>();
					if (firstChild != null)
					{
						firstChild.SetData(target as Golem, code);
						return;
					}
				}
			}
			Region location = target.CurrentLocation;
			string failureMessage = Localize.Strings.T("CANNOT TARGET");
			ShowInvalidTargetRegions(location, failureMessage);
		};
		targetingModule.OnOutOfRangeCallback = delegate(Region location)
		{
			string failureMessage = Localize.Strings.T("OUT OF RANGE");
			ShowInvalidTargetRegions(location, failureMessage);
		};
		targetingModule.OnEmptyRegionCallback = delegate(Region location)
		{
			string failureMessage = Localize.Strings.T("EMPTY REGION");
			ShowInvalidTargetRegions(location, failureMessage);
		};
		targetingModule.OnMountainTargetedCallback = delegate(Region location)
		{
			// The region type is formatted in before the string is localized.
			string failureMessage = Localize.Strings.T(string.Format("CANNOT TARGET {0}", RegionInfoModuleV7.TypeString(location)));
			ShowInvalidTargetRegions(location, failureMessage);
		};
		targetingModule.OnLOSBlockedCallback = delegate(Region location, Region blockingRegion)
		{
			string failureMessage = Localize.Strings.T("LINE OF SIGHT BLOCKED");
			// The blocking region is highlighted, not the region that was tapped.
			ShowInvalidTargetRegions(blockingRegion, failureMessage);
		};
	}

	/// <summary>
	/// Aims the camera at the region, draws a red line to it and closes any open info module;
	/// Refresh runs before SetData, so the failure message written afterwards is the one left
	/// showing.
	/// </summary>
	private void ShowInvalidTargetRegions(Region location, string failureMessage)
	{
		focusCamera.ClearPointsOfInterest(this);
		focusCamera.AddPointOfInterest(this, location);
		List<Region> list = new List<Region>();
		list.Add(location);
		if (mapFlood != null)
		{
			mapFlood.ClearArrowPath(null);
			mapFlood.ConstructMovementLinePath(list, Color.red);
		}
		if (targetingInfoModule != null)
		{
			Hidden = false;
			Refresh();
			targetingInfoModule.Pool();
			targetingInfoModule = null;
		}
		callToActionWidget.SetData(failureMessage, CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
		SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
	}

	private string AbilityName()
	{
		return ability.NameLocalize.ToUpperInvariant();
	}

	/// <summary>
	/// The game model is touched only when a preview exists; FinishDryRun runs on the ability
	/// regardless.
	/// </summary>
	private void ClearPreviewTargeting()
	{
		if (previewTargetInfo != null)
		{
			gameModel.RemoveTargetingInfoPreview(previewTargetInfo);
		}
		previewTargetInfo = null;
		if (ability != null)
		{
			ability.FinishDryRun();
		}
	}

	private void SetPreviewTargeting(ICombatParticipant target)
	{
		ClearPreviewTargeting();
		// The ability is used against the real target PID with the default successful roll to fill
		// the preview.
		previewTargetInfo = new TargetingInfo(gameModel, ability, 0);
		previewTargetInfo.SetTarget(target, false);
		gameModel.PushTargetingInfoPreview(previewTargetInfo);
		gameModel.UseAbility(relic.PID, ability.PID, target.PID, Rules.DEFAULT_DIE_ROLL_SUCCESS, true, false, Network.player.guid);
	}

	private bool CanAfford()
	{
		// Only the AP, HP, mana and uses-left bits count; any other status bit leaves the ability
		// affordable.
		Rules.AbilityUseStatus statusToCheck = Rules.AbilityUseStatus.NOT_ENOUGH_AP | Rules.AbilityUseStatus.NOT_ENOUGH_HP | Rules.AbilityUseStatus.NOT_ENOUGH_MANA | Rules.AbilityUseStatus.NOT_ENOUGH_USES_LEFT;
		Rules.AbilityUseStatus status = Rules.GetAbilityUseStatus(ability);
		return (statusToCheck & status) == Rules.AbilityUseStatus.OK;
	}

	/// <summary>
	/// A null region counts as unable to take a construct.
	/// </summary>
	private bool CanPlaceConstruct(Region region)
	{
		if (region != null && !region.ContainsConstruct())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Affordable with range above 0 reaches every neighbour region within range; otherwise only
	/// the golem's own region, and for a construct relic only if that region holds no construct,
	/// else the list is empty and every region is darkened.
	/// </summary>
	private void UpdateMovementFlood()
	{
		if (mapFlood != null)
		{
			mapFlood.ClearAllRegionFloods();
		}
		int range = ability.range.Current;
		List<Region> list = new List<Region>();
		if (CanAfford() && range > 0)
		{
			list = gameModel.activeMap.GetNeighborRegions(golem.CurrentLocation, ability.range.Current);
		}
		else if (string.IsNullOrEmpty(relic.SpawnedConstruct))
		{
			list.Add(golem.CurrentLocation);
		}
		else if (CanPlaceConstruct(golem.CurrentLocation))
		{
			list.Add(golem.CurrentLocation);
		}
		List<GridPathData> pathData = new List<GridPathData>();
		for (int i = 0; i < list.Count; i++)
		{
			pathData.Add(new GridPathData());
		}
		PathResult path = new PathResult(list, pathData, true);
		FloodComplete(path);
	}

	/// <summary>
	/// Darkens every map region not in the path's list; listed regions keep the cleared look.
	/// Contains is a linear scan, so the work is map size times list length.
	/// </summary>
	private void FloodComplete(PathResult path)
	{
		if (mapFlood == null)
		{
			return;
		}
		Region[,] mapRegions = gameModel.activeMap.MapRegions;
		int length = mapRegions.GetLength(0);
		int length2 = mapRegions.GetLength(1);
		for (int i = 0; i < length; i++)
		{
			for (int j = 0; j < length2; j++)
			{
				if (!path.regionList.Contains(mapRegions[i, j]))
				{
					mapFlood.SetFloodColor(mapRegions[i, j], MapFlood.darkenColor, MapFlood.darkenColor);
				}
			}
		}
	}

	private void OnConfirm(bool useManualDieRoll)
	{
		// Nothing happens until the relic's ownership is confirmed.
		if (relic.IsOwnershipConfirmed)
		{
			// A base accuracy bonus of 100 or more skips the roll; e.g. 80 gives MANUAL_DIE_ROLL
			// when a manual roll was asked for and NEEDS_DIE_ROLL when not.
			int useManualRoll = ((ability.accuracyBonus.Base >= 100) ? Rules.SKIP_DIE_ROLL : (useManualDieRoll ? Rules.MANUAL_DIE_ROLL : Rules.NEEDS_DIE_ROLL));
			targetingModule.OnConfirm(useManualRoll);
			relic.UseRelic(ability);
			// The buff effect plays for self or friendly abilities and for range-0 region
			// abilities, attached to the golem's transform 20 units below its origin.
			if (ability.targetType == AbilityTargetAffiliationType.AbilityTargetAffiliationType_Self || ability.targetType == AbilityTargetAffiliationType.AbilityTargetAffiliationType_Friendly || (ability.affectedType.Current == AbilityAffectedType.AbilityAffectedType_Region && ability.range.Current == 0))
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(buffVFXPrefab) as GameObject;
				gameObject.transform.parent = golem.GameRep.thisTransform;
				gameObject.transform.localPosition = new Vector3(0f, -20f, 0f);
				gameObject.transform.localScale = Vector3.one;
				SoundManager.PlaySound(SoundConstants.SFX_GOLEM_BUFF_00);
			}
			if (callToActionWidget != null)
			{
				callToActionWidget.Hide();
			}
			SoundManager.PlaySound(SoundConstants.SFX_DROP_ITEM_00);
		}
	}
}
