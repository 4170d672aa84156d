using GolemArcana;
using ZENVORIA.Logging;
using UnityEngine;

/// <summary>
/// Picks the target of an ability that a golem, knight, relic or ancient one is about to use. A
/// golem or region selected (tapped or scanned) is checked against the ability: what it can target,
/// the affiliation, the terrain, a blessing or curse already there, the range (or a charge, for a
/// melee golem) and the line of sight. The owning module hears the outcome through the callbacks.
/// Selecting the chosen target again, or pressing confirm, punches through to the confirm;
/// entering the die roll from the control card does the same with a manual roll. OnConfirm uses the
/// ability on the chosen target.
/// </summary>
public class AbilityTargetingModuleV6 : UIModule
{
	/// <summary>
	/// What the ability can be aimed at, for the call to action.
	/// </summary>
	public enum TargetState
	{
		NONE,
		REGION,
		SINGLE_GOLEM,
		REGION_AND_GOLEMS,
	}

	/// <summary>
	/// Why a target was turned down.
	/// </summary>
	private enum TargetCheck
	{
		VALID,
		CANT_TARGET,
		EMPTY_REGION,
		MOUNTAIN,
		BLESSING_OR_CURSE,
		OUT_OF_RANGE,
		LOS_BLOCKED,
	}

	private static string prefabName = "UIPrefabs/AbilityTargetingModuleV6";
	private static new ILog log = Logger.GetLogger("AbilityTargetingModule");

	public System.Action<ICombatParticipant> OnValidTargetSelectedCallback;
	public System.Action<bool> OnValidTargetPunchThroughCallback;
	public System.Action<ICombatParticipant, OIDCode> OnGenericCantTargetCallback;
	public System.Action<Region> OnOutOfRangeCallback;
	public System.Action<Region> OnEmptyRegionCallback;
	public System.Action<Region> OnMountainTargetedCallback;
	public System.Action<Region, Region> OnLOSBlockedCallback;
	public System.Action<Region, AbilityType> OnRegionAlreadyContainsBlessingOrCurseCallback;

	/// <summary>
	/// Set by the owner once the die roll of the confirmed ability has been shown; until then,
	/// selections are held back.
	/// </summary>
	public bool DieRollDone { get; set; }

	private Ability ability;
	private ICombatParticipant owner;
	private GameModel gameModel;
	private ICombatParticipant currentTarget;
	private bool isCharging;
	private bool confirmed;
	private Region blockingRegion;

	/// <summary>
	/// True while the chosen target is a golem the owner reaches only by charging into its region.
	/// </summary>
	public bool IsCharging { get { return isCharging; } }

	public TargetState GetTargetState
	{
		get
		{
			if (ability == null)
			{
				return TargetState.NONE;
			}
			bool golems = ability.CanTargetGolem;
			bool regions = ability.CanTargetRegion;
			if (golems && regions)
			{
				return TargetState.REGION_AND_GOLEMS;
			}
			if (regions)
			{
				return TargetState.REGION;
			}
			if (golems)
			{
				return TargetState.SINGLE_GOLEM;
			}
			return TargetState.NONE;
		}
	}

	public static AbilityTargetingModuleV6 CreateMe()
	{
		return GetModuleByType<AbilityTargetingModuleV6>(prefabName);
	}

	/// <summary>
	/// Starts over for the ability: no target chosen, nothing confirmed.
	/// </summary>
	public void SetData(Ability ability)
	{
		this.ability = ability;
		owner = ability != null ? ability.Owner : null;
		GameRoot gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
		gameModel = gameRoot != null ? gameRoot.GetGameModel() : null;
		currentTarget = null;
		isCharging = false;
		confirmed = false;
		DieRollDone = false;
	}

	/// <summary>
	/// Drops the chosen target.
	/// </summary>
	public void OnCancel()
	{
		currentTarget = null;
		isCharging = false;
	}

	/// <summary>
	/// Whether the chosen target still passes every check.
	/// </summary>
	public bool CanSelectCurrentTarget()
	{
		if (currentTarget == null)
		{
			return false;
		}
		bool charging;
		return CheckTarget(currentTarget, out charging) == TargetCheck.VALID;
	}

