using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GolemArcana;

/// <summary>
/// Golem knight module.
/// 
/// The golem knight module is responsible for visualizing all aspects of a knight. This 
/// includes visualizing the knights name, metadata, portrait, abilities, and cooldowns.
/// 
/// Date: September 30, 2014
/// </summary>
public class GolemKnightModuleV7 : UIModule
{
	#region Variables/Properties
	
	#region Editor Specific
	
	/// <summary>
	/// The passive description text field that displays the abilities descriptive information.
	/// </summary>
	[SerializeField]
	private UILabel passiveDescription;
	
	/// <summary>
	/// The ability description text fiel that displays the abilities descriptive information.
	/// </summary>
	[SerializeField]
	private UILabel activeDescription;
	
	/// <summary>
	/// The name of the knight.
	/// </summary>
	[SerializeField]
	private UILabel knightName;
	
	/// <summary>
	/// The knight portrait widget anchor for creating the knights portrait.
	/// </summary>
	[SerializeField]
	private KnightPortraitWidgetAnchorV7 portraitAnchor;
	
	/// <summary>
	/// The knights ability widget anchor.
	/// </summary>
	[SerializeField]
	private KnightAbilityWidgetAnchorV6 abilityWidgetAnchor;
	
	/// <summary>
	/// The ability cooldown widget anchor.
	/// </summary>
	[SerializeField]
	private AbilityCooldownWidgetAnchorV6 cooldownWidgetAnchor;
	
	/// <summary>
	/// The name of the buff V FX prefab.
	/// </summary>
	[SerializeField]
	private string buffVFXPrefabName;
	
	/// <summary>
	/// The name of the impact V FX prefab.
	/// </summary>
	[SerializeField]
	private string impactVFXPrefabName;
	
	#endregion
	
	#region Internal Data
	
	/// <summary>
	/// The knight ability widget for creating the knight ability widget.
	/// </summary>
	private KnightAbilityWidgetV6 abilityWidget;
	
	/// <summary>
	/// The ability cooldown widget for creating the ability cooldown widget.
	/// </summary>
	private AbilityCooldownWidgetV6 cooldownWidget;
	
	/// <summary>
	/// The golem.
	/// </summary>
	private Golem golem;
	
	/// <summary>
	/// The knight.
	/// </summary>
	private Knight knight;

	/// <summary>
	/// The ability.
	/// </summary>
	private Ability ability;
	
	/// <summary>
	/// Is the current ability passive?
	/// </summary>
	private bool isPassive;
	
	/// <summary>
	/// The game root.
	/// </summary>
	private GameRoot gameRoot;
	
	/// <summary>
	/// The game model.
	/// </summary>
	private GameModel gameModel;
	
	/// <summary>
	/// The map flood handling flood generation on the map.
	/// </summary>
	private MapFlood mapFlood;
	
	/// <summary>
	/// The call to action widget which handles instructing the player to act.
	/// </summary>
	private CallToActionWidget callToActionWidget;
	
	/// <summary>
	/// The focus camera manager which handles cameras focusing to a region during the knight move mode.
	/// </summary>
	private FocusCameraManagerV5 focusCamera;
	
	/// <summary>
	/// The targeting module handling targeting.
	/// </summary>
	private AbilityTargetingModuleV6 targetingModule;

	/// <summary>
	/// The preview target info used for previewing a potential target.
	/// </summary>
	private TargetingInfo previewTargetInfo;
	
	/// <summary>
	/// The target info module.
	/// </summary>
	private GolemAbilityTargetingInfoModuleV6 targetingInfoModule;

	/// <summary>
	/// The info carousel.
	/// </summary>
	private GolemInfoCarouselV6 infoCarousel;

	/// <summary>
	/// Indicates if we are performing a charge.
	/// </summary>
	private bool inCharge;

	/// <summary>
	/// Indicates if we are performing a push.
	/// </summary>
	private bool inPush;

	/// <summary>
	/// Indicates if we are performing a teleport.
	/// </summary>
	private bool inTeleport;

	#endregion

	#endregion

	#region Constants
	
	private static readonly string prefabName = "UIPrefabs/GolemKnightModuleV7";

	#endregion
	
	#region Methods
	
	#region BookMarks
	
	private string TargetingInfoBookmark()
	{
		return "targetingInfo";
	}
	
