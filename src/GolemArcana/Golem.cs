/*
 * Models a combat figure on a region-based board. It is filled in from JSON by
 * JSONInterpreter_Entity, joins an Army, moves between Regions, and keeps its armor, dodge,
 * health, cover, cargo, knight and movement values as Statistic objects whose Current values the
 * rules code reads. Health changes go through ModifyHealth, which records a permanent modification
 * in the StatTracker and then reports the golem to the GameModel as dead, damaged or healed. For
 * the Colossus class it also pays a share of the death mana at each newly crossed damage
 * threshold, and Killed subtracts what was already paid. The golem owns a list of GolemMovement
 * abilities, a list of Knights and at most one carried Relic; the aggregate queries
 * (UsedThisRound, CanAfford, Renew, upkeep, GetAbilityByPID) walk these in turn, and status-effect
 * visuals are spawned or destroyed when the GameModel reports a golem selection.
 */
using UnityEngine;
using ActionEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using Parse;
using ZENVORIA.Logging;


namespace GolemArcana
{
	[Serializable]
	[ActionExposed]
	public class Golem
		: AbstractActor
		, IStatModSource
		, ICombatParticipant
	{
		[NonSerialized]
		private static ILog log = ZENVORIA.Logging.Logger.GetLogger("Actor.Golem");
		[NonSerialized]
		public GolemRepresentation photoboothRep;
		
		
		#region ICombatParticipant
		/// <summary>
		/// Casts the base gameRep with as, so it yields null when gameRep holds some other
		/// representation type. SetupGolem, Killed and the floatie code call through it without a
		/// null check.
		/// </summary>
		public GolemRepresentation GameRep
		{
			get
			{
				return gameRep as GolemRepresentation;
			}
			set
			{
				gameRep = value;
			}
		}
		
		/// <summary>
		/// The explicit ICombatParticipant members only forward to the class's own members, so code
		/// that sees the golem through the interface gets the same values as code that uses it
		/// directly.
		/// </summary>
		int ICombatParticipant.PID
		{
			get
			{
				return PID;
			}
		}
		
		GameModel ICombatParticipant.ActiveModel
		{
			get
			{
				return ActiveModel;
			}
		}
		
		StatTracker ICombatParticipant.StatTracker
		{
			get
			{
				return StatTracker;
			}
		}
		
		Ability ICombatParticipant.GetAbility(int index)
		{
            return GetAbility(index);
		}
		
		Ability[] ICombatParticipant.GetAllAbilitiesInCooldown()
		{
            return GetAllAbilitiesInCooldown();
		}
		
		bool ICombatParticipant.HasStatusFlag(StatusFlags flag)
		{
			return HasStatusFlag(flag);
		}
		
		int ICombatParticipant.GetUpdatedStatusFlag(StatusFlags flag, bool isOn)
		{
			return GetUpdatedStatusFlag(flag, isOn);
		}
		
		int ICombatParticipant.AbilityCount
		{
			get
			{
				return AbilityCount;
			}
		}
		
		int ICombatParticipant.AbilitiesInCooldownCount
		{
			get
			{
				return AbilitiesInCooldownCount;
			}
		}
		
		#endregion








		public int FlagNumber { get; set; }
		/// <summary>
		/// Tracks both Current and Last. MoveToRegion reads Last after a successful move to release
		/// the golem from the region it left.
		/// </summary>
		public StatisticSimple<Region> location = new StatisticSimple<Region>(null);
		/// <summary>
		/// AddTemporaryMovementType copies cost, speed and the diagonal setting from whatever sits
		/// at index 0, and then inserts the new move at index 0.
		/// </summary>
		protected List<GolemMovement> movement = new List<GolemMovement>();
		/// <summary>
		/// Each entry pairs a temporary GolemMovement with its duration. UpdateTemporaryVariables
		/// ages the entries once per upkeep and removes expired moves from both this list and
		/// movement.
		/// </summary>
		protected List<TemporaryMovement> temporaryMovement = new List<TemporaryMovement>();
		/// <summary>
		/// The multipliers start at 1 and coverBonus starts at 0, so unmodified golems get neutral
		/// values.
		/// </summary>
		protected Statistic<float> breakawayPenaltyModifier = new Statistic<float>(1f);
		protected Statistic<float> coverModifier = new Statistic<float>(1f);
		protected Statistic<int> coverBonus = new Statistic<int>(0);
		protected DevelopmentState developmentState;
        public int deductionOID = -1;
        public string deductionString = string.Empty;

        public bool IsDummy { get; set; }

		/// <summary>
		/// Stat modifications scoped to this golem chain up to the region it currently stands in.
		/// This is null while the golem is off the board.
		/// </summary>
		public IStatModSource ParentScope
		{
			get
			{
				return location.Current;
			}
		}
		
		public string StatModSourceName
		{
			get
			{
				return uiRep.name;
			}
		}
		
		public string StatModSourceNameLocalize
		{
	        get
	        {
	            // Builds the lookup key from figureNumber, so figure 12 gives golem_12_name. The
	            // display name and the number are passed along to the lookup as well.
	            return Localize.ContentStrings.T(string.Format("golem_{0}_name", figureNumber), StatModSourceName, figureNumber);
	        }
	    }
		
		public string StatModSourceDescription
		{
			get
			{
				return uiRep.description;
			}
		}
		
		public string StatModSourceDescriptionLocalize
		{
			get
			{
				// Returns exactly the text of StatModSourceDescription; no localization lookup is
				// made here.
				return StatModSourceDescription;
			}
		}
		
		public List<Modification> Mods
		{
			get
			{
				// Rebuilt from the golem's status effects on every access, so callers get a new
				// list each time rather than a stored one.
				return ICombatParticipantHelperMethods.GetModsFromStatusEffects(this);
			}
		}
		
		public ICombatParticipant Parent
		{
			get
			{
				// A golem has no parent participant; it is the top of its own chain, unlike its
				// knights and abilities.
				return null;
			}
		}
		
		public DevelopmentState DevelopmentState
		{
			get
			{
				return developmentState;
			}
		}
		
		
		public GolemClass golemClass;
		public Codex codex;
        public Faction faction;
    	/// <summary>
    	/// armor, dodge and health are not created by the constructor and stay null until the
    	/// loader assigns them. InitializeStatTracker checks health for null, but the Current and
    	/// Base getters below do not.
    	/// </summary>
    	protected Statistic<int> armor;
		protected Statistic<int> dodge;
		protected Statistic<int> health;
		/// <summary>
		/// Health fractions indexed by DamageThreshold value. GetCurrentDamageThreshold reads only
		/// the first three entries and ignores the array entirely if it has fewer.
		/// </summary>
		public double[] damageThresholds;
		/// <summary>
		/// Maps an ability to the visual shown while that ability's status effect, or a queued
		/// prefix action from it, affects this golem. HandleOnGolemSelected drops entries whose
		/// ability no longer has either.
		/// </summary>
		private Dictionary<Ability, VFXSet> selectedSEVFX = new Dictionary<Ability, VFXSet>();
		/// <summary>
		/// Visuals shown for a limited number of selections of this golem. Their duration counts
		/// down by one each time the golem is selected.
		/// </summary>
		private List<VFXSet> selectedTimedVFX = new List<VFXSet>();
		// scene objects are not saved; a loaded golem starts with none (see OnDeserialized)
		[NonSerialized]
		private List<GameObject> activeSEVFX = new List<GameObject>();
		/// <summary>
		/// Multiplies the rules-derived death mana. For example, 1.5 turns a base value of 20 into
		/// 30.
		/// </summary>
		public Statistic<float> manaDeathMod = new Statistic<float>(1f);
		public DamageThreshold lastDamageThreshold = DamageThreshold.DamageThreshold_None;
		/// <summary>
		/// The highest threshold already paid out to a Colossus. ModifyHealth pays only when the
		/// current threshold's value exceeds this.
		/// </summary>
		private DamageThreshold lastAwardedManaAtThreshold = DamageThreshold.DamageThreshold_None;
		/// <summary>
		/// Running total of mana already paid at thresholds. Killed subtracts it so a Colossus is
		/// not paid that part twice.
		/// </summary>
		private int colossiCollectedMana = 0;
		protected Statistic<CargoCapacity> cargoCapacity;
		protected Statistic<int> knightCapacity;
		
		public Footprint footprint;
		public int totalBuildPoints;
		
		/// <summary>
		/// Index of the previous random pick, or -1 before any pick. RandomAbility and RandomKnight
		/// reroll until they get a different index.
		/// </summary>
		protected int lastRandomAbility = -1;
		protected int lastRandomKnight = -1;
		/// <summary>
		/// Placeholder returned by walk, walkAlt, fly and swim when the golem lacks that movement
		/// type. The speed and cooldown getters compare against it by reference.
		/// </summary>
		protected GolemMovement noMove;
		
		private Region startingLocation;
		private DeploymentState myDeploymentState;
		/// <summary>
		/// Set by both Killed and Withdrawn, so it means the golem has left play, not only that it
		/// died.
		/// </summary>
		public bool DeathFlagged;
		public bool PauseDeath;
		/// <summary>
		/// AddKnight caps this list at the current knightCapacity.
		/// </summary>
		public List<Knight> knights = new List<Knight>(1);
		public List<Region> lastMoveFlood = new List<Region>();
		
		protected Knight activeKnight;
		/// <summary>
		/// A golem holds at most one relic; AddRelic refuses a second one.
		/// </summary>
		protected Relic carriedRelic;
		/// <summary>
		/// Cleared in PerformUpkeep. HasUsedRelicDuringGame is never cleared here.
		/// </summary>
		public bool HasUsedRelicThisRound;
		public bool HasUsedRelicDuringGame;
		
		protected Army army;
		/// <summary>
		/// Read by AttackIgnoresArmor according to the attack's keyword.
		/// </summary>
		public Statistic<int> ignoresArmorRanged = new Statistic<int>(0);
		public Statistic<int> ignoresArmorMelee = new Statistic<int>(0);
		protected Statistic<int> contestedRangedAttackModifier = new Statistic<int>(0);
		protected Statistic<int> contestedRangedDefenseModifier = new Statistic<int>(0);
		/// <summary>
		/// Critical hits scale by 1.5 unless this statistic is modified.
		/// </summary>
		protected Statistic<float> critMultiplier = new Statistic<float>(1.5f);
		
		protected Statistic<GolemClass> displacementOffenseClass;
		protected Statistic<GolemClass> displacementDefenseClass;
		
		public bool golemUsed;
		public string[] knightSource;
		public string golemStatsFile;
		
		/// <summary>
		/// Set true in the constructor and again by InitializeStatTracker. MoveToRegion and
		/// ModifyHealth do nothing while it is false.
		/// </summary>
		protected bool initialized;
		[NonSerialized]
		private GolemFlag3D flag3D;
		
		
		/// <summary>
		/// Creates only the noMove placeholder (no movement type, zero cost and speed) and the
		/// charge ability. Every other statistic comes later from JSON.
		/// </summary>
		public Golem()
		{
            initialized = true;
			noMove = new GolemMovement(MovementType.MovementType_None, 0, 0, false, this);
			chargeAbility = new ChargeAbility(this);
		}
		
		~Golem()
		{
		}
		
		public override string ToString()
		{
			return Utilities.DebugName(this);
		}
		
		/// <summary>
		/// Decodes bytes as UTF-8 JSON and lets JSONInterpreter_Entity fill in this golem's fields.
		/// The file argument appears only in exception messages. Null bytes throw
		/// FileNotFoundException, and text that parses to null throws FormatException. Unlike
		/// FromJSON, this subscribes HandleOnGolemSelected to the model, so the caller must pass a
		/// model even though the parameter defaults to null.
		/// </summary>
		public void LoadJSONFromFile(string file, byte[] bytes, ActionEnvironment environment, GameModel model = null)
		{
			if (bytes != null)
			{
				byte[] jsonBytes = bytes;
				Hashtable hJSON = (Hashtable)fastJSON.JSON.Parse(System.Text.Encoding.UTF8.GetString(jsonBytes));
				if (hJSON == null) throw new FormatException("Error parsing Golem JSON: " + file);
				
				// ParticipantType is always Golem for this class, so the interpreter is told which
				// entity layout to expect.
				JSONInterpreter_Entity.Interpret(hJSON, this, ParticipantType, environment);
				
				ActiveModel = model;
				// The handler fires for every golem selection in the model, not only this golem's.
				// It decides inside whether to show or clear the visuals.
				ActiveModel.OnGolemSelected += HandleOnGolemSelected;
			}
			else
			{
				throw new FileNotFoundException("Could not load Golem at path " + file);
			}
			
			// Runs after interpretation so that health already exists when its range is set.
			InitializeStatTracker();
		}
		
		/// <summary>
		/// Same as LoadJSONFromFile but from an already parsed table, and without subscribing
		/// HandleOnGolemSelected. Golems built this way therefore do not react to selections.
		/// </summary>
		public void FromJSON(Hashtable json, ActionEnvironment environment, GameModel model = null)
		{
			JSONInterpreter_Entity.Interpret(json, this, ParticipantType, environment);			
			ActiveModel = model;
			
			InitializeStatTracker();
		}
		
		/// <summary>
		/// Replaces any previous StatTracker with a new one over this golem. It then sets health's
		/// range to run from 0 to the loaded current value; for example, health loaded at 30 gives
		/// the range 0 to 30.
		/// </summary>
		protected void InitializeStatTracker()
		{
			initialized = true;
			statTracker = new StatTracker(this);
			
			if (health != null)
			{
				health.SetMinMax(0, health.Current);
			}
			
			// Only Colossus-class golems get the obliterate ability. For all others the field
			// stays null, and GetAllAbilities and GetAbilityByPID check for that.
			if (golemClass == GolemClass.GolemClass_Colossus)
			{
				_colossusObliterateAbility = new ColossusObliterateAbility(this);
			}	
		}
		
		/// <summary>
		/// Needs GameRep and army to be set, so AddToArmy must run first. Golems that are not
		/// deployed are hidden and handed to the army's undeployed list instead of being shown.
		/// </summary>
		public void SetupGolem()
		{
			GameRep.SetGolem(this);
			GameRep.CreateFlag(this);
			GameRep.SetMaterialIndex(visRep.skinIndex);
			
			if (MyDeploymentState != DeploymentState.DeploymentState_Deployed)
			{
				GameRep.gameObject.SetActive(false);
				army.AddUndeployedParticipant(this);
			}
		}
		
		/// <summary>
		/// A golem can join only one army; a second call logs an error and changes nothing. As a
		/// dummy, it becomes the army's DummyGolem and is hidden rather than added as a
		/// participant. The facing copied here can later be replaced by the StartingLocation
		/// setter.
		/// </summary>
		public void AddToArmy(Army army, bool asDummy = false)
		{
			if (this.army != null)
			{
				log.Error(Name + " already part of an army");
				return;
			}
			
			this.army = army;
			PreferedFacing = army.PreferedFacing;
			
			if (asDummy)
			{
				this.army.DummyGolem = this;
				// Uses the gameRep field directly, so a representation must already be assigned
				// when asDummy is true.
				gameRep.SetActive(false);
			}
			else
			{
				this.army.AddParticipant(this);
			}
			
			Color c = GolemRepresentation.selectableColor;
			if (GameRep != null)
			{
				GameRep.SetDefaultColor(c);
			}
		}
		
		/// <summary>
		/// Returns true when the golem moved, was already in that region, or was taken off the
		/// board by passing null. It returns false when not initialized or when the region refuses
		/// the golem. The starting location is recorded before the same-region check, so even a
		/// move into the current region sets it while undeployed.
		/// </summary>
		public bool MoveToRegion(Region region, MovementType moveType, bool forceMove = false)
		{
			if (!initialized)
			{
				return false;
			}
			
			// A region becomes the starting location while the golem is undeployed, or while it
			// has no starting location or only an invalid one. For example, the first placement of
			// an undeployed golem in region R sets StartingLocation to R, which can also update
			// PreferedFacing.
			if (MyDeploymentState == DeploymentState.DeploymentState_Undeployed || StartingLocation == null || StartingLocation.terrainType.Current == TerrainType.TerrainType_Invalid)
			{
				// This is the starting location!
				StartingLocation = region;
			}
			
			if (location.Current == region)
			{
				log.Info("Golem " + ToString() + " MoveToRegion failed for [" + region + "], We're already here!");
				return true;
			}
			
			if (region != null)
			{
				// The new region accepts the golem first. Only after Current has been updated is
				// the golem removed from location.Last, so it is never in no region during a
				// successful move.
				if (region.MoveGolemHere(this, moveType, forceMove))
				{
					location.Current = region;
					if (location.Last != null)
					{
						location.Last.RemoveGolemFromHere(this);
					}
					
					return true;
				}
				else
				{
					log.Warn("Golem " + ToString() + " failed to move to region " + region.Name);
				}
			}
			else
			{
				// Move to NULL means off the board... so we should remove ourselves from the board!
				if (location.Current != null)
				{
					// Leaving the board releases the current region before clearing location, so
					// the region does not keep a stale reference.
					location.Current.RemoveGolemFromHere(this);
				}
				
				location.Current = null;
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Pays the army the golem's death mana, minus what a Colossus already collected at
		/// thresholds. For example, with ManaDeathValue 40 and three thresholds, each threshold
		/// pays 40/4 = 10; after two thresholds, 20 has been collected and death pays the remaining
		/// 20.
		/// </summary>
		public void Killed()
		{
			// Colossi have already been paid part of their mana at damage thresholds
			int alreadyCollected = golemClass == GolemClass.GolemClass_Colossus ? colossiCollectedMana : 0;
			int totalMana = ManaDeathValue - alreadyCollected;
			
			log.Info(string.Format("Golem Died: {0}. MainaGain: {1}", Name, totalMana));
			Army.ModifyMana(totalMana);
			activeModel.Tracker.WriteSingleEvent("mg", "mgd", totalMana.ToString());
			
			if (carriedRelic != null)
			{
				// The relic is dropped through the model using the current region's PID, so this
				// must happen while CurrentLocation is still set.
				activeModel.DropRelic(PID, CurrentLocation.PID, Network.player.guid);
			}
			
			Army.RemoveStatusEffectsTargeting(this);
			activeModel.GolemKilled(this);
			// The state is set to Dead and DeathFlagged is raised before
			// Army.CheckForArmyDestroyed runs.
			MyDeploymentState = DeploymentState.DeploymentState_Dead;
			DeathFlagged = true;
			GameRep.OnDeath(true);
			Army.CheckForArmyDestroyed();
			RemoveFromGame();
		}
		
		/// <summary>
		/// Removes the golem like Killed but pays no mana and drops no relic. It passes false to
		/// OnDeath and does not ask the army whether it was destroyed.
		/// </summary>
		public void Withdrawn()
		{
			Army.RemoveStatusEffectsTargeting(this);
			activeModel.GolemWithdrawn(this);
			MyDeploymentState = DeploymentState.DeploymentState_Withdrawn;
			DeathFlagged = true;
			GameRep.OnDeath(false);
			RemoveFromGame();
		}
		
		private void RemoveFromGame()
		{
		}
		
		/// <summary>
		/// Searches a copy of the army's status effects for this golem's PID. HasDebuff does the
		/// same for debuffs.
		/// </summary>
		public bool HasBuff()
		{
			List<StatusEffect> effects = army.CopyStatusEffectsFor(PID);
			return effects.Find(delegate(StatusEffect x) {
				return x.EffectType == StatusEffectType.StatusEffectType_Buff;
			}) != null;
		}
		
		public bool HasDebuff()
		{
			List<StatusEffect> effects = army.CopyStatusEffectsFor(PID);
			return effects.Find(delegate(StatusEffect x) {
				return x.EffectType == StatusEffectType.StatusEffectType_Debuff;
			}) != null;
		}

		public void SetFigureNumber(string number)
		{
			figureNumber = number;
		}

		/// <summary>
		/// The rules value is scaled by manaDeathMod and truncated. For example, 25 × 1.5 = 37.5
		/// gives 37.
		/// </summary>
		public int ManaDeathValue 
		{
			get
			{
				int totalMana = Rules.CalculateManaForDeadGolem(this);
				return (int) (totalMana * manaDeathMod.Current);
			}
		}
		
		public int BaseArmor 
		{
			get
			{
				return armor.Base;
			}
		}
		
		public int CurrentArmor
		{
			get
			{
				return armor.Current;
			}
		}
		
		public Statistic<int> GetStatisticArmor()
		{
			return armor;
		}
		
		public int CurrentDodge
		{
			get
			{
				return dodge.Current;
			}
		}
		
		public Statistic<int> GetStatisticDodge()
		{
			return dodge;
		}
		
		public int CurrentHealth
		{
			get
			{
				return health.Current;
			}
		}
		
		public int BaseHealth
		{
			get
			{
				return health.Base;
			}
		}
		
		/// <summary>
		/// Current over base health, clamped to 0..1. For example, 18 of 24 gives 0.75.
		/// </summary>
		public float CurrentHealthPercentage
		{
			get
			{
				return Mathf.Clamp01((float)health.Current / (float)health.Base);
			}
		}


		public void LogHealthHistory(){
			log.Debug(Name + " health history: \n" + health.History());
		}
		
		
		/// <summary>
		/// These thresholds are truncated fractions of base health. For example, base 30 gives 22,
		/// 15 and 7.
		/// </summary>
		public int ThreeQuartersHealth
		{
			get
			{
				return (int)(health.Base * 0.75f);
			}
		}
		
		public int HalfHealth
		{
			get
			{
				return (int)(health.Base * 0.50f);
			}
		}
		
		public int QuarterHealth
		{
			get
			{
				return (int)(health.Base * 0.25f);
			}
		}
		
		/// <summary>
		/// Returns threshold, starting with greatest damage. Literal mapping (need_to_divide_by_3)
		/// </summary>
		/// <returns>The current damage threshold.</returns>
		public DamageThreshold GetCurrentDamageThreshold()
		{
			if (damageThresholds == null || (damageThresholds != null && damageThresholds.Length < 3))
				return DamageThreshold.DamageThreshold_None;

			// Index 2 is checked first, so the most severe matching threshold wins. For example,
			// with thresholds {0.75, 0.5, 0.25} and 40% health, 0.40 is above 0.25 but at most
			// 0.5, so the result is (DamageThreshold)1.
			for(int i = 2; i >= 0; --i)
			{
				if (CurrentHealthPercentage <= damageThresholds[i])
					return (DamageThreshold)i;
			}

			return DamageThreshold.DamageThreshold_None;
		}

		/// <summary>
		/// Records the change as a permanent "health" modification in the StatTracker, then
		/// classifies it. Subtracting a positive value or adding a negative one counts as damage;
		/// the reverse counts as healing. A value of 0 is recorded but triggers neither branch.
		/// Dead golems are ignored entirely.
		/// </summary>
		public void ModifyHealth(int value, Operation operation)
		{
        	if (!initialized)
        	{
            	return;
        	}

			if (CurrentHealth <= 0)
			{
				// No point in doing anything if we're already dead
				return;
			}
			
			// Full health is judged against health.Base, so a heal at Base is skipped before
			// anything is recorded.
			if (operation == Operation.Operation_Add && CurrentHealth == health.Base)
			{
				// We're already at full health and can't be healed any more
				return;
			}
			
			IStatModSource source;
			// While an ability is being resolved, the modification is attributed to that ability;
			// otherwise the golem itself is the source.
			if (activeModel.CurrentTargetInfo == null) {
				source = (IStatModSource) this;
			} else {
				source = (IStatModSource) activeModel.CurrentTargetInfo.ActiveAbility;
			}
			
			
			// The name "health" must match the name under which the StatTracker holds the health
			// statistic.
			statTracker.AddPermanentModification(source, "health", operation, value); 
			
			if ((operation == Operation.Operation_Subtract && value > 0) || (operation == Operation.Operation_Add && value < 0))
			{
				// We've taken damage!
				if (CurrentHealth <= 0)
				{
					// We've taken so much damage that we're dead!
					ICombatParticipant source2 = null;
					// When both an ability and a status effect are active, the status effect's
					// creator is blamed for the death, because it is assigned second.
					Ability ability = GameModelAccessors.ActiveAbility;
					StatusEffect statusEffect = GameModelAccessors.ActiveStatusEffect;
					if (ability != null)
					{
						source2 = ability.Owner;
					}
					if (statusEffect != null)
					{
						source2 = statusEffect.Creator;
					}
					
					activeModel.FlagForDeath(source2, this);
				}
				else
				{
					activeModel.FlagAsDamaged(this);
					activeModel.FlagAsHurt(this);
				}

				// The floatie shows value exactly as passed, so damage given as Add with -5 reads
				// "-5 DAMAGE".
				GameRep.ShowFloatie(Localize.Strings.T("{0} DAMAGE", value), Constants.WHITE_COLOR);
				
				// Damage that arrives while a status effect is active is treated as damage over
				// time. It gets its own sound and a VFX parented to the golem's transform.
				if (GameModelAccessors.ActiveStatusEffect != null)
				{
					SoundManager.PlaySound(SoundConstants.SFX_DOT_HIT_00);
					
					GameObject vfx = (GameObject) GameObject.Instantiate(UnityEngine.Resources.Load("VFX/fx_DamageOverTime", typeof(GameObject)));
                   	vfx.transform.parent = GameRep.thisTransform;
					vfx.transform.localPosition = Vector3.zero;
					vfx.transform.localScale = Vector3.one;
				}

				// Threshold mana is paid only to a Colossus that survives the hit and has
				// thresholds configured; a lethal hit is settled by Killed instead.
				if(golemClass == GolemClass.GolemClass_Colossus
				   && CurrentHealth > 0
				   && damageThresholds != null
				   )
				{
					//Convert mana so far given this round?
					int thresholdValue = (int)GetCurrentDamageThreshold();
					int lastAwardedValue = (int)lastAwardedManaAtThreshold;

					// A payout happens only when the current threshold's value exceeds the last
					// paid one. If a single hit jumps past several thresholds, one share is paid
					// and the highest threshold is recorded.
					if(thresholdValue > lastAwardedValue)
					{
						//Calculate Mana Gain
						int totalMana = Mathf.FloorToInt((float)(ManaDeathValue / (damageThresholds.Length + 1)));

						// The log shows the previously paid threshold, because
						// lastAwardedManaAtThreshold is updated only after this line.
						log.Info(string.Format("Colossus {0} Crossed Threshold {1}: MainaGain: {2}", this.Name, lastAwardedManaAtThreshold.ToString(), totalMana));
						//Add to mana
						Army.ModifyMana(totalMana);
						GameRep.ShowFloatie(Localize.Strings.T("{0} MANA", totalMana.ToString()), Constants.WHITE_COLOR);
						activeModel.Tracker.WriteSingleEvent("mg", "mgt", totalMana.ToString());

						lastAwardedManaAtThreshold = (DamageThreshold)thresholdValue;
						colossiCollectedMana += totalMana;
					}
				}
			}
			else if ((operation == Operation.Operation_Add && value > 0) || (operation == Operation.Operation_Subtract && value < 0))
			{
				// We've been healed!
				GameRep.ShowFloatie(Localize.Strings.T("{0} HEAL", value), Constants.WHITE_COLOR);

				activeModel.FlagAsHealed(this);
            }
		}
		
		public Statistic<int> GetStatisticHealth()
		{
			return health;
		}

		public CargoCapacity CurrentCargoCapacity
		{
			get
			{
				return cargoCapacity.Current;
			}
		}
		
		public Statistic<CargoCapacity> GetStatisticCargoCapacity()
		{
			return cargoCapacity;
		}
		
		public int CurrentKnightCapacity
		{
			get
			{
				return knightCapacity.Current;
			}
		}
		
		public Statistic<int> GetStatisticKnightCapacity()
		{
			return knightCapacity;
		}
		
		public int TotalBuildPoints
		{
			get
			{
				return totalBuildPoints;
			}
		}
		
		/// <summary>
		/// True if any of the golem's abilities, movement types or knights was used this round.
		/// Null abilities and knights are skipped, and the carried relic is not checked.
		/// </summary>
		public override bool UsedThisRound
		{
			get
			{
				for (int i = 0; i < AbilityCount; ++i)
				{
					Ability ability = GetAbility(i);
					if (ability != null && ability.UsedThisRound)
					{
						return true;
					}
				}
				
				for (int j = 0; j < movement.Count; ++j)
				{
					if (movement[j].UsedThisRound)
					{
						return true;
					}
				}
				
				for (int k = 0; k < knights.Count; ++k)
				{
					Knight knight = knights[k];
					if (knight != null && knight.UsedThisRound)
					{
						return true;
					}
				}
				
				return false;
			}
		}
		
		/// <summary>
		/// Both counts are 0 while the golem has no valid location, without asking GolemUtils.
		/// </summary>
		public int FriendlyGolemCountInRegion
		{
			get
			{
				if (!LocationValid)
				{
					return 0;
				}
				return GolemUtils.CheckFriendlyGolemCountInRegion(this, location.Current);
			}
		}
		
		public int EnemyGolemCountInRegion
		{
			get
			{
				if (!LocationValid)
				{
					return 0;
				}
				return GolemUtils.CheckEnemyGolemCountInRegion(this, location.Current);
			}
		}
		
		/// <summary>
		/// Skips null entries and the golem itself. Each remaining golem is classed by its army's
		/// team against this golem's team GUID, so every occupant must have an army.
		/// </summary>
		public Golem[] AllEnemiesInRegion
		{
			get
			{
				List<Golem> enemies = new List<Golem>();
				
				if (CurrentLocation != null)
				{
					foreach(Golem g in CurrentLocation.occupyingGolems)
					{
						if (g == null || g == this) 
						{
							continue;
						}
						
						if( g.Army.Team.IsEnemy(army.Team.GUID) )
						{
							enemies.Add(g);
						}
					}
				}
				
				return enemies.ToArray();
			}
		}
		
		public Golem[] AllFriendliesInRegion
		{
			get
			{
				List<Golem> friendlies = new List<Golem>();
				
				if (CurrentLocation != null)
				{
					foreach(Golem g in CurrentLocation.occupyingGolems)
					{
						if (g == null || g == this) 
						{
							continue;
						}
						
						if( g.Army.Team.IsAlly(army.Team.GUID) )
						{
							friendlies.Add(g);
						}
					}
				}
				
				return friendlies.ToArray();
			}
		}
		
		/// <summary>
		/// Unlike the two lists above, this one takes every other occupant, whatever its team.
		/// </summary>
		public Golem[] AllOthersInRegion
		{
			get
			{
				List<Golem> others = new List<Golem>();
				
				if (CurrentLocation != null)
				{
					foreach(Golem g in CurrentLocation.occupyingGolems)
					{
						if (g == null || g == this) 
						{
							continue;
						}
				
						others.Add(g);
					}
				}
				
				return others.ToArray();
			}
		}

		public float BreakawayPenaltyModifier 
		{
			get 
			{
				return breakawayPenaltyModifier.Current;	
			}
		}
		
		public float CoverModifier
		{
			get
			{
				return coverModifier.Current;
			}
		}
		
		public Statistic<float> GetStatisticCoverModifier()
		{
			return coverModifier;
		}
		
		public int CoverBonus
		{
			get
			{
				return coverBonus.Current;
			}
		}
		
		public Statistic<int> GetStatisticCoverBonus()
		{
			return coverBonus;
		}
		
		public int CurrentTerrainCover
		{
			get
			{
				return Rules.GetTotalTerrainCoverMod(this, false, location.Current);
			}
		}
		
		/// <summary>
		/// When the new starting region is a deployment zone for this army and names a facing, that
		/// facing becomes PreferedFacing. The setter reads army, so a non-null value needs the
		/// golem to be in an army.
		/// </summary>
		public Region StartingLocation
		{
			get 
			{
				return startingLocation;	
			}
			set 
			{
				startingLocation = value;
				
				if (startingLocation != null && startingLocation.IsDeploymentZoneForArmy(army.PlayerNumber))
				{ //HACK: Another way the whole thing breaks if we only have one deployment zone.
					//based on initial location, update prefered facing
					if (StartingLocation.DeploymentData.preferedFacing != GameFacing.GameFacing_None)
						PreferedFacing = StartingLocation.DeploymentData.preferedFacing;
				}
			}
		}
		
		public Region CurrentLocation
		{
			get 
			{
				return location.Current;	
			}
		}
		
		public Region LastLocation
		{
			get 
			{
				return location.Last;	
			}
		}
		
		public GameFacing PreferedFacing
		{
			get;
			private set;
		}
		
		/// <summary>
		/// The facing is stored on the representation, not on the golem, so it needs GameRep.
		/// </summary>
		public GameFacing CurrentFacing
		{
			get 
			{
				return GameRep.CurrentFacing;	
			}
			set 
			{
				GameRep.CurrentFacing = value;
			}
		}
		
		public void SetCurrentFacingToPrefered()
		{
			CurrentFacing = PreferedFacing;
		}
		
		public int PriorityInRegion
		{
			get;
			set;
		}
		
		public StatisticSimple<Region> GetStatisticLocation()
		{
			return location;	
		}
		
		/// <summary>
		/// All four conditions must hold. A withdrawn or undeployed golem, or one off the board, is
		/// not alive even with health left.
		/// </summary>
		public bool Alive
		{
			get
			{
				return MyDeploymentState == DeploymentState.DeploymentState_Deployed &&  health != null && health.Current > 0 && LocationValid;
			}
		}
		
		/// <summary>
		/// A region whose terrain is Invalid counts as no location.
		/// </summary>
		public bool LocationValid
		{
			get
			{
				return location != null && location.Current != null && (location.Current.terrainType.Current != TerrainType.TerrainType_Invalid);
			}
		}
		
		public DeploymentState MyDeploymentState
		{
			get
			{
				return myDeploymentState;
			}
			// Every assignment of Deployed notifies the army, including one that repeats the
			// current state.
			set
			{
				myDeploymentState = value;
				if (myDeploymentState == DeploymentState.DeploymentState_Deployed)
				{
					army.OnGolemDeployed(this);
				}
			}
		}
		
		public int KnightCount
		{
			get
			{
				return knights.Count;
			}
		}
		
		public Relic CarriedRelic
		{
			get
			{
				return carriedRelic;
			}
		}
		
		public bool IsCarryingRelic
		{
			get
			{
				return carriedRelic != null;
			}
		}
		
		public Army Army
		{
			get
			{
				return army;
			}
		}
		
		public ParticipantType ParticipantType
		{
			get
			{
				return ParticipantType.ParticipantType_Golem;
			}
		}
		
		/// <summary>
		/// These return null rather than throwing when fewer knights are present.
		/// </summary>
		public Knight FirstKnight
		{
			get
			{
				if (knights == null || knights.Count < 1)
				{
					return null;
				}
				
				return knights[0];
			}
		}
		
		public Knight SecondKnight
		{
			get
			{
				if (knights == null || knights.Count < 2)
				{
					return null;
				}
				
				return knights[1];
			}
		}
		
		public Knight ThirdKnight
		{
			get
			{
				if (knights == null || knights.Count < 3)
				{
					return null;
				}
				
				return knights[2];
			}
		}
		
		public GolemClass CurrentDisplacementOffenseClass
		{
			get
			{
				return displacementOffenseClass.Current;
			}
		}
		
		public Statistic<GolemClass> GetStatisticDisplacementOffenseClass()
		{
			return displacementOffenseClass;
		}
		
		public GolemClass CurrentDisplacementDefenseClass
		{
			get
			{
				return displacementDefenseClass.Current;
			}
		}
		
		public Statistic<GolemClass> GetStatisticDisplacementDefenseClass()
		{
			return displacementDefenseClass;
		}
		
		/// <summary>
		/// Only melee and ranged attacks have armor-ignore values; any other keyword gives 0.
		/// </summary>
		public int AttackIgnoresArmor(AbilityKeyword keyword)
		{
			switch(keyword)
			{
			case AbilityKeyword.AbilityKeyword_Melee:
				return ignoresArmorMelee.Current;
			case AbilityKeyword.AbilityKeyword_Ranged:
				return ignoresArmorRanged.Current;
			}
			
			return 0;
		}
		
		public int CurrentContestedRangedAttackModifier
		{
			get
			{
				return contestedRangedAttackModifier.Current;
			}
		}
		
		public Statistic<int> GetStatisticContestedRangedAttackModifier()
		{
			return contestedRangedAttackModifier;
		}
		
		public int CurrentContestedRangedDefenseModifier
		{
			get
			{
				return contestedRangedDefenseModifier.Current;
			}
		}
		
		public Statistic<int> GetStatisticContestedRangedDefenseModifier()
		{
			return contestedRangedDefenseModifier;
		}
		
		public float CurrentCritMultiplier
		{
			get
			{
				return critMultiplier.Current;
			}
		}
		
		public Statistic<float> GetStatisticCritMultiplier()
		{
			return critMultiplier;
		}
		
		/// <summary>
		/// Returns default(T), for example 0 for int, until InitializeStatTracker has created the
		/// tracker.
		/// </summary>
		public T GetStatistic<T>(string name)
		{
			if (statTracker != null)
			{
				return statTracker.GetStatistic<T>(name).Current;
			}
			
			return default(T);
		}
		
		/// <summary>
		/// Gathers modifications from the golem's own statistics, then from each valid ability,
		/// then from each movement other than None. Names are deduplicated: the first source whose
		/// statistic of a given name has modifications wins, so if both the golem's and an
		/// ability's "armor" carry mods, only the golem's are returned. A statistic with no mods
		/// does not block the same name further on.
		/// </summary>
		public List<Modification> GetAllModifications()
		{
			List<Modification> mods = new List<Modification>();
			List<string> addedStats = new List<string>();
			List<StatisticInfo> statInfo = StatTracker.AllStatistics;
			StatisticInfo stat = null;
			List<Modification> statMods = null;
			string statName = string.Empty;
			   
			for (int i = 0; i < statInfo.Count; ++i)
			{
				stat = statInfo[i];
				statName = stat.GetName();
				
				if (addedStats.Contains(statName))
				{
					// We've already seen this stat
					continue;
				}
				
				statMods = stat.GetModifications();
				if (statMods.Count > 0)
				{
					mods.AddRange(statMods);
					addedStats.Add(statName);
				}
			}
			
			Ability ability = null;
			for (int j = 0; j < AbilityCount; ++j)
			{
				ability = GetAbility(j);
				if (!ability.IsValid)
				{
					continue;
				}
				
				statInfo = ability.StatTracker.AllStatistics;
				for (int k = 0; k < statInfo.Count; ++k)
				{
					stat = statInfo[k];
					statName = stat.GetName();
					
					if (addedStats.Contains(statName))
					{
						// We've already seen this stat
						continue;
					}
					
					statMods = stat.GetModifications();
					if (statMods.Count > 0)
					{
						mods.AddRange(statMods);
						addedStats.Add(statName);
					}
				}
			}
			
			GolemMovement m = null;
			for (int m2 = 0; m2 < MovementCount; ++m2)
			{
				m = GetGolemMovement(m2);
				if (m.MoveType == MovementType.MovementType_None)
				{
					// Still haven't refactored for Walk being 0 so ignore None
					continue;
				}
				
				statInfo = m.StatTracker.AllStatistics;
				for (int k = 0; k < statInfo.Count; ++k)
				{
					stat = statInfo[k];
					statName = stat.GetName();
					
					if (addedStats.Contains(statName))
					{
						// We've already seen this stat
						continue;
					}
					
					statMods = stat.GetModifications();
					if (statMods.Count > 0)
					{
						mods.AddRange(statMods);
						addedStats.Add(statName);
					}
				}
			}
			
			return mods;
		}
		
		/// <summary>
		/// Only the AP, HP, mana and remaining-uses bits count. Any other bit in the ability's
		/// status does not stop it from being affordable.
		/// </summary>
		private bool CanAffordAbility(Ability ability)
		{
            Rules.AbilityUseStatus statusMask = Rules.AbilityUseStatus.NOT_ENOUGH_AP
                | Rules.AbilityUseStatus.NOT_ENOUGH_HP
                | Rules.AbilityUseStatus.NOT_ENOUGH_MANA
                | Rules.AbilityUseStatus.NOT_ENOUGH_USES_LEFT;

            Rules.AbilityUseStatus abilityStatus = Rules.GetAbilityUseStatus(ability);
			if ((statusMask & abilityStatus) == 0)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Stops at the first affordable choice. It checks the golem's valid abilities, then its
		/// movements (skipped for a Construct), then each knight's valid abilities, then the
		/// carried relic's. It returns false only when none can be paid for.
		/// </summary>
		public bool CanAfford()
		{
			bool isConstruct = this is Construct;
			
			for (int i = 0; i < AbilityCount; ++i)
			{
				Ability ability = GetAbility(i);
				if (!ability.IsValid)
				{
					continue;
				}
				
				if (CanAffordAbility(ability))
				{
					return true;
				}
			}
			
			if (!isConstruct)
			{
				for (int i = 0; i < MovementCount; ++i)
				{
					GolemMovement ability = GetGolemMovement(i);
					if (ability.MoveType == MovementType.MovementType_None)
					{
						// Still haven't refactored for Walk being 0 so ignore None
						continue;
					}
				
					if (CanAffordAbility(ability))
					{
						return true;
					}
				}
			}
			
			for (int i = 0; i < KnightCount; ++i)
			{
				Knight knight = GetKnight(i);
				for (int j = 0; j < knight.AbilityCount; ++j)
				{
					Ability ability = knight.GetAbility(j);
					if (!ability.IsValid)
					{
						continue;
					}
				
					if (CanAffordAbility(ability))
					{
						return true;
					}
				}
			}
			
			Relic r = CarriedRelic;
			if (r != null)
			{			
				for (int i = 0; i < r.AbilityCount; ++i)
				{
					Ability ability = r.GetAbility(i);
					if (!ability.IsValid)
					{
						continue;
					}
				
					if (CanAffordAbility(ability))
					{
						return true;
					}
				}
			}

			return false;
		}
		
		/// <summary>
		/// With no modToCheck, shows a floatie for every modification that has floatie text.
		/// Otherwise it stops at the first modification equal to modToCheck. The callback runs only
		/// if at least one floatie was shown.
		/// </summary>
		public void ShowStatisticFloaties(StatusEffect modToCheck = null, ShowedFloatie showedFloatie = null)
		{
			//HACK - Works fine for one floatie... but not for multiple ones
			List<Modification> mods = GetAllModifications();
			
			Modification mod = null;
			bool showedFloat = false;
			for (int i = 0; i < mods.Count; ++i)
			{
				mod = mods[i];
				
				if (modToCheck == null)
				{
					if (!string.IsNullOrEmpty(mod.Floatie))
					{
						GameRep.ShowFloatie(mod.Floatie, Constants.WHITE_COLOR);
						showedFloat = true;
					}
				}
				else if (modToCheck != null && mod == modToCheck)
				{	
					if (!string.IsNullOrEmpty(mod.Floatie))
					{
						GameRep.ShowFloatie(mod.Floatie, Constants.WHITE_COLOR);
						showedFloat = true;
					}
					break;
				}
			}
			
			if (showedFloat && showedFloatie != null)
			{
				showedFloatie();
			}
		}
		
		/// <summary>
		/// Shows floaties only for modifications that are not in oldMods, so passing the list from
		/// an earlier GetAllModifications call shows what has been added since.
		/// </summary>
		public void ShowStatisticFloatiesCompare(List<Modification> oldMods, ShowedFloatie showedFloatie = null)
		{
			List<Modification> mods = GetAllModifications();
			Modification mod = null;
			bool showedFloat = false;
			for (int i = 0; i < mods.Count; ++i)
			{
				mod = mods[i];
				
				if (!oldMods.Contains(mod))
				{
					if (!string.IsNullOrEmpty(mod.Floatie))
					{
						GameRep.ShowFloatie(mod.Floatie, Constants.WHITE_COLOR);
						showedFloat = true;
					}
				}
			}
			
			if (showedFloat && showedFloatie != null)
			{
				showedFloatie();
			}
		}
		
		
		public delegate void KnightVisitor(Knight k);
		public delegate void ShowedFloatie();
		public ChargeAbility ChargeAbility
		{
			get
			{
				return chargeAbility;
			}
		}
		ChargeAbility chargeAbility;

		ColossusObliterateAbility _colossusObliterateAbility;

		public ColossusObliterateAbility colossusObliterateAbility 
		{
			get
			{
				return _colossusObliterateAbility;
			}
		}
		/// <summary>
		/// Switches the shared obliterate ability into displacement mode before returning it.
		/// Nothing here switches it back, and the plain getter returns the same object.
		/// </summary>
		public ColossusObliterateAbility colossusObliterateAbilityForDisplacement
		{
			get
			{
				if (_colossusObliterateAbility != null){
					_colossusObliterateAbility.SetDisplacementMode(true);
				}
				return _colossusObliterateAbility;
			}
		}

		/// <summary>
		/// CheckNeedsBurnoutPassive reports true for a Colossus until this is assigned.
		/// </summary>
		Ability burnoutAbilityPassive = null;
		public Ability BurnoutAbilityPassive 
		{
			get
			{
				return burnoutAbilityPassive;
			}
			set
			{
				burnoutAbilityPassive = value;
			}
		}

		/// <summary>
		/// Counts the rounds of renewal left. Renew adds to it and PerformUpkeep lowers it by 1,
		/// never below 0.
		/// </summary>
		protected StatisticSimple<int> renewalCooldown = new StatisticSimple<int>(0);
		
		public bool IsRenewing
		{
			get
			{
				return renewalCooldown.Current > 0;
			}
		}
		
		/// <summary>
		/// Extends renewal and renews every golem ability, movement and knight ability; the relic's
		/// abilities are not touched. For example, Renew(2) from 0 gives 2; after two upkeeps it is
		/// back to 0 and IsRenewing turns false.
		/// </summary>
		public void Renew(int renewalDuration)
		{
			renewalCooldown.Current += renewalDuration;
			
			for (int i = 0; i < AbilityCount; ++i)
			{
				Ability ability = GetAbility(i);
				if (ability != null)
				{
					ability.RenewAbility();
				}
			}
			
			for (int i = 0; i < movement.Count; ++i)
			{
				movement[i].RenewAbility();
			}
			
			ForEachKnight(delegate(Knight k) {
				for (int j = 0; j < k.AbilityCount; ++j)
				{
					Ability ability = k.GetAbility(j);
					if (ability != null)
					{
						ability.RenewAbility();
					}
				}
			});
		}

		/// <summary>
		/// The base actor runs first, then each knight, then each movement type.
		/// </summary>
		public override void PerformPreUpkeep()
		{
			base.PerformPreUpkeep();

			ForEachKnight(delegate(Knight k) {
				k.PerformPreUpkeep();
			});
			
			for (int i = 0; i < movement.Count; ++i)
			{
				movement[i].PerformPreUpkeep();
			}
		}

		public override void PerformUpkeep()
		{
			base.PerformUpkeep();
			
			ForEachKnight(delegate(Knight k) {
				k.PerformUpkeep();
			});
			
			for (int i = 0; i < movement.Count; ++i)
			{
				movement[i].PerformUpkeep();
			}
			
			// Temporary moves are aged after the movement upkeep above, so an expiring move still
			// gets its upkeep in its last round.
			UpdateTemporaryVariables();
			
			GameRep.SetSelectionState(SelectionState.SelectionState_Default);
			HasUsedRelicThisRound = false;
			
			renewalCooldown.Current = Mathf.Max(renewalCooldown.Current - 1, 0);
		}
		
		/// <summary>
		/// When an entry expires, it is removed from both lists and i steps back, so the entry that
		/// slides into its slot is not skipped.
		/// </summary>
		public void UpdateTemporaryVariables()
		{
			TemporaryMovement temp;
			
			for (int i = 0; i < temporaryMovement.Count; ++i)
			{
				temp = temporaryMovement[i];
				temp.Age();
				
				if (!temp.Active)
				{
					temporaryMovement.Remove(temp);
					movement.Remove(temp.Move);
					--i;
				}
			}
		}

		/// <summary>
		/// Looks in the base actor's abilities first, then movements, the charge ability, the
		/// Colossus obliterate ability, each knight and the carried relic. The first match is
		/// returned; when nothing matches, it logs a warning and returns null.
		/// </summary>
		public override Ability GetAbilityByPID(int pid)
		{
			Ability ability = base.GetAbilityByPID(pid);
			if (ability != null)
			{
				return ability;
			}
			
			for (int i = 0; i < movement.Count; ++i)
			{
				GolemMovement gMove = movement[i];
				if (gMove != null && gMove.PID == pid)
				{
					return gMove;
				}
			}
			
			if (pid == chargeAbility.PID)
			{
				return chargeAbility;
			}
			
			if (colossusObliterateAbility != null && pid == _colossusObliterateAbility.PID)
			{
				return colossusObliterateAbility;
			}
			
			for (int i = 0; i < knights.Count; ++i)
			{
				ability = knights[i].GetAbilityByPID(pid);
				if (ability != null)
				{
					return ability;
				}
			}
			
			if (carriedRelic != null)
			{
				ability = carriedRelic.GetAbilityByPID(pid);
				if (ability != null)
				{
					return ability;
				}
			}
			
			log.Warn("Ability not found! " + pid);
			return null;
		}
		
		/// <summary>
		/// Only the main ability list: movement, passive, charge and obliterate abilities are left
		/// out.
		/// </summary>
		public Ability[] AllAbilities()
		{
			return abilities.ToArray();
		}
		
		public Ability[] AllAbilitiesIncludingPassive()
		{
			List<Ability> all = new List<Ability>(abilities);
			if (passiveAbility != null)
			{
				all.Add(passiveAbility);
			}
			return all.ToArray();
		}
		
		/// <summary>
		/// Cache reused by GetAllAbilities and read by AllDisabledAbilities, which therefore sees
		/// an empty list until GetAllAbilities has run.
		/// </summary>
		List<Ability> allAbilities = new List<Ability>();
		
		/// <summary>
		/// The cache is rebuilt only when the expected count differs from the cached count. A
		/// passive that is present but not valid is counted in total but not added, so the counts
		/// never match and the cache is rebuilt on every call.
		/// </summary>
		public override Ability[] GetAllAbilities()
		{
			int total = abilities.Count;
			
			total += movement.Count;
			
			if (passiveAbility != null) total++;
			if (_colossusObliterateAbility != null) total++;
			
			if (allAbilities.Count != total)
			{
				allAbilities.Clear();
				
				allAbilities.AddRange(abilities);
				allAbilities.AddRange(movement.ConvertAll<Ability>(x => (Ability)x));
				
				if (passiveAbility != null && passiveAbility.IsValid)
				{
					allAbilities.Add(passiveAbility);
				}

				if (_colossusObliterateAbility != null){
					allAbilities.Add(_colossusObliterateAbility);
				}
			}
			
			return allAbilities.ToArray();
		}
		
		/// <summary>
		/// Ranged here means any ability with a range above 0, not the Ranged keyword.
		/// </summary>
		public Ability[] AllRangedAbilities()
		{
			return (abilities.FindAll( delegate(Ability x) { 
				return x.range.Current > 0; 
			})).ToArray();
		}
		
		public Ability[] AllMeleeAbilities()
		{
			return (abilities.FindAll( delegate(Ability x) { 
				return x.abilityKeyword.Current == AbilityKeyword.AbilityKeyword_Melee; 
			})).ToArray();
		}
		
		/// <summary>
		/// Picks the ability with the largest cooldown value. Ties keep the earliest, and it
		/// returns null when no cooldown is above 0.
		/// </summary>
		public Ability HighestAPAbility()
		{
			Ability maxAP = null;
			int maxAPVal = 0;
			
			Ability ability;
			for (int i = 0; i < AbilityCount; ++i)
			{
				ability = GetAbility(i);
				if (ability == null)
				{
					continue;
				}
				
				if (ability.cooldown.Current > maxAPVal)
				{
					maxAP = ability;
					maxAPVal = ability.cooldown.Current;
				}
			}
			
			return maxAP;
		}
		
		/// <summary>
		/// Rerolls until the index differs from the previous pick, so two consecutive random picks
		/// never repeat. A single ability is returned directly, and that pick is not remembered.
		/// </summary>
		public Ability RandomAbility()
		{
			if (AbilityCount == 1)
			{
				return GetAbility(0);
			}
			
			int ability = CoreMath.GetRandomNumber(0, AbilityCount);
			while(ability == lastRandomAbility)
			{
				ability = CoreMath.GetRandomNumber(0, AbilityCount);
			}
			lastRandomAbility = ability;
			return GetAbility(ability);
		}
		
		/// <summary>
		/// Picks uniformly among abilities that are not shut down. If every ability is shut down,
		/// it still returns the first ability.
		/// </summary>
		public Ability RandomAvailableAbility()
		{
			if (AbilityCount == 1)
			{
				return GetAbility(0);
			}

			List<Ability> possibleAbilites = new List<Ability>();
			for (int i = 0; i < AbilityCount; i++)
			{
				Ability thisAbility = AllAbilities()[i];
				if (!thisAbility.HasStatusFlag(StatusFlags.StatusFlags_ShutDown))
				{
					possibleAbilites.Add(thisAbility);
				}
			}
			
			if(possibleAbilites.Count < 1)
			{
				return GetAbility(0);
			}
			
			int abilityNum = CoreMath.GetRandomNumber(0, possibleAbilites.Count);
			Ability finalAbility = possibleAbilites[abilityNum];
			return finalAbility;
		}
		
		/// <summary>
		/// Filters the cached list that GetAllAbilities built, not the live ability lists.
		/// </summary>
		public Ability[] AllDisabledAbilities()
		{
			return (allAbilities.FindAll( delegate(Ability x) {
				return x.IsDisabled;	
			})).ToArray();
		}
		
		public Ability RandomDisabledAbility()
		{
			Ability randomAbility = null;
			Ability[] possibleAbilities = AllDisabledAbilities();
			if (possibleAbilities.Length > 0)
			{
				randomAbility = possibleAbilities[UnityEngine.Random.Range(0, possibleAbilities.Length)];
			}
			return randomAbility;
		}
		
		/// <summary>
		/// Refuses null knights, and refuses new ones once the count equals knightCapacity. An
		/// accepted knight is registered as a participant of the golem's army when there is one.
		/// </summary>
		public bool AddKnight(Knight knight)
		{
			if (knight == null)
			{
				log.Error(Name + " cannot add NULL knight");
				return false;	
			}
			
			if (knights.Count == knightCapacity.Current)
			{
				log.Warn(Name + " cannot hold any additional knights");
				return false;	
			}
			
			if (army != null)
			{
				army.AddParticipant(knight);
			}
			
			knights.Add(knight);
			return true;
		}
		
		/// <summary>
		/// Removes the knight from the list only; it stays registered with the army and
		/// activeKnight is not changed.
		/// </summary>
		public bool RemoveKnight(int idx)
		{
			if (idx >= KnightCount)
			{
				log.Error(Name + " cannot remove knight from index " + idx);
				return false;	
			}
			
			knights.RemoveAt(idx);
			return true;
		}
		
		public Knight GetKnight(int idx)
		{
			if (idx < 0 || idx >= knights.Count)
			{
				log.Error("Knight index out of range " + idx + " of " + knights.Count);
				return null;	
			}
			
			return knights[idx];
		}
		
		public Knight[] GetAllKnights()
		{
			return knights.ToArray();
		}
		
		/// <summary>
		/// Out-of-range indices log an error, return null and leave the previous active knight in
		/// place.
		/// </summary>
		public Knight SetActiveKnight(int idx)
		{
			if (idx < 0 || idx >= knights.Count)
			{
				log.Error("Knight index out of range " + idx + " of " + knights.Count);
				return null;	
			}
			
			activeKnight = knights[idx];
			return activeKnight;
		}
		
		public Knight ActiveKnight
		{
			get
			{
				return activeKnight;
			}
		}
		
		public void ForEachKnight(KnightVisitor visitor)
		{
			foreach (Knight k in knights)
			{
				visitor(k);
			}
		}
		
		public Ability[] AllKnightAbilities()
		{
			List<Ability> knightAbilities = new List<Ability>();
			
			ForEachKnight(delegate(Knight k) {
				foreach (Ability a in k.Abilities)
				{
					knightAbilities.Add(a);
				}
			});
			
			return knightAbilities.ToArray();
		}
		
		/// <summary>
		/// Uses the same no-repeat reroll as RandomAbility, tracked in lastRandomKnight.
		/// </summary>
		public Knight RandomKnight()
		{
			if (KnightCount == 1)
			{
				return GetKnight(0);
			}
			
			int knight = CoreMath.GetRandomNumber(0, KnightCount);
			while(knight == lastRandomKnight)
			{
				knight = CoreMath.GetRandomNumber(0, KnightCount);
			}
			lastRandomKnight = knight;
			return GetKnight(knight);
		}
		
		/// <summary>
		/// When every knight is shut down, it falls back to GetKnight(0). That call logs an error
		/// and returns null if the golem has no knights.
		/// </summary>
		public Knight RandomAvailableKnight()
		{
			List<Knight> possibleKnights = new List<Knight>();
			ForEachKnight (delegate (Knight k) {
				if (!k.HasStatusFlag(StatusFlags.StatusFlags_ShutDown))	{
					possibleKnights.Add(k);
				}
			});
			
			if(possibleKnights.Count < 1){
				return GetKnight(0);
			}
			
			int knightNum = CoreMath.GetRandomNumber(0, possibleKnights.Count);
			Knight finalKnight = possibleKnights[knightNum];
			return finalKnight;
		}
		
		public Knight[] AllShutdownKnights()
		{
			List<Knight> possibleKnights = new List<Knight>();
			ForEachKnight (delegate (Knight k) {
				if (k.HasStatusFlag(StatusFlags.StatusFlags_ShutDown)){
					possibleKnights.Add(k);
				}
			});
			return possibleKnights.ToArray();
		}
		
		public Knight RandomDisabledKnight()
		{
			Knight randomKnight = null;
			Knight[] possibleKnights = AllShutdownKnights();
			if (possibleKnights.Length > 0)
			{
				randomKnight = possibleKnights[UnityEngine.Random.Range(0, possibleKnights.Length)];
			}
			return randomKnight;
		}
		
		/// <summary>
		/// Goes through RandomKnight, so it also advances lastRandomKnight.
		/// </summary>
		public Ability[] AllAbilitiesOnRandomKnight()
		{
			List<Ability> possibleAbilities = new List<Ability>();
			Knight k = RandomKnight();
			foreach (Ability a in k.Abilities)
			{
				possibleAbilities.Add(a);
			}
			return possibleAbilities.ToArray();
		}
		
		/// <summary>
		/// Rejects null, a relic larger than cargo capacity, or a second relic. An accepted relic
		/// joins the golem's army and records this golem as its carrier. If the scenario treats the
		/// relic as an artifact, every OnArtifactPickup trigger is popped and run immediately.
		/// </summary>
		public bool AddRelic(Relic relic)
		{
			if (relic == null)
			{
				log.Error(Name + " cannot add NULL relic");
				return false;	
			}
			
			if (relic.Size > cargoCapacity.Current)
			{
				log.Warn(Name + " cannot hold a relic of size " + relic.Size);
				return false;	
			}
			
			if (carriedRelic != null)
			{
				log.Warn(Name + " is already holding a relic! " + carriedRelic.Name + ", could not pick up " + relic.Name);
				return false;
			}
			
			if (army != null)
			{
				army.AddParticipant(relic);
				relic.Army = army;
			}
			
			carriedRelic = relic;
			
			relic.Golem = this;

			//Handle OnArtifactPickup triggers
			if (activeModel != null)
				if (activeModel.activeScenario != null)
				{
					if (activeModel.activeScenario.CheckIfRelicIsArtifact(relic))
					{
						Stack<ScenarioTrigger> triggers = activeModel.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnArtifactPickup);
						while (triggers.Count > 0)
						{
							ScenarioTrigger trigger = triggers.Pop();
							ActionInvocation invocation = new ActionInvocation(activeModel.Environment, trigger);
							invocation.RunImmediate();
						}
					}
				}

			return true;
		}
		
		/// <summary>
		/// The carried slot is cleared even when there is no army. The army step, including the
		/// OnArtifactDropoff triggers, runs only when the golem has an army. The relic keeps its
		/// Army and Golem references.
		/// </summary>
		public Relic RemoveRelic()
		{
			Relic relic = carriedRelic;
			carriedRelic = null;
			
			if (relic != null && army != null)
			{
				army.RemoveParticipant(relic);
				relic.Army = army;

				//Handle OnArtifactDropoff triggers
				if (activeModel != null && activeModel.activeScenario != null && activeModel.activeScenario.CheckIfRelicIsArtifact(relic))
				{
					Stack<ScenarioTrigger> triggers = activeModel.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnArtifactDropoff);
					while (triggers.Count > 0)
					{
						ScenarioTrigger trigger = triggers.Pop();
						ActionInvocation invocation = new ActionInvocation(activeModel.Environment, trigger);
						invocation.RunImmediate();
					}
				}
			}
			
			return relic;
		}
		
		/// <summary>
		/// The relic is taken out of the region before AddRelic decides whether the golem can hold
		/// it. The sound plays only on success.
		/// </summary>
		public void PickUpRelic(Region fromRegion, int idx)
		{
			if (fromRegion == null) {
				log.Error("Trying to pick up relic in null region!");
				return;
			}
			
			Relic relic = fromRegion.RemoveInactiveRelic(idx);
			if (relic != null)
			{
				if (AddRelic(relic))
				{
					log.Debug("got relic!");
					SoundManager.PlaySound(SoundConstants.SFX_FIND_ITEM_00);
				}
			}
		}
		
		/// <summary>
		/// The relic returns to the region as an inactive relic. When region is null, it is simply
		/// released from the golem.
		/// </summary>
		public void DropRelic(Region region)
		{
			Relic relic = RemoveRelic();
			if (relic != null && region != null)
			{
				region.AddInactiveRelic(relic);
				SoundManager.PlaySound(SoundConstants.SFX_DROP_ITEM_00);
			}
		}
		
		protected Statistic<int> baseBreakawayCost = new Statistic<int>(0, -100, 100);
		
		public Statistic<int> GetBaseBreakawayCost()
		{
			return baseBreakawayCost;
		}
		
		protected Statistic<int> breakaway = new Statistic<int>(0, -100, 100);
		
		public Statistic<int> GetBreakaway()
		{
			return breakaway;	
		}
		
		public Ability[] AllMoveAbilities()
		{
			return movement.ToArray();
		}
		
		/// <summary>
		/// Lists the movement types in the current movement order, temporary ones first.
		/// </summary>
		public MovementType[] GetMovementTypes()
		{
			return movement.ConvertAll<MovementType>(x => (MovementType)x.MoveType).ToArray();
		}
		
		/// <summary>
		/// Adds the move at the end of the list, after any moves already present.
		/// </summary>
		public void AddMovementType(Hashtable json)
		{
			GolemMovement move = new GolemMovement(this);
			move.FromJSON(json);
			movement.Add(move);
		}
		
		/// <summary>
		/// Does nothing if the golem already has this movement type. The new move starts with the
		/// base AP cost and base speed of the movement at index 0, takes its current diagonal
		/// setting, and goes in front of it. The list must not be empty.
		/// </summary>
		public void AddTemporaryMovementType(MovementType type, int duration)
		{
			// We don't want to add a movement type we already have
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				return;
			}
			
			// We want to add the temp movement to the front of the list
			GolemMovement baseWalk = movement[0];
			m = new GolemMovement(type, baseWalk.cost.apCost.Base, baseWalk.speed.Base, baseWalk.canMoveDiagonally.Current, this);
		
			TemporaryMovement temp = new TemporaryMovement(duration, m, baseWalk);
			temporaryMovement.Add(temp);
			
			movement.Insert(0, m);
		}
		
		public bool CanMoveType(MovementType type)
		{
			return GetGolemMovement(type) != null;
		}
		
		#region Walk
		// BEGIN Walk ============================================
		public GolemMovement walk
		{
			get
			{
				GolemMovement m = GetGolemMovement(MovementType.MovementType_Walk);
				if (m != null)
				{
					return m;
				}
				
				return noMove;
			}
		}
		
		public Statistic<int> walkSpeed
		{
			get
			{
				GolemMovement m = walk;
				if (m != null && m != noMove)
				{
					return m.speed;
				}
				
				// Statistic<int>.Zero is a shared instance, so callers must not modify what they
				// get back for a missing movement type.
				return Statistic<int>.Zero;
			}
		}
		
		public int walkCurrentSpeed
		{
			get
			{
				return walkSpeed.Current;
			}
		}


		public int walkCurrentCooldown{
			get{
				GolemMovement move = walk;
				if (move != null && move != noMove){
					return move.currentCooldown.Current;
				}
				
				return 0;
			}
		}
		

		public int walkCooldownBase{
			get{
				GolemMovement move = walk;
				if (move != null && move != noMove){
					return move.cooldown.Current;
				}
				
				return 0;
			}
		}


		public bool walkUsedThisRound
		{
			get 
			{
				GolemMovement move = walk;
				if (move != null && move != noMove)
				{
					return move.UsedThisRound;
				}
				
				return false;
			}
		}

		private Statistic<int> walkAPCostBonus = new Statistic<int>(0);
		
		public Statistic<int> WalkAPCostBonus
		{
			get
			{
				return walkAPCostBonus;
			}
		}
		#endregion
		
		#region Walk Alt
		// BEGIN WalkAlt ============================================
		public GolemMovement walkAlt
		{
			get
			{
				GolemMovement m = GetGolemMovement(MovementType.MovementType_WalkAlt);
				if (m != null)
				{
					return m;
				}
				
				return noMove;
			}
		}
		
		public Statistic<int> walkAltSpeed
		{
			get
			{
				GolemMovement m = walkAlt;
				if (m != null && m != noMove)
				{
					return m.speed;
				}
				
				return Statistic<int>.Zero;
			}
		}
		
		public int walkAltCurrentSpeed
		{
			get
			{
				return walkAltSpeed.Current;
			}
		}


		public int walkAltCurrentCooldown{
			get{
				GolemMovement move = walkAlt;
				if (move != null && move != noMove){
					return move.currentCooldown.Current;
				}
				
				return 0;
			}
		}
		

		public int walkAltCooldownBase{
			get{
				GolemMovement move = walkAlt;
				if (move != null && move != noMove){
					return move.cooldown.Current;
				}
				
				return 0;
			}
		}


		public bool walkAltUsedThisRound
		{
			get 
			{
				GolemMovement move = walkAlt;
				if (move != null && move != noMove)
				{
					return move.UsedThisRound;
				}
				
				return false;
			}
		}

		private Statistic<int> walkAltAPCostBonus = new Statistic<int>(0);
		
		public Statistic<int> WalkAltAPCostBonus
		{
			get
			{
				return walkAltAPCostBonus;
			}
		}
		#endregion
		
		#region Fly
		// BEGIN Fly ============================================
		public GolemMovement fly
		{
			get
			{
				GolemMovement m = GetGolemMovement(MovementType.MovementType_Fly);
				if (m != null)
				{
					return m;
				}
				
				return noMove;
			}
		}
		
		public Statistic<int> flySpeed
		{
			get
			{
				GolemMovement m = fly;
				if (m != null && m != noMove)
				{
					return m.speed;
				}
				
				return Statistic<int>.Zero;
			}
		}
		
		public int flyCurrentSpeed
		{
			get
			{
				return flySpeed.Current;
			}
		}

		
		/// <summary>
		/// Unlike walk and walkAlt, fly and swim report activationCount here rather than
		/// currentCooldown.
		/// </summary>
		public int flyCurrentCooldown{
			get{
				GolemMovement move = fly;
				if (move != null && move != noMove){
					return move.activationCount.Current;
				}
				
				return 0;
			}
		}
		

		public int flyCooldownBase{
			get{
				GolemMovement move = fly;
				if (move != null && move != noMove){
					return move.cooldown.Current;
				}
				
				return 0;
			}
		}


		public bool flyUsedThisRound
		{
			get 
			{
				GolemMovement move = fly;
				if (move != null && move != noMove)
				{
					return move.UsedThisRound;
				}
				
				return false;
			}
		}

		private Statistic<int> flyAPCostBonus = new Statistic<int>(0);
		
		public Statistic<int> FlyAPCostBonus
		{
			get
			{
				return flyAPCostBonus;
			}
		}
		#endregion
		
		#region Swim
		// BEGIN Swim ============================================
		public GolemMovement swim
		{
			get
			{
				GolemMovement m = GetGolemMovement(MovementType.MovementType_Swim);
				if (m != null)
				{
					return m;
				}
				
				return noMove;
			}
		}
		
		public Statistic<int> swimSpeed
		{
			get
			{
				GolemMovement m = swim;
				if (m != null && m != noMove)
				{
					return m.speed;
				}
				
				return Statistic<int>.Zero;
			}
		}
		
		public int swimCurrentSpeed
		{
			get
			{
				return swimSpeed.Current;
			}
		}


		
		public int swimCurrentCooldown{
			get{
				GolemMovement move = swim;
				if (move != null && move != noMove){
					return move.activationCount.Current;
				}
				
				return 0;
			}
		}


		public int swimCooldownBase{
			get{
				GolemMovement move = swim;
				if (move != null && move != noMove){
					return move.cooldown.Current;
				}
				
				return 0;
			}
		}


		public bool swimUsedThisRound
		{
			get 
			{
				GolemMovement move = swim;
				if (move != null && move != noMove)
				{
					return move.UsedThisRound;
				}
				
				return false;
			}
		}

		private Statistic<int> swimAPCostBonus = new Statistic<int>(0);
		
		public Statistic<int> SwimAPCostBonus
		{
			get
			{
				return swimAPCostBonus;
			}
		}
		#endregion
		
		/// <summary>
		/// Same shared zero statistic as the walk getters when the type is missing.
		/// </summary>
		public Statistic<int> Speed(MovementType type)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				return m.speed;
			}
			