	/// <summary>
	/// Uses the ability on the chosen target with the given die roll behaviour (a roll, or one of
	/// Rules.NEEDS_DIE_ROLL, MANUAL_DIE_ROLL, SKIP_DIE_ROLL). True when the ability was used and its
	/// results are to come; false when there is no valid target.
	/// </summary>
	public bool OnConfirm(int dieRollBehavior)
	{
		if (!CanSelectCurrentTarget() || gameModel == null || confirmed)
		{
			return false;
		}
		confirmed = true;
		DieRollDone = false;
		// Skipping the roll uses the roll that always succeeds.
		int primaryDieRoll = dieRollBehavior == Rules.SKIP_DIE_ROLL ? Rules.DEFAULT_DIE_ROLL_SUCCESS : dieRollBehavior;
		Ability used = ability;
		if (isCharging)
		{
			// A charge runs the golem's charge ability with this melee ability, into the target's region.
			Golem golem = (Golem)owner;
			gameModel.SetChargeDataForGolem(golem.PID, ability.PID, golem.CurrentLocation.PID, currentTarget.CurrentLocation.PID, Network.player.guid);
			used = golem.ChargeAbility;
		}
		gameModel.UseAbility(owner.PID, used.PID, currentTarget.PID, primaryDieRoll, false, false, Network.player.guid);
		return true;
	}

	public override void HandleMessage(UIMessage coreMessage)
	{
		if (ability != null && owner != null && gameModel != null && gameModel.CanControl(owner))
		{
			ObjectSelectMessage selectMessage = coreMessage as ObjectSelectMessage;
			if (selectMessage != null && selectMessage.Target != null && !selectMessage.InfoHeld)
			{
				// Once confirmed, selections wait until the die roll has been shown.
				if (!confirmed || DieRollDone)
				{
					SelectTarget(selectMessage.Target, selectMessage.Code);
				}
				coreMessage.Consumed = true;
			}

			ButtonMessage buttonMessage = coreMessage as ButtonMessage;
			if (buttonMessage != null && buttonMessage.ConfirmClicked && !confirmed && CanSelectCurrentTarget())
			{
				PunchThrough(false);
				coreMessage.Consumed = true;
			}

			ControlCardMessage cardMessage = coreMessage as ControlCardMessage;
			if (cardMessage != null && (cardMessage.EnterDieRollText || cardMessage.EnterDieRollImage) && !confirmed && CanSelectCurrentTarget())
			{
				PunchThrough(true);
				coreMessage.Consumed = true;
			}
		}
		base.HandleMessage(coreMessage);
	}

	private void PunchThrough(bool useManualDieRoll)
	{
		if (OnValidTargetPunchThroughCallback != null)
		{
			OnValidTargetPunchThroughCallback(useManualDieRoll);
		}
	}

	/// <summary>
	/// Checks the selected target and reports the outcome; the same valid target selected again
	/// punches through.
	/// </summary>
	private void SelectTarget(ICombatParticipant target, OIDCode code)
	{
		if (confirmed && DieRollDone)
		{
			// A new use of the ability starts once the last one has rolled.
			confirmed = false;
		}

		bool charging;
		TargetCheck check = CheckTarget(target, out charging);
		if (check == TargetCheck.VALID && target == currentTarget)
		{
			PunchThrough(false);
			return;
		}

		Region location = target.CurrentLocation;
		switch (check)
		{
			case TargetCheck.VALID:
				currentTarget = target;
				isCharging = charging;
				if (OnValidTargetSelectedCallback != null)
				{
					OnValidTargetSelectedCallback(target);
				}
				break;
			case TargetCheck.EMPTY_REGION:
				OnCancel();
				if (OnEmptyRegionCallback != null)
				{
					OnEmptyRegionCallback(location);
				}
				break;
			case TargetCheck.MOUNTAIN:
				OnCancel();
				if (OnMountainTargetedCallback != null)
				{
					OnMountainTargetedCallback(location);
				}
				break;
			case TargetCheck.BLESSING_OR_CURSE:
				OnCancel();
				if (OnRegionAlreadyContainsBlessingOrCurseCallback != null)
				{
					OnRegionAlreadyContainsBlessingOrCurseCallback(location, ability.type);
				}
				break;
			case TargetCheck.OUT_OF_RANGE:
				OnCancel();
				if (OnOutOfRangeCallback != null)
				{
					OnOutOfRangeCallback(location);
				}
				break;
			case TargetCheck.LOS_BLOCKED:
				OnCancel();
				if (OnLOSBlockedCallback != null)
				{
					OnLOSBlockedCallback(location, blockingRegion);
				}
				break;
			default:
				OnCancel();
				log.Debug("Can't target " + target.Name);
				if (OnGenericCantTargetCallback != null)
				{
					OnGenericCantTargetCallback(target, code);
				}
				break;
		}
	}