	#endregion

	#region Instantiation
	
	/// <summary>
	/// Creates an instance of GolemKnightModuleV7
	/// </summary>
	/// <returns>The me.</returns>
	public static GolemKnightModuleV7 CreateMe()
	{		
		return GetModuleByType<GolemKnightModuleV7>(prefabName);
	}
	
	/// <summary>
	/// Initialize this instance.
	/// </summary>
	public void SetData(Knight knight, Ability ability, GolemInfoCarouselV6 infoCarousel)
	{		
		this.knight 		= knight;
		this.golem 			= knight.Golem;		
		this.ability 		= ability;
		this.infoCarousel 	= infoCarousel;
		
		gameRoot = (LazySingletonBehavior<UIManager>.Instance.Root as GameRoot);
		gameModel = gameRoot.GetGameModel();
		focusCamera = gameRoot.FocusCameraManager;
		
		// The camera registration is undone in OnPooled through UnregisterModule.
		focusCamera.IsOffset(this, true);
		focusCamera.AddPointOfInterest(this, golem);
		
		//	
		//	Golem Knight Info Stuff
		//	
		if(ability.type == AbilityType.AbilityType_GolemPassive)
		{
			isPassive = true;
			activeDescription.enabled = false;
			passiveDescription.enabled = true;
			
			// Passive abilities have no ability or cooldown widget; the widgets are destroyed and
			// their fields set to null, and code that uses them is guarded by isPassive.
			if(abilityWidgetAnchor.ObjectCreated)
			{
				abilityWidgetAnchor.DestroyCreatedObject();
			}
			abilityWidget = null;
			if(cooldownWidgetAnchor.ObjectCreated)
			{
				cooldownWidgetAnchor.DestroyCreatedObject();
			}
			cooldownWidget = null;
		}
		else
		{
			isPassive = false;
			activeDescription.enabled = true;
			passiveDescription.enabled = false;
			
			if(!abilityWidgetAnchor.ObjectCreated)
			{
				abilityWidgetAnchor.CreateObject();
			}
			abilityWidget = abilityWidgetAnchor.Widget;
			if(!cooldownWidgetAnchor.ObjectCreated)
			{
				cooldownWidgetAnchor.CreateObject();
			}
			cooldownWidget = cooldownWidgetAnchor.Widget;
		}
		
		portraitAnchor.Widget.SetData(knight);
		knightName.text = knight.NameLocalize.ToUpperInvariant();
		// The localization key uses the ability index plus one, so index 0 of figure 3 looks up
		// "knight_3_ab1_desc", falling back to the ability's own description.
		string desc = Localize.ContentStrings.T(string.Format("knight_{0}_ab{1}_desc", knight.FigureNumber, ability.Index + 1), ability.uiRep.description, knight.FigureNumber);
		if(isPassive)
		{
			passiveDescription.text = Localize.Strings.T("PASSIVE: {0}", desc);
		}
		else
		{
			activeDescription.text = desc;
			abilityWidget.SetData(ability);
			cooldownWidget.SetData(ability);
		}
		
		//	
		//	Movement Visualization Stuff
		//	
		callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;
		
		// A flood left over from an earlier SetData on this pooled instance is returned first, so
		// each call holds exactly one flood.
		if(mapFlood != null)
		{
			gameModel.activeMap.PoolMapFlood(mapFlood);
		}
		
		mapFlood = gameModel.activeMap.GetMapFlood();
		// Layer 0 is Unity's Default layer.
		mapFlood.gameObject.layer = 0;
		
		UpdateMovementFlood();
		
		// Targeting is only built for a golem this player controls and for active abilities, so
		// targetingModule stays null otherwise and later code checks for that.
		if(gameModel.CanControl(golem) && !isPassive)
		{
			//	LOS, Enemy Knight Blocking, Range Priority Stuff
			targetingModule = AbilityTargetingModuleV6.CreateMe();
			targetingModule.SetData(ability);
			
			AddChild(targetingModule);
		
			SetupTargetingCallbacks();
		}
		
		HandleVisibility();
	}

	/// <summary>
	/// Called when UIModule goes to sleep.
	/// </summary>
	public override void OnSleep()
	{
		if(targetingInfoModule != null)
		{
			targetingInfoModule.Pool();
			targetingInfoModule = null;
		}
		
		ClearPreviewTargeting();
		
		Hidden = false;
	}
	
