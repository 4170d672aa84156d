/*
 * Represents one ability of a combat participant: data is loaded from JSON by reflection, cost,
 * cooldown and per-round use counters are tracked, and the ability runs as a resumable step
 * machine on an ActionInvocation. Start prepares the children and BeginTargeting invokes the first
 * one. Continue then walks each target through its children and the healed, hit, hurt, damaged,
 * killed and status-effect follow-ups, followed by triggers, usage counting, completion status
 * effects and cooldown resolution. Outcomes report affected golems and created effects through the
 * Add methods, and the step handlers drain those lists with cursors. A dry run executes only
 * zero-duration modifier children, and FinishDryRun then undoes it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using ZENVORIA.Logging;
using UnityEngine;
using ActionEngine;
using Action = ActionEngine.Action;


namespace GolemArcana {
	/// <summary>
	/// An Action whose children are mostly Outcome objects. It is also an IStatModSource and an
	/// ICombatParticipant in its own right, so it can be a target or owner of modifications, but it
	/// has no abilities of its own.
	/// </summary>
	[System.Serializable]
	public class Ability : Action, IStatModSource, ICombatParticipant {
		[NonSerialized]
		private static ILog log = ZENVORIA.Logging.Logger.GetLogger( "Actor.Golem.Abilty" );
		/// <summary>
		/// Matched against the lowercased ability name in IsValid. For example "Knight: None"
		/// lowercases to "knight: none" and is treated as invalid.
		/// </summary>
		private static string[] InvalidNames = new string[]{ "none", "knight: none" };

		public UIRep uiRep;
		/// <summary>
		/// Base per-activation cost. CalculateCost scales its Base values by the activation
		/// multiplier and carries any Current-minus-Base modifier over as a flat amount.
		/// </summary>
		public Cost cost                        = new Cost( 0, 0, 0 );
		public Cost costAlt                     = new Cost( 0, 0, 0 );
		public Cost costBonus                   = new Cost( 0, 0, 0 );
		/// <summary>
		/// Flat AP, HP and mana bonuses added to the Current values produced by CalculateCost. They
		/// are not multiplied by the activation doubling.
		/// </summary>
		public Statistic<int> APCostBonus       = new Statistic<int>(0);
		public Statistic<int> HPCostBonus       = new Statistic<int>(0);
		public Statistic<int> ManaCostBonus     = new Statistic<int>(0);
		public AbilityType type;
		public AbilityTargetAffiliationType targetType;
		/// <summary>
		/// Exponent of the cost doubling in CalculateCost. IncrementUsage raises it on each
		/// non-super-critical use of an ability with a positive cooldown, and it returns to Base
		/// when the cooldown reaches zero or the ability is renewed.
		/// </summary>
		public StatisticSimple<int> activationCount  = new StatisticSimple<int>(0);
		/// <summary>
		/// A Base of 100 or more makes AutoHit true and RequiresDieRoll false. Both read Base, not
		/// Current. FromJSON reapplies the -100..100 range after loading.
		/// </summary>
		public Statistic<int> accuracyBonus     = new Statistic<int>(100, -100, 100);
		public Statistic<int> range             = new Statistic<int>(0);
		public Statistic<AbilityAffectedType> affectedType = new Statistic<AbilityAffectedType>(AbilityAffectedType.AbilityAffectedType_None);
		public Statistic<AbilityKeyword> abilityKeyword = new Statistic<AbilityKeyword>(AbilityKeyword.AbilityKeyword_Natural);
		/// <summary>
		/// Number of rounds applied to currentCooldown when the ability is used from a ready state.
		/// currentCooldown holds the rounds still remaining, and Available is true only when that
		/// value is zero.
		/// </summary>
		public Statistic<int> cooldown               = new Statistic<int>(2);
		public StatisticSimple<int> currentCooldown  = new StatisticSimple<int>(0);
		public TerrainObstruction ignoresObstructions;
		/// <summary>
		/// When set, the cooldown and activation changes become no-ops. This covers ModifyCooldown,
		/// QueueCooldownModification, IncrementActivationCount and IncrementTimesUsedThisRound.
		/// </summary>
		public bool IgnoreCooldownCosts;

		/// <summary>
		/// Cooldown and use-count changes accumulated during one execution. They are applied
		/// together in the ResolveCooldownModification step and then zeroed.
		/// </summary>
		private int cachedCooldownModifier = 0;
		private int cachedTimesUsedModifier = 0;

		/// <summary>
		/// Modifications currently disabling this ability. Any entry at all makes IsDisabled true.
		/// </summary>
		private List<Modification> abilityDisabledStatMods = new List<Modification>();


		protected bool isRunning;

		/// <summary>
		/// Moves from Normal to DryRun in PrepareForDryRun, then to DryRunComplete when evaluation
		/// ends, then back to Normal in FinishDryRun.
		/// </summary>
		private RunState runState = RunState.Normal;
		/// <summary>
		/// Top-level children selected by PrepareForDryRun. Start swaps them in as the children
		/// array for a dry run.
		/// </summary>
		private List<Action> dryRunActions = new List<Action>();
		/// <summary>
		/// Holds the real children array while a dry run replaces it. A null value means nothing is
		/// saved.
		/// </summary>
		private Action[] childActionBackup;

		/// <summary>
		/// Set by AddOutcome when an unconditional outcome has a child that is not a damage action.
		/// IsSpecial falls back to this flag.
		/// </summary>
		private bool hasNonDamageOutcome;
		/// <summary>
		/// Sum of the literal damage values of unconditional AttackGolem and DamageGolem actions,
		/// built up as outcomes are loaded.
		/// </summary>
		protected int assumedBaseDamage;
		/// <summary>
		/// Bit field read by HasStatusFlag. GetUpdatedStatusFlag computes new values from it but
		/// never stores them.
		/// </summary>
		protected Statistic<int> statusFlags = new Statistic<int>( 0 );
		public Statistic<int> damageBonus       = new Statistic<int>(0);
		public Statistic<float> damageMod       = new Statistic<float>(1.0f);
		public StatisticSimple<int> TimesUsedThisRound = new StatisticSimple<int>(0);
		/// <summary>
		/// A value of -1 means unlimited uses per round; see HasUsesLeft.
		/// </summary>
		public Statistic<int> UsesPerRound             = new Statistic<int>(-1, -1, 100);

		private string customNameLocalization;
		private string customDescriptionLocalization;

		private int pid;
		[NonSerialized]
		GameModel activeModel;

		protected StatTracker statTracker;

		[NonSerialized]
		protected TargetingInfo targetingInfo;

		/// <summary>
		/// Evaluation steps listed here are skipped by Continue and its handlers. The list is
		/// cleared only when a normal run completes.
		/// </summary>
		private List<AbilityEvaluationStep> evaluationStepMask = new List<AbilityEvaluationStep>();

		/// <summary>
		/// A null owner throws. The owner's model is cached now, and the ActiveModel getter fetches
		/// it again later if this field is still null.
		/// </summary>
		public Ability( ICombatParticipant owner ){
			if( owner == null ){
				throw new ArgumentNullException("owner");
			}
			this.Owner = owner;
			this.activeModel = owner.ActiveModel;
		}

		public ICombatParticipant Owner { get; protected set; }

		public ICombatParticipant Parent { get { return Owner; } }

		public bool AutoHit { get { return accuracyBonus.Base >= 100; } }

		public AbilityKeyword CurrentAbilityKeyword { get {
				return abilityKeyword.Current;
			} }

		public AbilityKeyword BaseAbilityKeyword { get {
				return abilityKeyword.Base;
			} }

		public Army Army { get { return Owner.Army; } }

		public int CurrentCooldown { get { return currentCooldown == null ? 0 : currentCooldown.Current; } }
		public int LastCooldown { get { return currentCooldown == null ? 0 : currentCooldown.Last; } }

		public bool IsRunning { get; set; }

		public bool IsDryRun{ get { return runState == RunState.DryRun; } }

		/// <summary>
		/// True when any Outcome child has conditionals. Otherwise it returns the non-damage flag
		/// computed while loading.
		/// </summary>
		public bool IsSpecial { get {
				for( int i = 0; i < ChildCount; ++i ){
					Action child = children[i];
					if( child != null ){
						Outcome outcome = child as Outcome;
						if( outcome != null && outcome.HasConditionals ){
							return true;
						}
					}
				}
				return hasNonDamageOutcome;
			} }

		public bool IsValid { get {
				string lname = name.ToLower();
				for( int i = 0; i < InvalidNames.Length; ++i  ){
					if( lname == InvalidNames[i] ){
						return false;
					}
				}
				return true;
			} }

		public bool IsDisabled { get {
				return abilityDisabledStatMods.Count > 0;
			} }

		public int AssumedBaseDamage { get { return assumedBaseDamage; } }
		/// <summary>
		/// Adds the bonus, applies the multiplier, truncates toward zero and clamps below at zero.
		/// With assumed damage 3, bonus 1 and mod 1.5 the result is (int)(4 × 1.5) = 6. With bonus
		/// -5 and mod 1 the value -2 becomes 0.
		/// </summary>
		public int CurrentBaseDamage { get { return Mathf.Clamp( (int)((assumedBaseDamage + damageBonus.Current) * damageMod.Current), 0, int.MaxValue ); } }

		public void SetCustomNameLocalization(string value) {
			this.customNameLocalization = value;
		}

		public void ClearCustomNameLocalization() {
			this.customNameLocalization = null;
		}

		/// <summary>
		/// A custom key takes priority. Otherwise the owner's type picks a key pattern: ab0 for the
		/// passive ability and ab(Index+1) for the others. For example, a golem with figure number
		/// 12 and this ability at index 1 yields "golem_12_ab2_name". StatModSourceName and the
		/// figure number are passed to the lookup with the key.
		/// </summary>
		public string NameLocalize {
			get {
				if (!String.IsNullOrEmpty(this.customNameLocalization)) {
					// Reads FigureNumber by reflection, so the owner's runtime type must have that
					// property; GetProperty returns null otherwise. An empty or non-string value
					// falls back to the owner's name.
					string figureNumber = this.Owner.GetType().GetProperty("FigureNumber").GetValue( this.Owner, null ) as String;
					if( String.IsNullOrEmpty(figureNumber) ) {
						figureNumber = Owner.Name;
					}
					return Localize.ContentStrings.T(this.customNameLocalization, this.StatModSourceName, figureNumber);
				}
				else if( Owner is Construct ) {
					Construct construct = Owner as Construct;
					if( construct.passiveAbility == this ) {
						return Localize.ContentStrings.T( string.Format("relic_{0}_{1}_ab0_name", construct.ParentRelic.FigureNumber, construct.FigureNumber), StatModSourceName, construct.FigureNumber );
					} else {
						return Localize.ContentStrings.T( string.Format("relic_{0}_{1}_ab{2}_name", construct.ParentRelic.FigureNumber, construct.FigureNumber, Index+1), StatModSourceName, construct.FigureNumber );
					}
				} else if( Owner is Golem ) {
					Golem golem = Owner as Golem;
					if( golem.passiveAbility == this ) {
						return Localize.ContentStrings.T( string.Format("golem_{0}_ab0_name", golem.FigureNumber), StatModSourceName, golem.FigureNumber );
					} else if( this is GolemMovement ) {
						GolemMovement move = this as GolemMovement;
						switch( move.MoveType ) {
						case MovementType.MovementType_Walk:
							return Localize.Strings.T("Walk");
						case MovementType.MovementType_WalkAlt:
							return Localize.Strings.T("Walk");
						case MovementType.MovementType_Fly:
							return Localize.Strings.T("Fly");
						case MovementType.MovementType_Swim:
							return Localize.Strings.T("Swim");
						}
						return StatModSourceName;
					} else {
						return Localize.ContentStrings.T( string.Format("golem_{0}_ab{1}_name", golem.FigureNumber, Index+1), StatModSourceName, golem.FigureNumber );
					}
				} else if( Owner is Knight ) {
					Knight knight  = Owner as Knight;
					if( knight.passiveAbility == this ) {
						return Localize.ContentStrings.T( string.Format("knight_{0}_ab0_name", knight.FigureNumber), StatModSourceName, knight.FigureNumber );
					} else {
						return Localize.ContentStrings.T( string.Format("knight_{0}_ab{1}_name", (Owner as Knight).FigureNumber, Index+1), StatModSourceName, (Owner as Knight).FigureNumber );
					}
				} else if( Owner is AncientOne ) {
					return Localize.ContentStrings.T( string.Format("ancient_{0}_ab{1}_name", (Owner as AncientOne).FigureNumber, Index+1), StatModSourceName, (Owner as AncientOne).FigureNumber );
				} else if( Owner is Relic ) {
					return Localize.ContentStrings.T( string.Format("relic_{0}_ab{1}_name", (Owner as Relic).FigureNumber, Index+1), StatModSourceName, (Owner as Relic).FigureNumber );
				}
				return StatModSourceName;
			}
		}

		public string StatModSourceName { get { return uiRep.name; } }

		/// <summary>
		/// Appends a one-letter owner-kind tag to the localized name, for example "(G)" for a
		/// golem. Any other owner kind gets no tag.
		/// </summary>
		public string StatModSourceNameLocalize { get {
				string name = NameLocalize;
				if( Owner is Construct ) {
					return string.Format("{0} {1}", name, "(C)");
				} else if( Owner is Golem ) {
					return string.Format("{0} {1}", name, "(G)");
				} else if( Owner is Knight ) {
					return string.Format("{0} {1}", name, "(K)");
				} else if( Owner is AncientOne ) {
					return string.Format("{0} {1}", name, "(A)");
				} else if( Owner is Relic ) {
					return string.Format("{0} {1}", name, "(R)");
				} else {
					return name;
				}
			} }

		public void SetCustomDescriptionLocalization(string value) {
			this.customDescriptionLocalization = value;
		}

		public void ClearCustomDescriptionLocalization() {
			this.customDescriptionLocalization = null;
		}
		public string StatModSourceDescription { get { return uiRep.description; } }

		/// <summary>
		/// Same lookup order as NameLocalize but with _desc keys. Golem movement abilities return
		/// the raw UI description.
		/// </summary>
		public string StatModSourceDescriptionLocalize { get {
				if (!String.IsNullOrEmpty(this.customDescriptionLocalization)) {
					string figureNumber = this.Owner.GetType().GetProperty("FigureNumber").GetValue( this.Owner, null ) as String;
					if( String.IsNullOrEmpty(figureNumber) ) {
						figureNumber = Owner.Name;
					}
					return Localize.ContentStrings.T(this.customDescriptionLocalization, this.StatModSourceName, figureNumber);
				}
				else if( Owner is Construct ) {
					Construct construct = Owner as Construct;
					if( construct.passiveAbility == this ) {
						return Localize.ContentStrings.T( string.Format("relic_{0}_{1}_ab0_desc", construct.ParentRelic.FigureNumber, construct.FigureNumber), StatModSourceDescription, construct.FigureNumber );
					} else {
						return Localize.ContentStrings.T( string.Format("relic_{0}_{1}_ab{2}_desc", construct.ParentRelic.FigureNumber, construct.FigureNumber, Index+1), StatModSourceDescription, construct.FigureNumber );
					}
				} else if( Owner is Golem ) {
					Golem golem = Owner as Golem;
					if( golem.passiveAbility == this ) {
						return Localize.ContentStrings.T( string.Format("golem_{0}_ab0_desc", golem.FigureNumber), StatModSourceDescription, golem.FigureNumber );
					} else if( this is GolemMovement ) {
						return StatModSourceDescription;
					} else {
						return Localize.ContentStrings.T( string.Format("golem_{0}_ab{1}_desc", golem.FigureNumber, Index+1), StatModSourceDescription, golem.FigureNumber );
					}
				} else if( Owner is Knight ) {
					Knight knight  = Owner as Knight;
					if( knight.passiveAbility == this ) {
						return Localize.ContentStrings.T( string.Format("knight_{0}_ab0_desc", knight.FigureNumber), StatModSourceDescription, knight.FigureNumber );
					} else {
						return Localize.ContentStrings.T( string.Format("knight_{0}_ab{1}_desc", (Owner as Knight).FigureNumber, Index+1), StatModSourceDescription, (Owner as Knight).FigureNumber );
					}
				} else if( Owner is AncientOne ) {
					return Localize.ContentStrings.T( string.Format("ancient_{0}_ab{1}_desc", (Owner as AncientOne).FigureNumber, Index+1), StatModSourceDescription, (Owner as AncientOne).FigureNumber );
				} else if( Owner is Relic ) {
					return Localize.ContentStrings.T( string.Format("relic_{0}_ab{1}_desc", (Owner as Relic).FigureNumber, Index+1), StatModSourceDescription, (Owner as Relic).FigureNumber );
				}
				return StatModSourceDescription;
			} }

		public IStatModSource ParentScope { get { return Owner; } }

		public List<Modification> Mods { get { return ICombatParticipantHelperMethods.GetModsFromStatusEffects( this ); } }

		public bool HasStatusFlag(StatusFlags flag) {
			return (statusFlags.Current & (int)flag) != 0;
		}

		/// <summary>
		/// Returns the new flag word without writing it back. With Current 0b0101, turning 0b0010
		/// on gives 0b0111, and turning 0b0100 off gives 0b0001.
		/// </summary>
		public int GetUpdatedStatusFlag(StatusFlags flag, bool isOn) {
			int newFlags = statusFlags.Current;
			if( isOn ) {
				newFlags = statusFlags.Current | (int)flag;
			} else {
				newFlags = statusFlags.Current & ~(int)flag;
			}
			return newFlags;
		}

		public Statistic<int> GetStatisticStatusFlags() {
			return statusFlags;
		}

		public int PID
		{
			get { return pid; }
			set { pid = value; }
		}

		public bool RequiresDieRoll { get {
				return accuracyBonus.Base < 100;
			} }

		/// <summary>
		/// Falls back to the owner's model on first read if the constructor got a null one.
		/// </summary>
		public GameModel ActiveModel { get {
				if( activeModel == null ) {
					activeModel = Owner.ActiveModel;
				}
				return activeModel;
			}
			set {
				activeModel = value;
			}
		}

		public ParticipantType ParticipantType { get { return ParticipantType.ParticipantType_Ability; } }

		/// <summary>
		/// Linear search of the owner's ability slots by reference. It returns -1 when this ability
		/// is not found. The localization keys use Index+1.
		/// </summary>
		public int Index { get {
				int count = Owner.AbilityCount;
				for( int i = 0; i < count; ++i ){
					if( Owner.GetAbility(i) == this ){
						return i;
					}
				}
				return -1;
			} }

		/// <summary>
		/// As a combat participant an ability owns no abilities, so these members return zero or
		/// null.
		/// </summary>
		public int AbilityCount { get { return 0; } }
		public Ability GetAbility( int index ) { return null; }
		public Ability GetAbilityByPID( int guid ) { return null; }
		public Ability[] GetAllAbilities() { return null; }
		public Ability[] GetAllAbilitiesInCooldown() { return null; }
		public int AbilitiesInCooldownCount { get { return 0; } }


		public int DamageBonus { get { return damageBonus.Current; } }
		public float DamageMod { get { return damageMod.Current; } }

		public bool Available { get { return currentCooldown.Current == 0; } }

		public Region CurrentLocation { get { return Owner.CurrentLocation; } }
		public Region LastLocation { get { return Owner.LastLocation; } }

		public bool UsedThisRound { get; set; }

		/// <summary>
		/// A negative maximum means unlimited. With UsesPerRound 2, two recorded uses make this
		/// false; with -1 it is always true.
		/// </summary>
		public bool HasUsesLeft { get {
				int remaining = TimesUsedThisRound.Current;
				int max = UsesPerRound.Current;
				return max < 0 ? true : remaining < max;
			} }

		public StatTracker StatTracker { get { return statTracker; } }

		/// <summary>
		/// Keeps the Action name and the UI name in step, because NameLocalize falls back to the UI
		/// name.
		/// </summary>
		public void SetUIRep( string name, string description ) {
			this.name = name;
			uiRep.name = name;
			uiRep.description = description;
		}

		public override string ToString() {
			return Utilities.DebugName(Owner) + "/" + Name;
		}

		/// <summary>
		/// Adding the same step twice has no effect. The mask lasts until a normal run completes.
		/// </summary>
		public void MaskAbilityEvaluationStep( AbilityEvaluationStep step ) {
			if( !evaluationStepMask.Contains(step) ) {
				evaluationStepMask.Add(step);
			}
		}

		/// <summary>
		/// Full reset: cooldown ready, cost doubling cleared and the per-round flag cleared.
		/// </summary>
		public void RenewAbility() {
			currentCooldown.ResetToBase();
			ResetActivationCount();
			UsedThisRound = false;
		}

		public void ResetCooldown() {
			currentCooldown.ResetToBase();
		}

		/// <summary>
		/// The pre-upkeep step only clears the used flag. Upkeep then ticks the cooldown down one
		/// round and resets the per-round use count.
		/// </summary>
		public void PerformPreUpkeep() {
			UsedThisRound = false;
		}

		public void PerformUpkeep() {
			ModifyCooldown(-1);
			ResetTimesUsedThisRound();
		}

		/// <summary>
		/// Clamps at zero. Whenever the result is zero, the activation count resets, so the cost
		/// doubling ends once the ability is ready again. For example, Current 1 with amount -1
		/// gives 0 and resets activationCount.
		/// </summary>
		public void ModifyCooldown(int amount) {
			if( IgnoreCooldownCosts ) {
				return;
			}
			currentCooldown.Current = Mathf.Max(currentCooldown.Current + amount, 0);
			if( currentCooldown.Current == 0 ) {
				ResetActivationCount();
			}
		}

		/// <summary>
		/// Only accumulates. The Continue step ResolveCooldownModification applies the total;
		/// ApplyCachedCooldown applies it but leaves the cache set.
		/// </summary>
		public void QueueCooldownModification(int amount) {
			if( IgnoreCooldownCosts ) {
				return;
			}
			cachedCooldownModifier += amount;
		}

		public void ApplyCachedCooldown() {
			ModifyCooldown(cachedCooldownModifier);
		}

		public void ClearCachedCooldown() {
			cachedCooldownModifier = 0;
		}

		public void IncrementActivationCount() {
			if( !IgnoreCooldownCosts ) {
				activationCount.Current += 1;
			}
		}

		public void ResetActivationCount() {
			activationCount.ResetToBase();
		}

		/// <summary>
		/// Clamps at zero, so a negative queued amount cannot push the count below zero.
		/// </summary>
		public void ModifyTimesUsedThisRound(int amount) {
			TimesUsedThisRound.Current = Mathf.Max(TimesUsedThisRound.Current + amount, 0);
		}

		public void QueueTimesUsedModification(int amount) {
			cachedTimesUsedModifier += amount;
		}

		public void ApplyCachedTimesUsed() {
			ModifyTimesUsedThisRound(cachedTimesUsedModifier);
		}

		public void ClearCachedTimesUsed() {
			cachedTimesUsedModifier = 0;
		}

		public void ResetTimesUsedThisRound() {
			TimesUsedThisRound.ResetToBase();
		}

		public void IncrementTimesUsedThisRound() {
			if( !IgnoreCooldownCosts ) {
				TimesUsedThisRound.Current += 1;
			}
		}

		/// <summary>
		/// ignoresObstructions is a flag set: add sets bits with OR, and remove clears them with
		/// AND-NOT.
		/// </summary>
		public void AddIgnoresObstructionType( TerrainObstruction type ){
			ignoresObstructions = ignoresObstructions | type;
		}

		public void RemoveIgnoresObstructionType( TerrainObstruction type ){
			ignoresObstructions = ignoresObstructions & ~type;
		}

		public bool IgnoresTerrianObstruction( int obstructionAmount ){
			return false;
		}

		/// <summary>
		/// The multiplier is 2 raised to (activationCount + offset); the offset lets callers price
		/// a later activation. For example, AP Base 2 with Current 3, activationCount 1 and offset
		/// 0 gives multiplier 2 and a Base of 4. The Current is then 4 + (3 − 2) + APCostBonus.
		/// Large exponents overflow the int shift.
		/// </summary>
		public virtual Cost CalculateCost( int activationOffset = 0 ) {
			int currentActivation = 1<<(activationCount.Current + activationOffset);
			int apCost = cost.apCost.Base * currentActivation;
			int hpCost = cost.hpCost.Base * currentActivation;
			int manaCost = cost.manaCost.Base * currentActivation;
			int currentAPDif = cost.apCost.Current - cost.apCost.Base;
			int currentHPDif = cost.hpCost.Current - cost.hpCost.Base;
			int currentManaDif = cost.manaCost.Current - cost.manaCost.Base;

			Cost newCost = new Cost(apCost, hpCost, manaCost);
			newCost.apCost.Current = apCost + currentAPDif + APCostBonus.Current;
			newCost.hpCost.Current = hpCost + currentHPDif + HPCostBonus.Current;
			newCost.manaCost.Current = manaCost + currentManaDif + ManaCostBonus.Current;

			return newCost;
		}

		/// <summary>
		/// Reads the conditional description first, then each JSON key. The "outcomes" key builds
		/// Outcome children. Every other key is matched to a public field visible on Ability;
		/// unknown keys log a warning and are skipped. Any exception is logged with the ability
		/// name and rethrown. The stat tracker and accuracy range are set only after the whole
		/// table has loaded.
		/// </summary>
		public override void FromJSON( ActionEnvironment environment, Hashtable json ) {
			ConditionalDescriptionFromJSON( environment, json );
			try {
				System.Type type = typeof(Ability);
				IDictionaryEnumerator iter = json.GetEnumerator();
				while( iter.MoveNext() ){
					string key                   = (string)iter.Key;
					object value                 = iter.Value;

					if( key == "outcomes" ){
						ArrayList outcomes = (ArrayList)value;
						foreach( Hashtable outcomeInfo in outcomes ){
							Outcome outcome = new Outcome();
							outcome.FromJSON( environment, outcomeInfo );
							AddOutcome( outcome );
						}
					} else {
						System.Reflection.FieldInfo field = type.GetField(key);

						if( field == null ){
							log.Warn( "Could not find field " + key);
							continue;
						}
						System.Type fieldType = field.FieldType;
						System.Type jsonType = value.GetType();
						// Parses the value as an enum name and ORs it into the flags already
						// present instead of replacing them. Enum.Parse throws on an unknown name,
						// and the catch below logs and rethrows.
						if( key == "ignoresObstructions" ){
							if( jsonType != typeof( string ) ) {
								log.Warn( fieldType.Name + " Enum: expected string value, recieved " + jsonType.Name );
								continue;
							}
							System.Type terrainType = typeof(TerrainObstruction);
							object terrainObs = System.Enum.Parse( terrainType, (string)value );
							if( terrainObs == null ){
								log.Error("Parse to TerrainObstruction failed for " + (string)value );
								continue;
							}
							this.AddIgnoresObstructionType( (TerrainObstruction)(int)terrainObs );
						} else {
							if( fieldType.IsEnum ) {
								if( jsonType != typeof( string ) ) {
									log.Warn( fieldType.Name + " Enum: expected string value, recieved " + jsonType.Name );
									continue;
								}
								// Plain enum fields must be given the enum name as a string;
								// non-string values are skipped with a warning.
								field.SetValue( this, System.Enum.Parse( fieldType, (string)value ) );
							} else if( fieldType == typeof( Statistic<bool> ) ) {
								Statistic<bool> statistic = new Statistic<bool>( (bool)value );
								field.SetValue( this, statistic );
							} else if( fieldType == typeof( Statistic<int> ) ) {
								// Integer statistics loaded here accept the full int range, so
								// data can set negative values such as -1 for UsesPerRound.
								Statistic<int> statistic = new Statistic<int>( (int)(double)value, int.MinValue, int.MaxValue );
								field.SetValue( this, statistic );
							} else if( fieldType == typeof( StatisticSimple<bool> ) ) {
								StatisticSimple<bool> statistic = new StatisticSimple<bool>( (bool)value );
								field.SetValue( this, statistic );
							} else if( fieldType == typeof( StatisticSimple<int> ) ) {
								// JSON numbers are expected as boxed doubles, so (int)(double)
								// truncates them, for example 2.0 becomes 2. A value boxed as any
								// other type fails the unboxing cast and ends in the catch.
								StatisticSimple<int> statistic = new StatisticSimple<int>( (int)(double)value );
								field.SetValue( this, statistic );
							} else if( fieldType == typeof( Statistic<AbilityAffectedType> ) ) {
								if( jsonType != typeof( string ) ) {
									log.Warn( fieldType.Name + " Enum: expected string value, recieved " + jsonType.Name );
									continue;
								}
								Statistic<AbilityAffectedType> statistic = new Statistic<AbilityAffectedType>( (AbilityAffectedType)(int)System.Enum.Parse( typeof(AbilityAffectedType), (string)value ) );
								field.SetValue( this, statistic );
							} else if( fieldType == typeof( Statistic<AbilityKeyword> ) ) {
								if( jsonType != typeof( string ) ) {
									log.Warn( fieldType.Name + " Enum: expected string value, recieved " + jsonType.Name );
									continue;
								}
								Statistic<AbilityKeyword> statistic = new Statistic<AbilityKeyword>( (AbilityKeyword)(int)System.Enum.Parse( typeof(AbilityKeyword), (string)value ) );
								field.SetValue( this, statistic );
							} else if( fieldType == typeof( UIRep ) ) {
								// Also sets the Action name from the UI name, so Name, ToString
								// and the localization fallbacks agree.
								uiRep = JSONInterpreter_Structs.InterpretUIRep( (Hashtable)value );
								name = uiRep.name;
							} else if( fieldType == typeof( Cost ) ) {
								// Only the keys cost and costAlt assign a value here; other
								// Cost-typed keys pass through without effect.
								if( key == "cost" ) {
									cost = JSONInterpreter_Structs.InterpretCost( (Hashtable)value );
								} else if( key == "costAlt" ) {
									costAlt = JSONInterpreter_Structs.InterpretCost( (Hashtable)value );
								}
							} else {
								JSONInterpreter_Simple.TrySetValueType( field, this, value, fieldType, jsonType, log );
							}
						}
					}
				}
			} catch( Exception ex ){
				log.Error( "Ability.FromJSON [" + Name + "] threw exception "  + ex.Message + "\n\n" + ex.StackTrace + "\n\n" );
				throw ex;
			}

			// Created only after a successful parse. It is given the cost and the three cost
			// bonuses so their changes are tracked together.
			statTracker = new StatTracker(this);
			statTracker.AddTrackedObject(cost);
			statTracker.AddTrackedObject(APCostBonus);
			statTracker.AddTrackedObject(HPCostBonus);
			statTracker.AddTrackedObject(ManaCostBonus);
			// The generic Statistic<int> branch above may have replaced accuracyBonus with an
			// unbounded statistic. This call puts back its -100..100 range.
			accuracyBonus.SetMinMax( -100, 100 );
		}

		/// <summary>
		/// Only outcomes without conditionals count toward base damage. For an outcome with
		/// children AttackGolem holding 3 and a push action, assumedBaseDamage gains 3 and
		/// hasNonDamageOutcome becomes true.
		/// </summary>
		private void AddOutcome( Outcome outcome ) {
			if( !outcome.HasConditionals ) {
				TryAddToBaseDamage( outcome );
			}
			for ( int c = 0; c < outcome.ChildCount; ++c ) {
				if( !outcome.HasConditionals ) {
					TryAddToBaseDamage( outcome.GetChild(c), true );
				}
			}
			AddChild(outcome);
		}

		/// <summary>
		/// Damage actions must have an IntValue as child 0. A computed value fails the cast, is
		/// logged at info level, and adds nothing. A non-damage action only sets the flag when it
		/// is a child.
		/// </summary>
		private void TryAddToBaseDamage( Action action, bool isChild = false ) {
			if( action.Name == "AttackGolem" || action.Name == "DamageGolem" ) {
				try {
					IntValue value = (IntValue)action.GetChild(0);
					assumedBaseDamage += value.Current;
				} catch {
					log.Info( "Damaging attack has caluculated value, ignoring base damage" );
				}
			} else if( isChild ) {
				hasNonDamageOutcome = true;
			}
		}

		private static Type[] ModifierTypes =
			new Type[] {
			typeof( AddGameRule ),
			typeof( CreateStatMod ),
			typeof( CreateStatusEffect ),
			typeof( ModFlags ),
			typeof( ModFlagsOnAll ),
			typeof( ModStat ),
			typeof( ModStatOnAll )
		};

		/// <summary>
		/// An action qualifies when IsAssignableFrom holds between its runtime type and a listed
		/// type, meaning the listed type is that type or derives from it. It must also report a
		/// Duration of 0 through a reflected int property. Otherwise its descendants are searched
		/// recursively and the first match wins.
		/// </summary>
		private static bool IsModifierType( Action action ) {
			Type type = action.GetType();
			for( int m = 0; m < ModifierTypes.Length; ++m ) {
				if( type.IsAssignableFrom( ModifierTypes[m] ) ) {
					int duration = (int)type.GetProperty( "Duration" ).GetValue( action, null );
					if( duration == 0 ) {
						return true;
					}
				}
			}
			bool add = false;
			for( int m = 0; m < action.ChildCount; ++m ) {
				add = IsModifierType( action.GetChild( m ) );
				if( add ) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Keeps only the first backup. This way PrepareForDryRun followed by Start, or repeated
		/// calls, never overwrite the real children with the dry-run subset.
		/// </summary>
		private void SetChildrenBackup() {
			if( childActionBackup == null ) {
				childActionBackup = children;
			}
		}

		private void RestoreChildren() {
			if( childActionBackup != null ) {
				children = childActionBackup;
				childActionBackup = null;
			}
		}

		/// <summary>
		/// Saves the children, lets an actor owner apply its prefix and suffix actions, and
		/// collects the top-level children that contain a zero-duration modifier. It returns
		/// whether the run state is now DryRun, so callers know if a dry run will take place.
		/// </summary>
		public bool PrepareForDryRun() {
			SetChildrenBackup();
			AbstractActor owner = Owner as AbstractActor;
			if( owner != null ) {
				owner.ApplyPrefixSuffixActions( this );
			}
			dryRunActions.Clear();
			for( int i = 0; i < children.Length; ++i ) {
				if( IsModifierType( children[i] ) ) {
					runState = RunState.DryRun;
					dryRunActions.Add( children[i] );
				}
			}
			return runState == RunState.DryRun;
		}

		/// <summary>
		/// Does nothing unless a dry run has finished. It removes every status effect the dry run
		/// created from its target's army, restores the real children, returns to Normal, and marks
		/// all modifications dirty so stats are recomputed without the dry-run effects.
		/// </summary>
		public void FinishDryRun() {
			if( runState != RunState.DryRunComplete ) {
				return;
			}
			for( int i = 0; i < executionCreatedStatusEffects.Count; ++i ){
				StatusEffect effect = executionCreatedStatusEffects[i];
				effect.Target.Army.RemoveStatusEffect( effect );
			}
			executionCreatedStatusEffects.Clear();

			RestoreChildren();
			runState = RunState.Normal;
			Modification.MarkAllModificationsDirty();
		}

		/// <summary>
		/// A completed but unfinished dry run is finished first, so the backup taken next is the
		/// real children array. A dry run then swaps in the modifier subset. A normal run zeroes
		/// the follow-up cursors, which otherwise keep their place across targets.
		/// </summary>
		public override void Start( ActionInvocation ai )
		{
			if( runState == RunState.DryRunComplete ) {
				FinishDryRun();
			}
			SetChildrenBackup();
			AbstractActor owner = Owner as AbstractActor;
			if( owner != null ) {
				owner.ApplyPrefixSuffixActions( this );
			}

			if( runState == RunState.DryRun ) {
				children = dryRunActions.ToArray();
			} else if( runState == RunState.Normal ) {
				processedCreatedSEIdx = 0;
				processedKilledIdx = 0;
				processedDamagedIdx = 0;
				processedHurtIdx = 0;
				processedHealedIdx = 0;
			}
			currentEvaluationStep = AbilityEvaluationStep.EvaluateTarget;
			BeginTargeting(ai);
		}

		/// <summary>
		/// Skipped entirely in a dry run. A rolled critical miss on a non-auto-hit ability adds 2
		/// to the queued cooldown, and a super-critical hit leaves both counters untouched. For
		/// example, cooldown 2 on a ready ability after a critical miss queues 4. If the ability is
		/// still cooling down it queues 1 plus the offset instead.
		/// </summary>
		private void IncrementUsage() {
			if( !IsDryRun ) {
				this.UsedThisRound = true;
				int result = targetingInfo.primaryDieRoll;
				int critOffset = ( Rules.CheckRolledCriticalMiss(result) && !AutoHit ) ? 2 : 0;
				bool superCrit = Rules.CheckRolledSuperCriticalHit( null, result );

				if( this.cooldown.Current > 0 && !superCrit ) {
					this.IncrementActivationCount();
				}
				if( !superCrit ) {
					this.IncrementTimesUsedThisRound();
				}
				if( this.AutoHit || !superCrit ) {
					if( this.cooldown.Current > 0 ) {
						if( this.currentCooldown.Current > 0 ) {
							this.QueueCooldownModification( 1 + critOffset );
						} else {
							this.QueueCooldownModification( this.cooldown.Current + critOffset );
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the shared targeting info and starts at the first target. With no targets or no
		/// children it returns at once without entering the step machine.
		/// </summary>
		private void BeginTargeting( ActionInvocation ai ) {
			targetingInfo = GameModelAccessors.TargetInfo;
			targetingInfo.currentTargetIndex = 0;
			if( targetingInfo.Targets.Count == 0 || ChildCount == 0 ) {
				ai.Return( true );
			} else if( targetingInfo.TargetRegion != null && ChildCount == 0 ) {
				ai.Return( true );
			} else {
				currentChild = 0;
				ai.Invoke(children[currentChild]);
			}
		}

		/// <summary>
		/// Index of the child being run for the current target. It restarts at 0 for each target.
		/// </summary>
		int currentChild;
		private AbilityEvaluationStep currentEvaluationStep;
		public int CurrentChild { get { return currentChild; } }

		/// <summary>
		/// Each step handler either invokes an action and returns true, waiting for the next
		/// Continue call, or moves currentEvaluationStep on and returns false, in which case
		/// Continue recurses immediately. For each target the order is children, healed, hit, hurt,
		/// damaged and killed follow-ups, then finishing created effects. After the last target
		/// come triggers, usage, completion status effects, cooldown resolution and completion.
		/// </summary>
		public override void Continue( ActionInvocation ai, object result ) {
			switch( currentEvaluationStep ) {
			case AbilityEvaluationStep.EvaluateTarget:
				UpdateSuccess( result );
				if( !ProcessChildren( ai ) ) {
					Continue( ai, result );
				}
				break;
			case AbilityEvaluationStep.OnHealedTarget:
				if( !OnHealedTarget( ai ) ) {
					Continue( ai, result );
				}
				break;
			case AbilityEvaluationStep.OnHitTarget:
				if( !OnHitTarget( ai ) ) {
					Continue( ai, result );
				}
				break;
			case AbilityEvaluationStep.OnHurtTarget:
				if( !OnHurtTarget( ai ) ) {
					Continue( ai, result );
				}
				break;
			case AbilityEvaluationStep.OnDamagedTarget:
				if( !OnDamagedTarget( ai ) ) {
					Continue( ai, result );
				}
				break;
			case AbilityEvaluationStep.OnKilledTarget:
				if( !OnKilledTarget( ai ) ) {
					Continue( ai, result );
				}
				break;
			case AbilityEvaluationStep.FinishStatusEffectCreation:
				if( !OnFinishStatusEffectCreation( ai ) ) {
					Continue( ai, result );
				}
				break;
			// Cursors for the follow-up lists are not reset here. A later target therefore only
			// processes golems and effects added after the previous target was handled.
			case AbilityEvaluationStep.AdvanceTarget:
				currentChild = 0;
				targetingInfo.currentTargetIndex += 1;
				if( targetingInfo.currentTargetIndex >= targetingInfo.Targets.Count ) {
					currentEvaluationStep = AbilityEvaluationStep.TriggerEvaluation;
					Continue( ai, result );
				} else {
					currentEvaluationStep = AbilityEvaluationStep.EvaluateTarget;
					ai.Invoke(children[currentChild]);
				}
				break;
			case AbilityEvaluationStep.TriggerEvaluation:
				if( !OnAbilityCompleteTriggers( ai ) ) {
					Continue( ai, result );
				}
				break;
			case AbilityEvaluationStep.IncrementUsage:
				if( !evaluationStepMask.Contains( AbilityEvaluationStep.IncrementUsage ) ) {
					IncrementUsage();
				}
				currentEvaluationStep = AbilityEvaluationStep.AbilityCompleteStatusEffects;
				Continue( ai, result );
				break;
			case AbilityEvaluationStep.AbilityCompleteStatusEffects:
				if( !OnAbilityCompleteStatusEffects( ai ) ) {
					Continue( ai, result );
				}
				break;
			// Queued changes are applied unless this is a dry run or the owner is an ancient one;
			// either way the caches are cleared. If this step is masked, the caches are neither
			// applied nor cleared.
			case AbilityEvaluationStep.ResolveCooldownModification:
				if( !evaluationStepMask.Contains( AbilityEvaluationStep.ResolveCooldownModification ) ) {
					if( !IsDryRun && !( Owner is AncientOne ) ) {
						ModifyCooldown( cachedCooldownModifier );
						ModifyTimesUsedThisRound( cachedTimesUsedModifier );
					}
					ClearCachedCooldown();
					ClearCachedTimesUsed();
				}
				currentEvaluationStep = AbilityEvaluationStep.Complete;
				Continue( ai, result );
				break;
			case AbilityEvaluationStep.Complete:
				OnEvaluationComplete( ai );
				break;
			}
		}


		/// <summary>
		/// When targeting info exists, result must be a boxed bool. Only the first result per
		/// target sets its success. Outcome names containing " dmg" are left out of the outcome
		/// strings.
		/// </summary>
		private void UpdateSuccess( object result ) {
			if( targetingInfo != null ) {
				bool success = (bool)result;
				if( success ) {
					string name = children[currentChild].Name;
					if( !name.Contains(" dmg" ) ) {
						targetingInfo.outcomeStrings.Add( string.Format("Outcome performed: {0}\n", name ) );
					}
				}
				if( targetingInfo.CurrentTargetInfo != null && targetingInfo.CurrentTargetInfo.success == null ) {
					targetingInfo.CurrentTargetInfo.success = success;
				}
			}
		}

		/// <summary>
		/// The pre-increment is skipped when EvaluateTarget is masked, because the OR
		/// short-circuits. Once the children for this target are exhausted, passive abilities of
		/// golems and knights, and a golem's burnout passive, jump straight to finishing created
		/// effects, skipping the healed, hit, hurt, damaged and killed follow-ups.
		/// </summary>
		private bool ProcessChildren( ActionInvocation ai ) {
			if( evaluationStepMask.Contains( AbilityEvaluationStep.EvaluateTarget ) || 
					((++currentChild) >= ChildCount) ) {
				if( Parent is Golem ) {
					Golem golemParent = Parent as Golem;
					if(	this == golemParent.passiveAbility ||
							this == golemParent.BurnoutAbilityPassive ) {
						currentEvaluationStep = AbilityEvaluationStep.FinishStatusEffectCreation;
					} else {
						currentEvaluationStep = AbilityEvaluationStep.OnHealedTarget;
					}
				} else if( Parent is Knight ) {
					Knight knightParent = Parent as Knight;
					if( this == knightParent.passiveAbility ) {
						currentEvaluationStep = AbilityEvaluationStep.FinishStatusEffectCreation;
					} else {
						currentEvaluationStep = AbilityEvaluationStep.OnHealedTarget;
					}
				} else {
					currentEvaluationStep = AbilityEvaluationStep.OnHealedTarget;
				}
				return false;
			} else {
				ai.Invoke(children[currentChild]);
				return true;
			}
		}

		private int processedHealedIdx;
		/// <summary>
		/// Returns one action per healed golem in list order, advancing the cursor, and null once
		/// the list is used up.
		/// </summary>
		public GolemHealedAction GetNextHealedAction() {
			if( processedHealedIdx >= executionHealedGolems.Count ) {
				return null;	
			}
			GolemHealedAction retval = new GolemHealedAction(executionHealedGolems[processedHealedIdx++]);
			return retval;
		}

		protected bool OnHealedTarget( ActionInvocation ai ) {
			if( !evaluationStepMask.Contains( AbilityEvaluationStep.OnHealedTarget ) ) {
				GolemHealedAction action = GetNextHealedAction();
				if( action != null ) {
					if( ai.IsTraceEnabled ) {
						ai.Trace( Name + " executing healed target action for " + action.Victim.Name );
					}
					ai.Invoke(action);
					return true;
				}
			}
			currentEvaluationStep = AbilityEvaluationStep.OnHitTarget;
			return false;
		}

		/// <summary>
		/// The next step is set first, so the single hit or miss action runs once per target and
		/// processing then continues at OnHurtTarget. It is skipped in a dry run. A null success
		/// counts as a miss. The Lucky or Crit sub-action adds those event effects to the OnHit
		/// ones.
		/// </summary>
		protected bool OnHitTarget( ActionInvocation ai )
		{
			currentEvaluationStep = AbilityEvaluationStep.OnHurtTarget;
			if( !evaluationStepMask.Contains( AbilityEvaluationStep.OnHitTarget ) && !IsDryRun && targetingInfo != null && targetingInfo.CurrentTargetInfo != null ) {
				ICombatParticipant target = targetingInfo.ActiveParticipant;
				if( targetingInfo.CurrentTargetInfo.success != null && (bool)targetingInfo.CurrentTargetInfo.success ) {
					AbilityHitAction.AbilityHitSubAction subAction = AbilityHitAction.DetermineSubAction( targetingInfo.CurrentTargetInfo, targetingInfo.primaryDieRoll );
					List<StatusEffect> statusEffects = target.Army.CopyStatusEffectsWithEventsFor( target.PID, StatusEffectEvent.StatusEffectEvent_OnHit );
					if( subAction == AbilityHitAction.AbilityHitSubAction.SubAction_Lucky ) {
						statusEffects.AddRange( target.Army.CopyStatusEffectsWithEventsFor( target.PID, StatusEffectEvent.StatusEffectEvent_OnLucky ) );
					} else if( subAction == AbilityHitAction.AbilityHitSubAction.SubAction_Crit ) {
						statusEffects.AddRange( target.Army.CopyStatusEffectsWithEventsFor( target.PID, StatusEffectEvent.StatusEffectEvent_OnCrit ) );
					}
					Action action = new AbilityHitAction( targetingInfo.ActiveAbility, statusEffects, subAction );
					if( ai.IsTraceEnabled ) {
						ai.Trace( Name + " executing hit target action for " + target.Name );
					}
					ai.Invoke( action );
					return true;
				} else {
					// On a miss, OnMiss effects come from the active participant, and OnMissed
					// effects come from the target golem when there is one.
					List<StatusEffect> offenderStatusEffects = target.Army.CopyStatusEffectsWithEventsFor( target.PID, StatusEffectEvent.StatusEffectEvent_OnMiss );
					List<StatusEffect> defenderStatusEffects = null;
					if( targetingInfo.TargetGolem != null ) {
						defenderStatusEffects = targetingInfo.TargetGolem.Army.CopyStatusEffectsWithEventsFor( targetingInfo.TargetGolem.PID, StatusEffectEvent.StatusEffectEvent_OnMissed );
					}
					Action action = new AbilityMissAction( targetingInfo.ActiveAbility, offenderStatusEffects, defenderStatusEffects );
					if( ai.IsTraceEnabled ) {
						ai.Trace( Name + " executing miss target action for " + target.Name );
					}
					ai.Invoke( action );
					return true;
				}
			}
			return false;
		}

		private int processedHurtIdx;
		public GolemHurtAction GetNextHurtAction() {
			if( processedHurtIdx >= executionHurtGolems.Count ) {
				return null;
			}
			GolemHurtAction retval = new GolemHurtAction(executionHurtGolems[processedHurtIdx++]);
			return retval;
		}

		protected bool OnHurtTarget( ActionInvocation ai ) {
			if( !evaluationStepMask.Contains( AbilityEvaluationStep.OnHurtTarget ) ) {
				GolemHurtAction action = GetNextHurtAction();
				if( action != null ) {
					if( ai.IsTraceEnabled ) {
						ai.Trace( Name + " executing hurt target action for " + action.Victim.Name );
					}
					ai.Invoke(action);
					return true;
				}
			}
			currentEvaluationStep = AbilityEvaluationStep.OnDamagedTarget;
			return false;
		}


		private int processedDamagedIdx;
		/// <summary>
		/// isActiveTarget is true when this ability's targetable participant equals the owner of
		/// the initial targeting's active ability. The owner is used when that participant is null.
		/// It reads the activeModel field directly, which the constructor fills from the owner.
		/// </summary>
		public GolemDamageAction GetNextDamageAction() {
			if( processedDamagedIdx >= executionDamagedGolems.Count ) {
				return null;
			}
			ICombatParticipant activeParticipant = this.TargetableParticipant();
			if( activeParticipant == null ) {
				activeParticipant = Owner;
			}
			bool isActiveTarget = false;
			TargetingInfo activeTarget = activeModel.InitialTargetInfo;
			if( activeTarget != null && activeTarget.ActiveAbility != null ) {
				isActiveTarget = activeParticipant.Equals( activeTarget.ActiveAbility.Owner );
			}
			GolemDamageAction retval = new GolemDamageAction(executionDamagedGolems[processedDamagedIdx++], isActiveTarget);
			return retval;
		}

		protected bool OnDamagedTarget( ActionInvocation ai ) {
			if( !evaluationStepMask.Contains( AbilityEvaluationStep.OnDamagedTarget ) ) {
				GolemDamageAction action = GetNextDamageAction();
				if( action != null ) {
					if( ai.IsTraceEnabled ) {
						ai.Trace( Name + " executing hit target action for " + action.Victim.Name );
					}
					ai.Invoke(action);
					return true;
				}
			}
			currentEvaluationStep = AbilityEvaluationStep.OnKilledTarget;
			return false;
		}

		protected bool OnKilledTarget( ActionInvocation ai ) {
			if( !evaluationStepMask.Contains( AbilityEvaluationStep.OnKilledTarget ) ) {
				GolemDeathAction action = GetNextDeathAction();
				if( action != null ) {
					if( ai.IsTraceEnabled ) {
						ai.Trace( Name + " executing hit target action for " + action.Victim.Name );
					}
					ai.Invoke(action);
					return true;
				}
			}
			currentEvaluationStep = AbilityEvaluationStep.FinishStatusEffectCreation;
			return false;
		}

		private int processedKilledIdx;

		/// <summary>
		/// The killers list runs in parallel with the killed list, because AddKilledGolem appends
		/// to both together. A null killer falls back to the owner.
		/// </summary>
		public GolemDeathAction GetNextDeathAction() {
			if( processedKilledIdx >= executionKilledGolems.Count ) {
				return null;
			}
			ICombatParticipant killer = Owner;
			if( processedKilledIdx >= 0 && processedKilledIdx < executionKilledGolemsKillers.Count ) {
				ICombatParticipant paSource = executionKilledGolemsKillers[processedKilledIdx];
				if( paSource != null ) {
					killer = paSource;
				}
			}
			GolemDeathAction retval = new GolemDeathAction(killer, executionKilledGolems[processedKilledIdx++]);
			return retval;
		}

		private int processedCreatedSEIdx;
		/// <summary>
		/// Runs only in a normal run. Each created effect gets the OnCreateFinish event and is
		/// invoked once, and the cursor persists across targets.
		/// </summary>
		protected bool OnFinishStatusEffectCreation( ActionInvocation ai ) {
			if( !evaluationStepMask.Contains( AbilityEvaluationStep.FinishStatusEffectCreation ) &&
					runState == RunState.Normal && processedCreatedSEIdx < executionCreatedStatusEffects.Count ) {
				StatusEffect effect = executionCreatedStatusEffects[processedCreatedSEIdx++];
				if( ai.IsTraceEnabled ) {
					ai.Trace( Name + " is completing creation of " + effect.Name );
				}
				effect.SetCurrentEvent( StatusEffectEvent.StatusEffectEvent_OnCreateFinish, null );
				ai.Invoke( effect );
				return true;
			}
			currentEvaluationStep = AbilityEvaluationStep.AdvanceTarget;
			return false;
		}

		private Stack<ScenarioTrigger> abilityCompleteTriggers;
		private bool OnAbilityCompleteTriggers( ActionInvocation ai ) {
			if( !evaluationStepMask.Contains( AbilityEvaluationStep.TriggerEvaluation ) && runState != RunState.DryRun ) {
				// Triggers are fetched once per activation and popped one per pass. The stack is
				// reset to null when this step ends.
				if( abilityCompleteTriggers == null ) {
					if( Owner != null && activeModel != null && activeModel.activeScenario != null ) {
						abilityCompleteTriggers = activeModel.activeScenario.GetAbilityCompleteTriggersForParticipant( Owner );
					} else {
						log.Warn("OnAbilityCompleteTriggers could not get list of triggers for ability " + Name );
						currentEvaluationStep = AbilityEvaluationStep.AbilityCompleteStatusEffects;
						return false;
					}
				}
				if( abilityCompleteTriggers.Count > 0 ) {
					ScenarioTrigger trigger = abilityCompleteTriggers.Pop();
					if( ai.IsTraceEnabled ) {
						ai.Trace( Name + " is firing ability completion trigger " + trigger.Name );
					}
					ai.Invoke( trigger );
					return true;
				}
			}
			// Cleared so the next activation fetches its triggers again.
			abilityCompleteTriggers = null;
			currentEvaluationStep = AbilityEvaluationStep.IncrementUsage;
			return false;
		}

		private StatusEffectEvent abilityCompleteEventType;
		private List<StatusEffect> abilityCompleteStatusEffects;
		/// <summary>
		/// The completion event depends on the owner kind. Knights and relics use the effects of
		/// their golem. Effects come from a copied list and are consumed from the front, one per
		/// pass. The list is reset when the step ends.
		/// </summary>
		private bool OnAbilityCompleteStatusEffects( ActionInvocation ai ) {
			if( !evaluationStepMask.Contains( AbilityEvaluationStep.AbilityCompleteStatusEffects ) && runState != RunState.DryRun ) {
				if( abilityCompleteStatusEffects == null ) {
					ICombatParticipant owner = Owner;
					if( owner != null && !( owner is Region ) ) {
						Golem golemOwner = null;
						if( owner is Golem ) {
							golemOwner = owner as Golem;
							abilityCompleteEventType = StatusEffectEvent.StatusEffectEvent_OnGolemAbilityComplete;
						} else if( owner is Knight ) {
							Knight knight = owner as Knight;
							golemOwner = knight.Golem;
							abilityCompleteEventType = StatusEffectEvent.StatusEffectEvent_OnKnightAbilityComplete;
						} else if( owner is Relic ) {
							Relic relic = owner as Relic;
							golemOwner = relic.Golem;
							abilityCompleteEventType = StatusEffectEvent.StatusEffectEvent_OnRelicAbilityComplete;
						} else if( owner is AncientOne ) {
							abilityCompleteEventType = StatusEffectEvent.StatusEffectEvent_OnAncientOneAbilityComplete;
						} else {
							log.Warn("Trying to get AbilityComplete StatusEffects for " + owner.Name + " but it was not a recognized type: " + owner.GetType().ToString() );
							currentEvaluationStep = AbilityEvaluationStep.ResolveCooldownModification;
							return false;
						}
						if( golemOwner != null ) {
							abilityCompleteStatusEffects = golemOwner.Army.CopyStatusEffectsWithEventsFor( golemOwner.PID, abilityCompleteEventType );
						} else {
							log.Warn("Trying to get AbilityComplete StatusEffects for " + owner.Name + " but it was not a type that has a Golem: " + owner.GetType().ToString() );
							currentEvaluationStep = AbilityEvaluationStep.ResolveCooldownModification;
							return false;
						}
					} else {
						log.Warn("OnAbilityCompleteStatusEffects could not get list of StatusEffects for ability " + Name );
						currentEvaluationStep = AbilityEvaluationStep.ResolveCooldownModification;
						return false;
					}
				}
				if( abilityCompleteStatusEffects != null && abilityCompleteStatusEffects.Count > 0 ) {
					StatusEffect effect = abilityCompleteStatusEffects[0];
					abilityCompleteStatusEffects.RemoveAt(0);
					if( ai.IsTraceEnabled ) {
						ai.Trace( Name + " is firing ability completion StatusEffect " + effect.Name );
					}
					effect.SetCurrentEvent( abilityCompleteEventType, null );
					ai.Invoke( effect );
					return true;
				}
			}
			abilityCompleteStatusEffects = null;
			currentEvaluationStep = AbilityEvaluationStep.ResolveCooldownModification;
			return false;
		}

		/// <summary>
		/// After a normal run, the tracker is notified and prefix and suffix actions are finished
		/// with success if any target succeeded. The per-execution lists and the step mask are then
		/// cleared. After a dry run, the state only becomes DryRunComplete; the children stay
		/// swapped until FinishDryRun or the next Start. The invoker always receives true.
		/// </summary>
		private void OnEvaluationComplete( ActionInvocation ai ) {
			if( runState == RunState.Normal ) {
				if( ai.IsTraceEnabled ) {
					ai.Trace( "Ability Evaluated: " + Name );
				}
				ActiveModel.Tracker.OnAbilityActivation(targetingInfo);

				AbstractActor actorOwner = Owner as AbstractActor;
				if( actorOwner != null ) {
					bool wasSuccess = false;
					for( int i = 0; i < targetingInfo.Targets.Count; ++i ) {
						if( targetingInfo.Targets[i].success != null && (bool)targetingInfo.Targets[i].success ) {
							wasSuccess = true;
						}
					}
					actorOwner.FinishPrefixSuffixActions( this, wasSuccess, false );
				}

				executionCreatedStatusEffects.Clear();
				executionKilledGolemsKillers.Clear();
				executionKilledGolems.Clear();
				executionDamagedGolems.Clear();
				executionHurtGolems.Clear();
				executionHealedGolems.Clear();
				evaluationStepMask.Clear();
			}
			else if( runState == RunState.DryRun ) {
				runState = RunState.DryRunComplete;
				if( ai.IsTraceEnabled ) {
					ai.Trace( "Ability Dry Run Complete: " + Name );
				}

				AbstractActor actorOwner = Owner as AbstractActor;
				if( actorOwner != null ) {
					actorOwner.FinishPrefixSuffixActions( this, true, true );
				}
			} else {
				log.Error("Ability::OnEvaluationComplete encountered invalid run state " + runState.ToString() );
			}

			ai.Return(true);
		}

		public override Type ResultType { get { return typeof(void); } }

		public bool IsAOE {
			get {
				switch( affectedType.Current ) {
				case AbilityAffectedType.AbilityAffectedType_GolemAOE:
				case AbilityAffectedType.AbilityAffectedType_RegionAndGolemAOE:
				case AbilityAffectedType.AbilityAffectedType_KnightAOE:
				case AbilityAffectedType.AbilityAffectedType_RelicAOE:
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Golems must also be alive. Participants that are not golems, regions or knights can
		/// never be targeted.
		/// </summary>
		public bool CanTarget( ICombatParticipant target ) {
			if( target is Golem ) {
				return CanTargetGolem && ( target as Golem ).Alive;
			}
			if( target is Region ) {
				return CanTargetRegion;
			}
			if( target is Knight ) {
				return CanTargetKnight;
			}
			return false;
		}

		public bool CanTargetGolem {
			get {
				switch( affectedType.Current ) {
				case AbilityAffectedType.AbilityAffectedType_Golem:
				case AbilityAffectedType.AbilityAffectedType_GolemAOE:
				case AbilityAffectedType.AbilityAffectedType_RegionAndGolemAOE:
				case AbilityAffectedType.AbilityAffectedType_Blessing:
				case AbilityAffectedType.AbilityAffectedType_Curse: {
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Blessing and curse ability types may always target regions, regardless of the affected
		/// type.
		/// </summary>
		public bool CanTargetRegion {
			get {
				if( type == AbilityType.AbilityType_Blessing ) {
					return true;
				}

				if( type == AbilityType.AbilityType_Curse ) {
					return true;
				}

				switch( affectedType.Current ) {
				case AbilityAffectedType.AbilityAffectedType_Region:
				case AbilityAffectedType.AbilityAffectedType_RegionAndGolemAOE:
				case AbilityAffectedType.AbilityAffectedType_Blessing:
				case AbilityAffectedType.AbilityAffectedType_Curse: 
				case AbilityAffectedType.AbilityAffectedType_ManaWellAOE: {
						return true;
					}
				}
				return false;
			}
		}

		public bool CanTargetKnight
		{
			get
			{
				switch( affectedType.Current )
				{
					case AbilityAffectedType.AbilityAffectedType_Knight:
					case AbilityAffectedType.AbilityAffectedType_KnightAOE:
					{
						return true;
					}
				}
				return false;
			}
		}


		/// <summary>
		/// Filled by outcomes through the Add methods during execution and drained by the step
		/// handlers through their cursors. They are cleared only at the end of a normal run or, for
		/// created effects, after a dry run.
		/// </summary>
		private List<StatusEffect> executionCreatedStatusEffects		= new List<StatusEffect>();
		private List<ICombatParticipant> executionKilledGolemsKillers	= new List<ICombatParticipant>();
		private List<Golem> executionKilledGolems					= new List<Golem>();
		private List<Golem> executionDamagedGolems  				= new List<Golem>();
		private List<Golem> executionHurtGolems  					= new List<Golem>();
		private List<Golem> executionHealedGolems					= new List<Golem>();

		/// <summary>
		/// A charge forwards the effect to its melee ability so that the melee ability's steps
		/// handle the follow-ups. Duplicates are ignored with a warning.
		/// </summary>
		public void AddCreatedStatusEffect( StatusEffect effect ) {
			if( this is ChargeAbility ) {
				Ability rootMelee = ( this as ChargeAbility ).MeleeAbility;
				if( rootMelee != null ) {
					rootMelee.AddCreatedStatusEffect( effect );
				} else {
					log.Error("Charge is executing without a root melee ability, After attack events will not work correctly." );
				}
				return;
			}

			if( executionCreatedStatusEffects.Contains( effect ) ){
				log.Warn( Name + " is already tracking created status effect " + effect.Name );
				return;
			}
			executionCreatedStatusEffects.Add( effect );
		}


		public void AddHealedGolem( Golem golem ) {
			if( this is ChargeAbility ) {
				Ability rootMelee = ( this as ChargeAbility ).MeleeAbility;
				if( rootMelee != null ) {
					rootMelee.AddHealedGolem( golem );
				} else {
					log.Error("Charge is executing without a root melee ability, After attack events will not work correctly." );
				}
				return;
			}
			if( executionHealedGolems.Contains( golem ) ){
				log.Warn( Name + " is already tracking healed golem " + golem.Name );
				return;
			}
			executionHealedGolems.Add( golem );
		}

		public void AddHurtGolem( Golem golem ) {
			if( this is ChargeAbility ) {
				Ability rootMelee = ( this as ChargeAbility ).MeleeAbility;
				if( rootMelee != null ) {
					rootMelee.AddHurtGolem( golem );
				} else {
					log.Error("Charge is executing without a root melee ability, After attack events will not work correctly." );
				}
				return;
			}
			if( executionHurtGolems.Contains( golem ) ){
				log.Warn( Name + " is already tracking hurt golem " + golem.Name );
				return;
			}
			executionHurtGolems.Add( golem );
		}

		public void AddDamagedGolem( Golem golem ) {
			if( this is ChargeAbility ) {
				Ability rootMelee = ( this as ChargeAbility ).MeleeAbility;
				if( rootMelee != null ) {
					rootMelee.AddDamagedGolem( golem );
				} else {
					log.Error("Charge is executing without a root melee ability, After attack events will not work correctly." );
				}
				return;
			}
			if( executionDamagedGolems.Contains( golem ) ){
				log.Warn( Name + " is already tracking damaged golem " + golem.Name );
				return;
			}
			executionDamagedGolems.Add( golem );
		}

		/// <summary>
		/// A killed golem is removed from the damaged list so it receives a death action instead of
		/// a damage action. Its killer is stored at the same position as the golem.
		/// </summary>
		public void AddKilledGolem( ICombatParticipant killer, Golem golem ) {
			if( this is ChargeAbility ) {
				Ability rootMelee = ( this as ChargeAbility ).MeleeAbility;
				if( rootMelee != null ) {
					rootMelee.AddKilledGolem( killer, golem );
				} else {
					log.Error("Charge is executing without a root melee ability, After attack events will not work correctly." );
				}
				return;
			}
			if( executionKilledGolems.Contains( golem ) ) {
				log.Warn( Name + " is already tracking killed golem " + golem.Name );
				return;
			}
			if( executionDamagedGolems.Contains( golem ) ){
				executionDamagedGolems.Remove( golem );
			}
			executionKilledGolemsKillers.Add( killer );
			executionKilledGolems.Add( golem );
		}

		// Disabling Modifications
		public void TrackDisablingModification( Modification disabling ) {
			if( !abilityDisabledStatMods.Contains( disabling ) ) {
				abilityDisabledStatMods.Add( disabling );
			}
		}

		public Modification[] GetDisablingModifications() {
			return abilityDisabledStatMods.ToArray();
		}

		public void ClearDisablingModifications() {
			abilityDisabledStatMods.Clear();
		}

		#region ICombatParticipant
		/// <summary>
		/// Explicit interface member that exposes the Action name as the participant name.
		/// </summary>
		string ICombatParticipant.Name { get { return Name; } }
		#endregion ICombatParticipant

		private enum RunState {
			Normal = 0,
			DryRun = 1,
			DryRunComplete = 2,
		}
	}
}