			return Statistic<int>.Zero;
		}
		
		public bool IgnoresContestedRegions(MovementType type)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				return m.ignoresContestedRegions.Current;
			}
			
			return false;
		}
		
		public bool MoveIsDiagonal(MovementType type)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				return m.Diagonal;
			}
			
			return false;
		}
		
		public int RemainingMoveActions(MovementType type)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				return m.RemainingMoveActions();
			}
			
			return 0;
		}
		
		/// <summary>
		/// A missing movement type costs int.MaxValue, which exceeds any AP total.
		/// </summary>
		public int GetMovementCost(MovementType type, int numActivations)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				return m.GetCost(numActivations);
			}
			
			return int.MaxValue;
		}
		
		public int GetMovementSpeed(MovementType type)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				return m.speed.Current;
			}
			
			return 0;
		}
		
		public void ResetMovementActivations(MovementType type)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				m.ResetActivationCount();
			}
		}
		
		public int GetMovementCooldown(MovementType type)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				return m.currentCooldown.Current;
			}
			
			return 0;
		}
		
		/// <summary>
		/// While the movement is running, the change is queued instead of applied at once.
		/// </summary>
		public void ModifyMovementCooldown(MovementType type, int amount)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				if (m.IsRunning)
				{
					m.QueueCooldownModification(amount);
				}
				else
				{
					m.ModifyCooldown(amount);
				}
			}
		}
		
		public int MovementCount
		{
			get
			{
				return movement.Count;
			}
		}
		
		public GolemMovement GetGolemMovement(MovementType type)
		{
			return movement.Find(delegate(GolemMovement x ) {
				return x.MoveType == type;
			});
		}
		
		/// <summary>
		/// Marks the shared movement as a displacement move before returning it. The flag is not
		/// cleared here, so later users of the same movement see it set.
		/// </summary>
		public GolemMovement GetGolemMovementForDisplacement(MovementType type)
		{
			GolemMovement g = movement.Find(delegate(GolemMovement x ) {
				return x.MoveType == type;
			});
			
			
			if (g != null)
			{
				g.isDisplacement = true;	
			}
			
			return g;
		}
		
		/// <summary>
		/// Out-of-range indices give null instead of throwing. The default index 0 is the first
		/// movement in the list.
		/// </summary>
		public GolemMovement GetGolemMovement(int index = 0)
		{
			if (index < 0 || index >= movement.Count)
			{
				return null;
			}
			
			return movement[index];		
		}
			
		public GolemMovement GetGolemMovementForDisplacement(int index)
		{
			if (index < 0 || index >= movement.Count)
			{
				return null;
			}
			
			GolemMovement g = movement[index]; 
			if (g != null)
			{
				g.isDisplacement = true;	
			}
			
			return g;		
		}
		
		public MovementType GetGolemMovementType(int index = 0)
		{
			if (index < 0 || index >= movement.Count)
			{
				return MovementType.MovementType_None;
			}
			
			return movement[index].MoveType;		
		}
		
		
		/// <summary>
		/// Restarts the cooldown at its full current value and marks the movement used this round.
		/// </summary>
		public void ResetMovementCooldownToBase(MovementType type)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				m.currentCooldown.Current = m.cooldown.Current;
				m.UsedThisRound = true;
			}
		}
		
		public void SetMovementCooldownBase(MovementType type, int value)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				m.cooldown.Base = value;
			}
		}
		
		/// <summary>
		/// Returns -1 for a missing movement type, whereas GetMovementCooldown returns 0.
		/// </summary>
		public int GetMovementCooldownBase(MovementType type)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				return m.cooldown.Current;
			}
			
			return -1;
		}
		
		/// <summary>
		/// Counts one activation and one use this round together.
		/// </summary>
		public void IncreaseMovementUse(MovementType type)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				m.IncrementActivationCount();
				m.IncrementTimesUsedThisRound();
			}
		}
		
		public string SpeedString(MovementType type)
		{
			GolemMovement m = GetGolemMovement(type);
			if (m != null)
			{
				return m.ToString();
			}
			
			return string.Empty;
		}
		
		
		/// <summary>
		/// True only when a valid passive exists that has not yet been initialized. Each refusal is
		/// logged at info level.
		/// </summary>
		public bool CheckNeedsPassive()
		{
			if (passiveAbility == null || !passiveAbility.IsValid)
			{
				log.Info(Name + " has no passive ability");
				return false;
			}
			if (passiveInitalized)
			{
				log.Info(Name + " has already initialized their passive " + passiveAbility.Name);
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// True as soon as any knight has a valid passive that has not been initialized.
		/// </summary>
		public bool CheckNeedsKnightPassive()
		{
			bool needsPassive = false;
			
			for (int i = 0; i < KnightCount; ++i)
			{
				Knight curKnight = GetKnight(i);
				
				if (curKnight.passiveAbility == null || !curKnight.passiveAbility.IsValid)
				{
					continue;
				}
				if (curKnight.passiveInitalized)
				{
					continue;
				}
				
				needsPassive = true;
				break;
			}
			
			return needsPassive;
		}
		
		public bool CheckNeedsBurnoutPassive()
		{
			if (BurnoutAbilityPassive == null && golemClass == GolemClass.GolemClass_Colossus)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// When this golem is selected, it spawns the visual of each tracked ability that still has
		/// a status effect on the golem or a queued prefix action, and forgets the others. Timed
		/// visuals are spawned and counted down at the same time. When any other golem is selected,
		/// every visual spawned for this one is destroyed.
		/// </summary>
		private void HandleOnGolemSelected(Golem g)
		{
			if (g == this)
			{
				List<StatusEffect> out_SEs = ActiveModel.CopyAllTargetedStatusEffects(this, false);
				List<Ability> abilitiesWithoutSEOnTarget = new List<Ability>();
				
				foreach (KeyValuePair<Ability, VFXSet> kvp in selectedSEVFX)
				{
					bool cleanUp = true;
					
					// Sources are compared as object references, so only the exact ability
					// instance counts.
					if (out_SEs.Find(delegate(StatusEffect x) { 
						return (object)x.Source == kvp.Key; 
					}) != null)
					{
						cleanUp = false;
					
						activeSEVFX.Add(InstantiateEffectOnMe(kvp.Value.Prefab));
						if (!string.IsNullOrEmpty(kvp.Value.audioClip))
						{
							SoundManager.PlaySound(kvp.Value.audioClip);
						}
					}
					
					if (cleanUp)
					{
						// Each prefix action from the same ability spawns its own copy of the
						// visual.
						for(int i = 0; i < nextAttackPrefixActions.Count; i++)
						{
							if((object)nextAttackPrefixActions[i].source == kvp.Key)
							{
								cleanUp = false;
								
								activeSEVFX.Add(InstantiateEffectOnMe(kvp.Value.Prefab));
								if (!string.IsNullOrEmpty(kvp.Value.audioClip))
								{
									SoundManager.PlaySound(kvp.Value.audioClip);
								}
	
							}
						}
					
					
						if (cleanUp)
						{
							abilitiesWithoutSEOnTarget.Add(kvp.Key);
						}
					}
				}
				
				// Entries are removed after the loop, because removing keys from the dictionary
				// during the foreach would break the enumeration.
				for (int i = 0; i < abilitiesWithoutSEOnTarget.Count; ++i)
				{
					selectedSEVFX.Remove(abilitiesWithoutSEOnTarget[i]);
				}
				
				List<int> idxForRemoval = new List<int>();
				for (int i = 0; i < selectedTimedVFX.Count; ++i)
				{
					VFXSet vfx = selectedTimedVFX[i];
					// Each selection with duration above 0 shows the visual and lowers the
					// duration. VFXSet is a struct, so the decremented copy is written back. For
					// example, duration 2 shows on two selections and the entry is dropped on the
					// third.
					if (vfx.duration > 0)
					{
						activeSEVFX.Add(InstantiateEffectOnMe(vfx.Prefab));
						if (!string.IsNullOrEmpty(vfx.audioClip))
						{
							SoundManager.PlaySound(vfx.audioClip);
						}
						--vfx.duration;
						selectedTimedVFX[i] = vfx;
					}
					else
					{
						idxForRemoval.Add(i);
					}
				}
				
				// Indices are removed from highest to lowest so that earlier indices stay valid.
				for (int i = idxForRemoval.Count - 1; i >= 0; --i)
				{
					selectedTimedVFX.RemoveAt(idxForRemoval[i]);
				}
			}
			else
			{
				for (int i = 0; i < activeSEVFX.Count; ++i)
				{
					GameObject.Destroy(activeSEVFX[i]);
				}
				activeSEVFX.Clear();
			}
		}
		
		/// <summary>
		/// Ignored if this ability already has a visual or any tracked visual uses the same prefab
		/// name. A visual spawned immediately is not put in activeSEVFX, so selecting another golem
		/// does not destroy it.
		/// </summary>
		public void AddStatusEffectVFX(Ability source, string prefab, string audioClipName = "", bool instantiateNow = false)
		{
			if (selectedSEVFX.ContainsKey(source) || IsTrackingVFX(prefab))
			{
				return;	
			}
			
			VFXSet set = new VFXSet(prefab, audioClipName, -1);
			selectedSEVFX.Add(source, set);
			
			if (instantiateNow)
			{
				InstantiateEffectOnMe(set.Prefab);			
				if (!string.IsNullOrEmpty(audioClipName))
				{
					SoundManager.PlaySound(audioClipName);
				}
			}
		}
		
		/// <summary>
		/// Uses the same prefab-name check as AddStatusEffectVFX, and the same rule that an
		/// immediately spawned copy is not tracked in activeSEVFX.
		/// </summary>
		public void AddVFXForDuration(string prefab, int duration, string audioClipName = "", bool instantiateNow = false)
		{
			if (IsTrackingVFX(prefab))
			{
				return;	
			}
			
			VFXSet set = new VFXSet(prefab, audioClipName, duration);
			selectedTimedVFX.Add(set);
        
        
			if (instantiateNow)
			{
				InstantiateEffectOnMe(set.Prefab);			
				if (!string.IsNullOrEmpty(audioClipName))
				{
					SoundManager.PlaySound(audioClipName);
				}
			}
		}
		
		/// <summary>
		/// Parents the instance to the representation's transform, 20 units below its origin. A
		/// DestructionNotification calls TrackedVFXDestroyed, so a visual that destroys itself also
		/// leaves activeSEVFX.
		/// </summary>
		private GameObject InstantiateEffectOnMe(GameObject prefab)
		{
			GameObject vfx = (GameObject) GameObject.Instantiate(prefab) as GameObject;
      		vfx.transform.parent = GameRep.thisTransform;
			vfx.transform.localPosition = new Vector3(0, -20, 0);
			vfx.transform.localScale = Vector3.one;
			
			DestructionNotification dn = vfx.AddComponent<DestructionNotification>();
			dn.SetDestructionCallback(TrackedVFXDestroyed);
			
			return vfx;
		}
		
		/// <summary>
		/// Visuals are matched by prefab name across both the per-ability and the timed
		/// collections.
		/// </summary>
		private bool IsTrackingVFX(string prefab)
		{
			foreach (KeyValuePair<Ability, VFXSet> kvp in selectedSEVFX)
			{
				if (kvp.Value.PrefabName == prefab)
				{
					return true;	
				}
			}
			
			for (int i = 0; i < selectedTimedVFX.Count; ++i)
			{
				if (selectedTimedVFX[i].PrefabName == prefab)
				{
					return true;	
				}
			}
			
			return false;
		}
		
		private void TrackedVFXDestroyed(GameObject destroyed)
		{
			activeSEVFX.Remove(destroyed);
		}
		
		[System.Runtime.Serialization.OnDeserialized]
		private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
		{
			// Field initializers do not run on deserialization, so without this the skipped list
			// would be null.
			activeSEVFX = new List<GameObject>();
		}
		
		/// <summary>
		/// Holds a prefab name, an optional audio clip and a remaining duration. The status-effect
		/// sets use -1, and the timed sets count down to 0.
		/// </summary>
		[System.Serializable]
		private struct VFXSet
		{
			public VFXSet(string prefabName, string clip, int duration)
				: this()
			{
				PrefabName = prefabName;
				audioClip = clip;
				this.duration = duration;
			}
			
			[NonSerialized]
			private GameObject _prefab;           
			public bool Prefab_Instantiated
			{
				get
				{
					// Uses UnityEngine.Object equality, so a destroyed prefab also counts as not
					// instantiated.
					return !(_prefab == null);
				}
			}
			
			public string PrefabName { get; private set; }
			public GameObject Prefab
			{
				get
				{
					// The prefab is loaded from Resources under VFX/ on first access. A missing
					// asset is logged, and null is returned.
					if (_prefab == null)
					{
						_prefab = Resources.Load("VFX/" + PrefabName) as GameObject;
						if (_prefab == null)
						{
							log.Warn("Could not load VFX " + PrefabName);
						}
					}
					return _prefab;
				}
			}
			
			public string audioClip;
			
			public int duration;
		}
	}
}