	#endregion
	
	#region">>>>PRIVATES<<<<"
	
	private void Invalidate()
	{
		ClearPreviewTargeting();

		knight = null;		
		ability = null;
		
		abilityWidget = null;
		cooldownWidget = null;
		gameRoot = null;
		gameModel = null;
		mapFlood = null;
		callToActionWidget = null;
		focusCamera = null;		
		targetingModule = null;
	}

	#region Unity Callback
	
	protected override void OnPooled ()
	{
		// The preview is cleared first, while gameModel and ability are still set, because
		// Invalidate nulls those references.
		ClearPreviewTargeting();
		
		if(mapFlood != null)
		{	
			if(gameModel != null)
			{
				gameModel.activeMap.PoolMapFlood(mapFlood);
				mapFlood = null;
			}
			else
			{
				// Without the game model the flood cannot be returned and stays referenced until
				// Invalidate clears it.
				Debug.LogError("Game Model is NULL can't pull MAP FLOOD!");
			}
		}

		if(focusCamera != null)
		{
			focusCamera.UnregisterModule(this);
		}
		if(callToActionWidget != null)
		{
			callToActionWidget.Hide();
		}
		if(targetingInfoModule != null)
		{
			targetingInfoModule.Pool();
			targetingInfoModule = null;
		}
		Invalidate();
		base.OnPooled();		
	}

	private void OnDestroy()
	{
		Invalidate();		
	}
	
	#endregion
	
	/// <summary>
	/// Handles visibility states for the module as well as handling updates if valid.
	/// </summary>
	protected override void HandleVisibility()
	{
		bool updated = SetRepresentationActive(Visible);
		if(updated && Visible)
		{
			// The dry run must happen before Refresh so the ability's preview state is set when
			// cost and targeting text are rebuilt.
			DummyDryRun();
			Refresh();
		}

		// While a charge, push or teleport is playing, the range flood follows Visible even though
		// the module is hidden.
		if(!Hidden || inCharge || inPush || inTeleport)
		{
			if(mapFlood != null)
			{
				if(Visible)
				{
					mapFlood.gameObject.SetActive(true);
				}
				else
				{
					mapFlood.gameObject.SetActive(false);
				}
			}
		}

		if(updated && representationOn)
		{
			// The triggers are only started on the frame the representation actually changes
			// state, so repeated calls while already shown do not stack coroutines.
			StartCoroutine(HandleVisibilityTriggers());
		}
	}

	/// <summary>
	/// Handles the message coming from the UI events.
	/// </summary>
	/// <param name="coreMessage">Core message.</param>
	public override void HandleMessage (UIMessage coreMessage)
	{
		ButtonMessage bm = coreMessage as ButtonMessage;

		// The confirm button only activates abilities that are self-only, affordable, active, and
		// on a knight this player controls. Other abilities are confirmed through the targeting
		// module.
		if(bm != null && bm.ConfirmClicked && gameModel.CanControl(knight) && !isPassive && ability.targetType == AbilityTargetAffiliationType.AbilityTargetAffiliationType_SelfOnly && CanAfford())
		{
			LazySingletonBehavior<UIManager>.Instance.DeployMessage(new ObjectSelectMessage(golem, new OIDCode(golem.OIDCode)));
			
			OnConfirm(false);
			
			coreMessage.Consumed = true;
		}
		
		base.HandleMessage(coreMessage);
	}
	
	/// <summary>
	/// Setup a dry run of the ability and store the preview targeting info within, which will allow us to preview 
	/// road ahead when we hit the refresh path.
	/// </summary>
	private void DummyDryRun()
	{
		if(gameModel.CanControl(golem) && !isPassive)
		{
			// This is a dry run against the dummy target that only primes the preview stats; it is
			// undone by FinishDryRun in ClearPreviewTargeting.
			gameModel.UseAbility(knight.PID, ability.PID, Rules.TARGET_DUMMY_ID, Rules.DEFAULT_DIE_ROLL_SUCCESS, true, false, Network.player.guid);
		}
	}
	