	/// <summary>
	/// Runs the checks in order: what the ability can target, the terrain and an existing blessing
	/// or curse (regions), the affiliation, then range or charge and line of sight (for an owner on
	/// the board).
	/// </summary>
	private TargetCheck CheckTarget(ICombatParticipant target, out bool charging)
	{
		charging = false;
		blockingRegion = null;

		Region region = target as Region;
		if (region != null)
		{
			if (!ability.CanTargetRegion)
			{
				return region.GetGolems().Length == 0 ? TargetCheck.EMPTY_REGION : TargetCheck.CANT_TARGET;
			}
			if (region.CurrentTerrainType == TerrainType.TerrainType_Mountains)
			{
				return TargetCheck.MOUNTAIN;
			}
			if ((ability.type == AbilityType.AbilityType_Blessing || ability.type == AbilityType.AbilityType_Curse)
				&& (region.GetBlessing() != null || region.GetCurse() != null))
			{
				return TargetCheck.BLESSING_OR_CURSE;
			}
		}
		else if (!ability.CanTarget(target) || !GolemUtils.CheckAbilityAffiliation(ability, owner, target))
		{
			return TargetCheck.CANT_TARGET;
		}

		Region from = owner.CurrentLocation;
		Region to = target.CurrentLocation;
		if (from == null || to == null || owner is AncientOne)
		{
			// Ancient ones act from off the board, at any distance.
			return TargetCheck.VALID;
		}

		int distance = IsoMath.ChessStepDistance(from.worldGridPos, to.worldGridPos);
		int range = ability.range.Current;
		if (distance > range)
		{
			if (!CanCharge(target as Golem, distance))
			{
				return TargetCheck.OUT_OF_RANGE;
			}
			charging = true;
		}

		Golem attacker = owner as Golem;
		if (attacker != null && distance > 0 && ability.CurrentAbilityKeyword == AbilityKeyword.AbilityKeyword_Ranged)
		{
			blockingRegion = Rules.LOSBlocked(attacker, gameModel.activeMap.GetAttackPath(from, to));
			if (blockingRegion != null)
			{
				return TargetCheck.LOS_BLOCKED;
			}
		}
		return TargetCheck.VALID;
	}

	/// <summary>
	/// A golem with a melee (range 0) ability charges an enemy golem within its movement, when the
	/// region takes the charge and its army can pay the AP.
	/// </summary>
	private bool CanCharge(Golem target, int distance)
	{
		Golem golem = owner as Golem;
		if (golem == null || golem is Construct || target == null || ability.range.Current > 0)
		{
			return false;
		}
		Region to = target.CurrentLocation;
		if (distance > golem.GetGolemMovement(0).speed.Current || !to.CanCharge(golem, ability) || !to.ContainsOpposingGolems(golem.Army))
		{
			return false;
		}
		return golem.Army.CurrentAP >= Rules.CalculateChargeCost(golem, ability, golem.CurrentLocation, to).apCost.Current;
	}

	protected override void OnPooled()
	{
		ability = null;
		owner = null;
		currentTarget = null;
		isCharging = false;
		confirmed = false;
		OnValidTargetSelectedCallback = null;
		OnValidTargetPunchThroughCallback = null;
		OnGenericCantTargetCallback = null;
		OnOutOfRangeCallback = null;
		OnEmptyRegionCallback = null;
		OnMountainTargetedCallback = null;
		OnLOSBlockedCallback = null;
		OnRegionAlreadyContainsBlessingOrCurseCallback = null;
		base.OnPooled();
	}
}