	/// <summary>
	/// Refresh this instance.
	/// </summary>
	private void Refresh()
	{
		// reset state
		inCharge	= false;
		inPush		= false;
		inTeleport	= false;

		if(mapFlood != null)
		{
			mapFlood.ClearArrowPath();	
			mapFlood.ClearAllRegionFloods();
			UpdateMovementFlood();
		}
		
		if(focusCamera != null)
		{
			focusCamera.ClearPointsOfInterest(this);
			focusCamera.AddPointOfInterest(this, golem);
		}
		
		if(gameModel.CanControl(golem))
		{
			if(isPassive)
			{
				if(callToActionWidget != null)
				{
					callToActionWidget.Hide();
				}
			}
			else
			{
				if(targetingModule != null)
				{
					targetingModule.SetData(ability);
					
					if(callToActionWidget != null)
					{
						callToActionWidget.Show();
						
						if(CanAfford())
						{
							switch(targetingModule.GetTargetState)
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
							
							// This runs after the switch, so for self-only abilities it overwrites
							// whatever the target state set, and it calls Show again even if the
							// default case hid the widget.
							if(gameModel.CanControl(golem) && !isPassive && ability.targetType == AbilityTargetAffiliationType.AbilityTargetAffiliationType_SelfOnly)
							{
								callToActionWidget.SetData(Localize.Strings.T("CONFIRM TO ACTIVATE"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
							}
						}
						else
						{
							string failureString = Localize.Strings.T("CANNOT AFFORD");
							Rules.AbilityUseStatus status = Rules.GetAbilityUseStatus(ability);
							if((status & Rules.AbilityUseStatus.NOT_ENOUGH_AP) > 0)
							{
								failureString = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH AP");
							}
							// This is an if, not an else-if, so HP, mana and uses-left messages
							// override the AP message. When AP and HP are both short, the HP text
							// is shown; when AP and mana are both short, the AP text stays.
							if((status & Rules.AbilityUseStatus.NOT_ENOUGH_HP) > 0)
							{
								failureString = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH HP");
							}
							else if((status & Rules.AbilityUseStatus.NOT_ENOUGH_MANA) > 0)
							{
								failureString = Localize.Strings.T("CANNOT AFFORD: NOT ENOUGH MANA");
							}
							else if((status & Rules.AbilityUseStatus.NOT_ENOUGH_USES_LEFT) > 0)
							{
								// The message depends on the current uses per round: above 1 names
								// the count, below 1 (0 or negative) reads as shut down, and
								// exactly 1 reads as once per round.
								int maxUsesPerRound = ability.UsesPerRound.Current;
								if(maxUsesPerRound > 1)
								{
									failureString = Localize.Strings.T("CAN ONLY USE {0} TIMES PER ROUND", maxUsesPerRound);
								}
								else if(maxUsesPerRound < 1)
								{
									failureString = Localize.Strings.T("ABILITY IS SHUT DOWN, CANNOT USE");
								}
								else
								{
									failureString = Localize.Strings.T("CAN ONLY USE ONCE PER ROUND");
								}
							}							
							
							callToActionWidget.SetData(failureString, CallToActionWidget.ActionType.ActionType_Negative, CallToActionWidget.IconType.IconType_None);
						}
					}
				}
			}
		}
		else if (callToActionWidget != null)
		{
			callToActionWidget.Hide();
		}
		
		if(!isPassive)
		{
			abilityWidget.SetData(ability);
			cooldownWidget.SetData(ability);
		}
	}
	
	/// <summary>
	/// Setup the callbacks for valid targeting, punchthrough, and various failures.
	/// </summary>
	private void SetupTargetingCallbacks()
	{
		targetingModule.OnValidTargetSelectedCallback = delegate(ICombatParticipant target) {
			if(!CanAfford())
			{
				targetingModule.OnCancel();
				return;
			}
			
			focusCamera.ClearPointsOfInterest(this);
			focusCamera.AddPointOfInterest(this, target.CurrentLocation);
			
			mapFlood.ClearArrowPath();
			
			Cost c;
			if(targetingModule.IsCharging)
			{
				// A charge cost depends on the distance from the golem's location to the target,
				// while every other ability costs a fixed amount for tier 0.
				c = Rules.CalculateChargeCost(golem, ability, golem.CurrentLocation, target.CurrentLocation);
			}
			else
			{
				c = ability.CalculateCost(0);
			}
			int cost = 0;
			string resource = string.Empty;
			// Only the first non-zero resource is shown, in the order AP, HP, mana. If all three
			// are zero the prompt shows a cost of 0 with an empty resource name.
			if(c.apCost.Current > 0)
			{
				cost = c.apCost.Current;
				resource = Localize.Strings.T("AP");
			}
			else if(c.hpCost.Current > 0)
			{
				cost = c.hpCost.Current;
				resource = Localize.Strings.T("HP");
			}
			else if(c.manaCost.Current > 0)
			{
				cost = c.manaCost.Current;
				resource = Localize.Strings.T("MANA");
			}
			
			List<Region> regionList = new List<Region>();
			regionList.Add(target.CurrentLocation);

			mapFlood.ConstructMovementLinePath(regionList, Color.white);
			callToActionWidget.SetData(Localize.Strings.T("CONFIRM {0} {1} {2}", cost, resource, AbilityName()), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
			
			// This replaces any earlier preview, so only one targeting preview is on the game
			// model's stack at a time.
			SetPreviewTargeting(target);
			
			if(targetingInfoModule != null)
			{
				targetingInfoModule.Pool();
				targetingInfoModule = null;
			}
			
			if(previewTargetInfo.TargetGolem != null)
			{
				targetingInfoModule = GolemAbilityTargetingInfoModuleV6.CreateMe();
				targetingInfoModule.SetData(golem, ability, previewTargetInfo, infoCarousel, targetingModule.IsCharging);
				AddChild(targetingInfoModule);
				
				// While the targeting info module is open this module is hidden;
				// OnEndCompleteCallback and ShowInvalidTargetRegions restore it and pool the info
				// module.
				Hidden = true;
				callToActionWidget.Show();
				
				#region Delegates
				targetingInfoModule.OnChargeCallback = delegate() {
					inCharge 	= true;
					inPush 		= false;
					inTeleport 	= false;
				};
				
				targetingInfoModule.OnPushCallback = delegate() {
					inCharge 	= false;
					inPush 		= true;
					inTeleport 	= false;
				};
				
				targetingInfoModule.OnTeleportCallback = delegate() {
					inCharge 	= false;
					inPush 		= false;
					inTeleport 	= true;
					
				};
				
				targetingInfoModule.OnEndCompleteCallback = delegate() {
					Hidden = false;
					Refresh();
					targetingInfoModule.Pool();
					targetingInfoModule = null;
					
					GolemInfoCarouselV6 fixCarousel = LazySingletonBehavior<UIManager>.Instance.GetFirstChild<GolemInfoCarouselV6>() as GolemInfoCarouselV6;
					if(fixCarousel != null)
					{
						// A golem killed by the ability no longer gets carousel data; the carousel
						// is pooled instead.
						if(golem.Alive)
						{
							fixCarousel.SetData(golem, new OIDCode(golem.OIDCode));
						}
						else
						{
							fixCarousel.Pool();
						}
					}
				};
				
				targetingInfoModule.OnDieRollCallback = delegate() {
					targetingModule.DieRollDone = true;
				};
				#endregion
			}
		};
		
		targetingModule.OnValidTargetPunchThroughCallback = delegate(bool useManualDieRoll) {
			OnConfirm(useManualDieRoll);	
		};
		
		targetingModule.OnGenericCantTargetCallback = delegate(ICombatParticipant target, OIDCode code) {
			if(target.ParticipantType == ParticipantType.ParticipantType_Golem)
			{
				Golem targetedGolem = target as Golem;
				// Tapping a friendly golem that can't be targeted opens its info in the carousel
				// instead of showing a failure, but only when a carousel exists.
				if(GolemUtils.CheckAffiliation(AbilityTargetAffiliationType.AbilityTargetAffiliationType_Friendly, golem.Army, targetedGolem.Army))
				{				
					// Show carousel and callback
					GolemInfoCarouselV6 fixCarousel = LazySingletonBehavior<UIManager>.Instance.GetFirstChild<GolemInfoCarouselV6>() as GolemInfoCarouselV6;
					if(fixCarousel != null)
					{
						fixCarousel.SetData(target as Golem, code);
						return;
					}
				}
			}
			
			Region location = target.CurrentLocation;
			string failureText = Localize.Strings.T("CANNOT TARGET");
			
			ShowInvalidTargetRegions(location, failureText);
		};
		
		targetingModule.OnOutOfRangeCallback = delegate(Region location) {
			string failureText = Localize.Strings.T("OUT OF RANGE");
			
			ShowInvalidTargetRegions(location, failureText);
		};
		
		targetingModule.OnEmptyRegionCallback = delegate(Region location) {
			string failureText = Localize.Strings.T("EMPTY REGION");
			
			ShowInvalidTargetRegions(location, failureText);
		};
		
		targetingModule.OnMountainTargetedCallback = delegate(Region location) {
			string failureText = Localize.Strings.T("CANNOT TARGET " + RegionInfoModuleV7.TypeString(location));
			
			ShowInvalidTargetRegions(location, failureText);
		};
		
		targetingModule.OnLOSBlockedCallback = delegate(Region location, Region blockingRegion) {
			string failureText = Localize.Strings.T("LINE OF SIGHT BLOCKED");
			
			ShowInvalidTargetRegions(blockingRegion, failureText);
		};
	}
	
	private void ShowInvalidTargetRegions(Region location, string failureMessage)
	{
		focusCamera.ClearPointsOfInterest(this);
		focusCamera.AddPointOfInterest(this, location);
		
		List<Region> regionList = new List<Region>();
		regionList.Add(location);

		mapFlood.ClearArrowPath();
		mapFlood.ConstructMovementLinePath(regionList, Color.red);

		// A new failure closes any open targeting info module and restores this module before the
		// failure text is shown.
		if(targetingInfoModule != null)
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
	/// Clears the preview targeting by removing preview target info and finishing up the stat simulation.
	/// </summary>
	private void ClearPreviewTargeting()
	{
		// Preview info is removed from the game model before the reference is dropped, and the dry
		// run is finished, so simulated stats do not stay on the ability.
		if(previewTargetInfo != null)
		{
			gameModel.RemoveTargetingInfoPreview(previewTargetInfo);	
		}
		previewTargetInfo = null;
		if(ability != null)
		{
			ability.FinishDryRun();
		}
	}
	
	/// <summary>
	/// Sets the preview target targeting.
	/// </summary>
	/// <param name="target">Target.</param>
	private void SetPreviewTargeting(ICombatParticipant target)
	{
		// First clear.
		ClearPreviewTargeting();

		// Create target info
		previewTargetInfo = new TargetingInfo(gameModel, ability, 0);
		previewTargetInfo.SetTarget(target, false);
		
		// Push it on stack.
		gameModel.PushTargetingInfoPreview(previewTargetInfo);
		
		// Ok, now perform a dry run to get the stats.
		gameModel.UseAbility(this.knight.PID, ability.PID, target.PID, Rules.DEFAULT_DIE_ROLL_SUCCESS, true, false, Network.player.guid);
	}
	
	/// <summary>
	/// Determines if it is possible to perform this ability and afford its costs.
	/// </summary>
	/// <returns><c>true</c> if can perform ability and afford it; otherwise, <c>false</c>.</returns>
	private bool CanAfford()
	{
		Rules.AbilityUseStatus blockingStatus = Rules.AbilityUseStatus.NOT_ENOUGH_AP | Rules.AbilityUseStatus.NOT_ENOUGH_HP | Rules.AbilityUseStatus.NOT_ENOUGH_MANA | Rules.AbilityUseStatus.NOT_ENOUGH_USES_LEFT;
		Rules.AbilityUseStatus status = Rules.GetAbilityUseStatus(ability);
		
		// True only when none of the four blocking flags is set; any other status bits are
		// ignored.
		return ((blockingStatus & status) == 0);
	}
	
	/// <summary>
	/// Updates the range area flood underneath the knights.
	/// </summary>
	private void UpdateMovementFlood()
	{
		mapFlood.ClearAllRegionFloods();
		int r = ability.range.Current;
		List<Region> positions = new List<Region>();
		// With a range of 0, or when the ability can't be afforded, only the golem's own region
		// stays lit.
		if(CanAfford() && r > 0)
		{
			positions = gameModel.activeMap.GetNeighborRegions(golem.CurrentLocation, ability.range.Current);
		}
		else
		{
			positions.Add(golem.CurrentLocation);
		}
		List<GridPathData> validPaths = new List<GridPathData>();
		for(int i = 0; i < positions.Count; ++i)
		{
			// The path data are empty placeholders, one per region, keeping both lists the same
			// length.
			validPaths.Add(new GridPathData());
		}

		PathResult path = new PathResult(positions, validPaths, true);
		
		FloodComplete(path);
	}
	
	private void FloodComplete(PathResult path)
	{
		Region[,] mapRegions = gameModel.activeMap.MapRegions;
		int rows = mapRegions.GetLength(0);
		int cols = mapRegions.GetLength(1);
		for(int i = 0; i < rows; ++i)
		{
			for(int j = 0; j < cols; ++j)
			{
				// Every region outside the range list is darkened. The Contains scan is linear, so
				// cost grows with map size times range size.
				if(!path.regionList.Contains(mapRegions[i, j]))
				{
					mapFlood.SetFloodColor(mapRegions[i, j], MapFlood.darkenColor, MapFlood.darkenColor);
				}
			}
		}
	}
	
	/// <summary>
	/// Called when the knight has been selected to perform the ability. The knight is then committed
	/// and will perform the requested ability, paying its cost.
	/// </summary>
	/// <param name="useManualDieRoll">If set to <c>true</c> use manual die roll.</param>
	private void OnConfirm(bool useManualDieRoll)
	{
		// Once the targeting info module has reached the first contested tick, the ability is
		// already resolving, so a second confirm is ignored rather than spending the cost twice.
		if(this.targetingInfoModule != null && this.targetingInfoModule.GetResultsStage >= GolemAbilityTargetingInfoModuleV6.ResultsStage.DIEROLL)
		{
			return;	
		}
		
		if(this.ability.targetType == AbilityTargetAffiliationType.AbilityTargetAffiliationType_SelfOnly)
		{
			if(CanAfford())
			{
				this.gameModel.UseAbility(this.knight.PID, this.ability.PID, this.knight.Golem.PID, Rules.DEFAULT_DIE_ROLL_SUCCESS, false, false, Network.player.guid);
	
				StartCoroutine(PlayTargetEffects());
			}
		}
		else
		{
			// An accuracy bonus of 100 or more skips the die roll entirely; otherwise the
			// punch-through flag picks a manual roll over the automatic one. For example, a base
			// bonus of 100 skips the roll even when useManualDieRoll is true.
			int dieRollStrategy = ability.accuracyBonus.Base >= 100 ?  Rules.SKIP_DIE_ROLL : (useManualDieRoll ? Rules.MANUAL_DIE_ROLL : Rules.NEEDS_DIE_ROLL);
			bool waitForResults = targetingModule.OnConfirm(dieRollStrategy);
			
			StartCoroutine(PlayTargetEffects());
			
			if(waitForResults && targetingInfoModule != null)
			{
				targetingInfoModule.AbilityIsConfirmed();
				
				if(callToActionWidget != null)
				{
					callToActionWidget.Hide();
				}
			}
		}
	}

	/// <summary>
	/// Plays the target effects.
	/// </summary>
	/// <returns>The target effects.</returns>
	IEnumerator PlayTargetEffects()
	{
		// This reads previewTargetInfo, which is only set once a target has been previewed. One
		// effect is played per golem target, one second apart, and then the success sound.
		for(int i=0; previewTargetInfo != null && i < previewTargetInfo.Targets.Count; ++i)
		{
			if(previewTargetInfo.Targets[i].target is Golem)
			{
				Golem g = previewTargetInfo.Targets[i].target as Golem;
				if(ability.targetType == AbilityTargetAffiliationType.AbilityTargetAffiliationType_SelfOnly || ability.targetType == AbilityTargetAffiliationType.AbilityTargetAffiliationType_Friendly)
				{
					g.AddStatusEffectVFX(ability, buffVFXPrefabName, SoundConstants.SFX_GOLEM_BUFF_00);
					yield return new WaitForSeconds(1f);
				}
				else if(ability.targetType == AbilityTargetAffiliationType.AbilityTargetAffiliationType_Enemy)
				{
					g.AddStatusEffectVFX(ability, impactVFXPrefabName, SoundConstants.SFX_GOLEM_DEBUFF_01);
					yield return new WaitForSeconds(1f);
				}
			}
		}

		SoundManager.PlaySound(SoundConstants.SFX_KNIGHT_ACTION_SUCCESS_00);
	}
	#endregion
	
	#endregion
}
