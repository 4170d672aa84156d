/*
 * Gathers the targets of one ability use, records how each target fared, and turns the outcome
 * into debug text or a list of result records. The constructor fixes the game model, the active
 * ability and the die roll. SetTarget or SetMapAsTarget then fill Targets through AddTarget, which
 * skips duplicates and, unless told otherwise, checks affiliation and the ability's own targeting
 * rules. AddAdditionalTargets widens the set according to the ability's affected type. Each
 * TargetInfo computes its hit chance lazily through a delegate bound to ToHitTarget.
 * currentTargetIndex picks the entry that drives every Target* property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

using ZENVORIA.Logging;

namespace GolemArcana
{
	/// <summary>
	/// Holds the state of one ability activation. The active side is always derived from
	/// ActiveAbility.Owner, and the target side from the entry at currentTargetIndex.
	/// </summary>
	[Serializable]
	public class TargetingInfo
	{
        /// <summary>
        /// Keyed record of numeric and text values. The TargetInfo's instance is handed to
        /// Rules.GetToHitTarget through the getToHit delegate each time the hit chance is computed.
        /// </summary>
        [Serializable]
        public class ToHitHistory
        {
            public Dictionary<string, double> historyDouble = new Dictionary<string, double>();
            public Dictionary<string, string> historyString = new Dictionary<string, string>();

            public void Clear()
            {
                this.historyDouble.Clear();
                this.historyString.Clear();
            }
		}
		
        /// <summary>
        /// Same two-dictionary shape as ToHitHistory, kept as a separate type so damage records
        /// stay apart from to-hit records.
        /// </summary>
        [Serializable]
        public class DamageHistory
        {
            public Dictionary<string, double> historyDouble = new Dictionary<string, double>();
            public Dictionary<string, string> historyString = new Dictionary<string, string>();

            public void Clear()
            {
                this.historyDouble.Clear();
                this.historyString.Clear();
            }
        }
		 
        /// <summary>
        /// One entry per target. success stays null until the hit is decided, except for AutoHit
        /// abilities, where AddTargetInfo sets it to true at creation.
        /// </summary>
        [Serializable]
        public class TargetInfo
        {
            /// <summary>
            /// Taken only when the target is a Golem, and only at construction. Damage measures
            /// from this snapshot, so the entry must exist before any damage is applied.
            /// </summary>
            private int startingHealth;
            
            /// <summary>
            /// In this class it is always the owning TargetingInfo's ToHitTarget, bound in
            /// AddTargetInfo.
            /// </summary>
            public Func<ICombatParticipant, ToHitHistory, int> getToHit;

            public ICombatParticipant target;
            public Ability ability;
            /// <summary>
            /// -1 means not yet computed. ToHitTarget can itself return -1 for a dead golem target,
            /// so such a target is recomputed on every ToHit read.
            /// </summary>
            public int cachedToHit = -1;
            public bool resolved;
            /// <summary>
            /// null means undecided, true means hit, false means miss. HitTargetCount,
            /// DebugResultString and GetTargetList all branch on this three-way state.
            /// </summary>
            public bool? success;
            public bool autoSuccess;
            public bool newStatusEffect = false;
            public ToHitHistory toHitHistory = new ToHitHistory();
            public DamageHistory damageHistory = new DamageHistory();

            public TargetInfo(Func<ICombatParticipant, ToHitHistory, int> getToHit, ICombatParticipant target, Ability ability)
            {
                this.getToHit = getToHit;
                this.target = target;
                if (target is Golem)
                    startingHealth = (target as Golem).CurrentHealth;
                this.ability = ability;
            }
            
            /// <summary>
            /// Computes the hit chance on first read and caches it. A value set into cachedToHit
            /// beforehand is kept and never recomputed.
            /// </summary>
            public int ToHit
            {
                get 
                {
                    // Don't pass the ability, because ToHit may have already been calculated by the AI simulation code using the simulated ability.                    
                    if ((this.cachedToHit == -1) && (this.getToHit != null))
                        this.cachedToHit = this.getToHit(this.target, this.toHitHistory);
                    return cachedToHit;                    
                }
            }            
            
            /// <summary>
            /// Health lost since this entry was created. For example, 10 at creation and 6 now
            /// gives 4. Healing yields a negative value, and a non-golem target always gives 0.
            /// </summary>
            public int Damage
            {
                get
                {
                    if (target is Golem)
                        return (startingHealth - (target as Golem).CurrentHealth);
                    return 0;
                }
            }
            
            /// <summary>
            /// True only for a Golem target that is no longer Alive; any other target gives false.
            /// </summary>
            public bool Killed
            {
                get
                {
                    if (target is Golem)
                        return (!(target as Golem).Alive);
                    return false;
                }
            }            
		}
		[NonSerialized]
		private static ILog log = Logger.GetLogger("TargetingInfo");

		
		/// <summary>
		/// Not serialized, so it holds only while this object is live. It supplies the map for
		/// attack paths, the armies and the regions used in map-wide targeting.
		/// </summary>
		[NonSerialized]
		private GameModel gameModel;
		
		public Ability ActiveAbility { get; private set; }		
		public StatusEffect TriggeringStatusEffect { get; set; }		
		public StatusEffect ActiveStatusEffect { get; set; }
		
		public Modification ActiveStatMod { get; set; }		    
		public enum ExpectedTargetType
		{
			ExpectedTargetType_Unknown,
			ExpectedTargetType_Golem,
			ExpectedTargetType_Region,
			ExpectedTargetType_Either,			
		}
		
		/// <summary>
		/// Also guards against a null Targets list, which field deserialization could leave behind.
		/// </summary>
		public bool HasTargets
		{
			get { return (Targets != null) && (Targets.Count > 0); }
		}
        
        /// <summary>
        /// Counts only entries whose success is true. Undecided (null) and missed entries are both
        /// left out, and AutoHit entries count as soon as they are added.
        /// </summary>
        public int HitTargetCount
        {
            get
			{
				int hitTargetCount = 0;
				
				foreach (TargetingInfo.TargetInfo targetInfo in Targets)
				{
					if (targetInfo != null)
					{
						if (targetInfo.success.HasValue && targetInfo.success.Value)
							hitTargetCount++;
					}
				}
				return hitTargetCount;
			}
        }        
      
        /// <summary>
        /// Defaults to 0, so the first added target is current. Any index outside Targets makes
        /// CurrentTargetInfo and every Target* property return null.
        /// </summary>
        public int currentTargetIndex;		
        public List<TargetInfo> Targets = new List<TargetInfo>();
		
		/// <summary>
		/// The field starts at -1, but the constructor's default argument sets it to 0.
		/// DebugResultString prints it only when it is 0 or more.
		/// </summary>
		public int primaryDieRoll = -1;
		
		public ChargeAction.ChargeData chargeData;		
		public List<Push.PushData> pushData = new List<Push.PushData>();
		public List<Teleport.TeleportData> teleportData = new List<Teleport.TeleportData>();		
		// mostly for Firebolt to damage multiple golems
		public List<Golem> damagedGolems = new List<Golem>();
		
		// Place to post-result strings from abilities to output in the debug string.
		public List<string> outcomeStrings = new List<string>();        
        
        /// <summary>
        /// The constructor rejects a null ability, so only a null Owner can make this null.
        /// </summary>
        public ICombatParticipant ActiveParticipant 
        { 
			get { return ActiveAbility.Owner; }		
        }
        
        /// <summary>
        /// Resolves the golem behind the acting participant. A Knight or Relic maps to its Golem,
        /// and an Ability maps to its Owner only when that owner is directly a Golem.
        /// </summary>
        public Golem ActiveGolem
        {
			get 
			{ 
				if (ActiveParticipant == null)
					return null;
				else if (ActiveParticipant is Golem)
					return ActiveParticipant as Golem;
				else if (ActiveParticipant is Knight)
					return ((Knight)ActiveParticipant).Golem;
				else if (ActiveParticipant is Ability)
					return ((Ability)ActiveParticipant).Owner as Golem;
				else if (ActiveParticipant is Relic)
					return ((Relic)ActiveParticipant).Golem;
			    else
					return null;
			}
		}	
		
		public Knight ActiveKnight 
		{
			get 
			{ 				
				if (ActiveParticipant != null)
				{
					if (ActiveParticipant is Knight)
						return ActiveParticipant as Knight;
				}
				return null; 
			}		
		}        
		
		public AncientOne ActiveAncientOne 
		{
			get 
			{ 				
				if (ActiveParticipant != null)
				{
					if (ActiveParticipant is AncientOne)
						return ActiveParticipant as AncientOne;
				}
				return null; 
			}		
		}        
		
		/// <summary>
		/// Unlike the other Active* properties, this does no null check, so it throws when the
		/// owner is null.
		/// </summary>
		public Region ActiveRegion
        { 
			get 
			{ 																
				return ActiveParticipant.CurrentLocation;
			}		
        }
		
        public Relic ActiveRelic
        {
			get 
			{ 
				if (ActiveParticipant is Relic)
					return ActiveParticipant as Relic;
				else
					return null;
			}
		}   
        
        public Construct ActiveConstruct
        {
			get 
			{ 
				if (ActiveParticipant is Construct)
					return ActiveParticipant as Construct;
				else
					return null;
			}
		}   
		        
        /// <summary>
        /// Every Target* property below goes through this. An out-of-range index logs a warning on
        /// each read and returns null.
        /// </summary>
        public ICombatParticipant TargetParticipant 
        { 
			get 
			{ 
				if (CurrentTargetInfo == null)
				{
					log.Warn("CurrentTargetInfo is NULL");
					return null;
				}
				return CurrentTargetInfo.target;		
			}		
        }        
        
		/// <summary>
		/// Applies the same participant-to-golem mapping as ActiveGolem, but to the current target.
		/// </summary>
		public Golem TargetGolem
        { 
			get 
			{ 
				if (TargetParticipant == null)
					return null;
				else if (TargetParticipant is Golem)
					return TargetParticipant as Golem;
				else if (TargetParticipant is Knight)
					return ((Knight)TargetParticipant).Golem;
				else if (TargetParticipant is Ability)
					return ((Ability)TargetParticipant).Owner as Golem;
				else if (TargetParticipant is Relic)
					return ((Relic)TargetParticipant).Golem;
			    else
					return null;
			}		
        }		
        
        public Knight TargetKnight 
		{
			get 
			{ 				
				if (TargetParticipant != null)
				{
					if (TargetParticipant is Knight)
						return TargetParticipant as Knight;
				}
				return null; 
			}		
		}
		
		public AncientOne TargetAncientOne 
		{
			get 
			{ 				
				if (TargetParticipant != null)
				{
					if (TargetParticipant is AncientOne)
						return TargetParticipant as AncientOne;
				}
				return null; 
			}		
		}
        
        public Relic TargetRelic 
        {
			get 
			{ 				
				if (TargetParticipant != null)
				{
					if (TargetParticipant is Relic)
						return TargetParticipant as Relic;
				}
				return null; 
			}		
        }         
        
        public Construct TargetConstruct 
        {
			get 
			{ 				
				if (TargetParticipant != null)
				{
					if (TargetParticipant is Construct)
						return TargetParticipant as Construct;
				}
				return null; 
			}		
        }    

        /// <summary>
        /// Gets the target region.  Use this if we don't know whether we're targeting a region or golem.
        /// </summary>
        public Region TargetRegion
        {
			// Prefers the participant's CurrentLocation. When that is null for a Golem, it falls
			// back to the last entry of the golem's location collection.
			get 
			{                 
				if (TargetParticipant != null)
				{
					// Should work for golem, or regions
					if (TargetParticipant.CurrentLocation != null)
					{
						return TargetParticipant.CurrentLocation;
					}
					else if (TargetParticipant is Golem)
					{
						return (TargetParticipant as Golem).location.Last;
					}
				}
				return null;								
			}		
			
        }		
		
		/// <summary>
		/// Bounds-checks the index so that callers get null instead of an exception.
		/// </summary>
		public TargetInfo CurrentTargetInfo 
		{
			get 
			{ 				
				if ((this.currentTargetIndex < 0) ||  (this.currentTargetIndex >= this.Targets.Count))
				    return null;
				else
				    return this.Targets[this.currentTargetIndex];
			}
		}
		
		/// <summary>
		/// Rejects a null model or ability up front. Most members dereference ActiveAbility, and
		/// targeting and to-hit computation use gameModel.
		/// </summary>
		public TargetingInfo(GameModel model, Ability ability, int dieRoll = 0)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model" );
			}
			if (ability == null)
			{
				throw new ArgumentNullException("ability" );
			}
			
			this.gameModel = model;
			this.ActiveAbility = ability;												
			this.primaryDieRoll = dieRoll;			
		}
		        
		/// <summary>
		/// Binds this instance's ToHitTarget as the delegate, so each entry's hit chance is
		/// computed against this activation's ability and active golem.
		/// </summary>
		void AddTargetInfo(ICombatParticipant target)
		{
			TargetInfo targetInfo = new TargetInfo(this.ToHitTarget, target, this.ActiveAbility);

			// Abilities with AutoHit will always succeed.
			if (this.ActiveAbility.AutoHit)
			{
				targetInfo.success = true;
				targetInfo.autoSuccess = true;
			}
			this.Targets.Add(targetInfo);
		}	
		
		/// <summary>
		/// Adds the chosen target first, so it sits at index 0 and becomes the current target. The
		/// ignore flag covers only that first add; the targets added by expansion always go through
		/// the rule checks.
		/// </summary>
		public void SetTarget(ICombatParticipant target, bool ignoreAbilityTargetingRules = false)
		{
			AddTarget(target, ignoreAbilityTargetingRules);
			AddAdditionalTargets(target);
			
			foreach (TargetInfo targetInfo in Targets)
			{
				if (targetInfo.target == null)
					log.Info("NULL Target");
				else
					log.Info(targetInfo.target.Name);
			}
		}
		
		/// <summary>
		/// Passing no target sends AddAdditionalTargets down the map-wide path.
		/// </summary>
		public void SetMapAsTarget()
		{			
			AddAdditionalTargets();			
		}
		
		/// <summary>
		/// A null target is logged and dropped. A target that is already listed returns early, so
		/// expansions that reach the same participant twice add it only once.
		/// </summary>
		void AddTarget(ICombatParticipant target = null, bool ignoreAbilityTargetingRules = false)
		{
			if (target == null)
			{
				log.Warn("Null Target");
			}
			else
			{				
				bool currentlyTargeting = this.IsTargeting(target);
				if (currentlyTargeting == true)
				{
					log.Debug("Target already targeted");					
					return;
				}
				if (ignoreAbilityTargetingRules == false)
				{
					// Both checks are skipped when ignoreAbilityTargetingRules is true. Failing
					// either one logs the reasons and adds nothing.
					bool badAffiliation = (GolemUtils.CheckAbilityAffiliation(this.ActiveAbility, this.ActiveParticipant, target) == false);
					bool unexpectedTarget = (this.ActiveAbility.CanTarget(target) == false);					
					// Don't allow a currently targeting target or one that fails
					// afilliation or a target that is not in the list of things, which 
					// the ability may target.
					if ((currentlyTargeting == true) || 
					    (badAffiliation == true) ||
						(unexpectedTarget == true))
					{
						log.Debug("Couldn't Target!");
						if (badAffiliation == true)
						{
							log.Debug("Target fails afillication check");
						}
						if (unexpectedTarget == true)
						{
							log.Debug("Ability can't target desired target");
						}
						return;
					}
				
				}
				
				AddTargetInfo(target);
			}
		}
		
		/// <summary>
		/// Expands from the region the target currently stands in. A target with no CurrentLocation
		/// adds nothing beyond itself, whatever the affected type.
		/// </summary>
		void AddAdditionalTargets(ICombatParticipant target = null)
		{
			if (target == null)
			{
				AddAdditionalTargetsMapWide();
			}
			else
			{
				Region targetRegion = target.CurrentLocation;
				
				if (targetRegion != null)
				{
					switch (ActiveAbility.affectedType.Current)
					{
						// The region is added before its golems, so it comes first among the added
						// entries. Empty slots in occupyingGolems are skipped.
						case AbilityAffectedType.AbilityAffectedType_RegionAndGolemAOE:
							// Target the region and every golem in it.
							AddTarget(targetRegion);
							for (int i = 0; i < targetRegion.occupyingGolems.Length; ++i)
							{
								Golem occupyingGolem = targetRegion.occupyingGolems[i];
								if (occupyingGolem != null)
									AddTarget(occupyingGolem);
							}
							break;
						case AbilityAffectedType.AbilityAffectedType_GolemAOE:
							// Target every golem in the same region.
							for (int i = 0; i < targetRegion.occupyingGolems.Length; ++i)
							{
								Golem occupyingGolem = targetRegion.occupyingGolems[i];
								if (occupyingGolem != null)
									AddTarget(occupyingGolem);
							}
							break;
						// Adds every knight of every golem in the region. Each one still passes
						// through AddTarget's duplicate and rule checks.
						case AbilityAffectedType.AbilityAffectedType_KnightAOE:
							// Target the knights of every golem in the same region.
							for (int i = 0; i < targetRegion.occupyingGolems.Length; ++i)
							{
								Golem occupyingGolem = targetRegion.occupyingGolems[i];
								if (occupyingGolem != null)
								{
									for (int knightIndex = 0; knightIndex < occupyingGolem.KnightCount; knightIndex++)
									{
										Knight knight = occupyingGolem.GetKnight(knightIndex);
										AddTarget(knight);
									}
								}
							}					
							break;						
						// Only an ability with targetType None gets the region added here, since
						// no explicit target choice named it.
						case AbilityAffectedType.AbilityAffectedType_Region:
							if (ActiveAbility.targetType == AbilityTarget.None)
							{							
								AddTarget(targetRegion);
							}
							break;
							
						// With targetType None, this adds only the acting golem, and only when it
						// stands in the target's region.
						case AbilityAffectedType.AbilityAffectedType_Golem:
							if (ActiveAbility.targetType == AbilityTarget.None)
							{							
								for (int i = 0; i < targetRegion.occupyingGolems.Length; ++i)
								{
									Golem occupyingGolem = targetRegion.occupyingGolems[i];
									if (occupyingGolem != null)
									{
										if (occupyingGolem == ActiveGolem)
										{
											AddTarget(occupyingGolem);
										}
									}
								}
							}
							break;
							
						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Covers whole-map targeting. RegionAndGolemAOE throws, while golem and knight AOE walk
		/// every army. Mana-well AOE adds each region that has a ManaWell, and any other type adds
		/// nothing.
		/// </summary>
		void AddAdditionalTargetsMapWide()
		{
			switch (ActiveAbility.affectedType.Current)
			{
			    case AbilityAffectedType.AbilityAffectedType_RegionAndGolemAOE:
					throw new NotSupportedException("Cannot target all regions on map");
				
				case AbilityAffectedType.AbilityAffectedType_GolemAOE:
					List<Army> armies =gameModel.Armies;
					for (int p = 0; p < armies.Count; p++)
					{
						Army activeArmy = armies[p];
						activeArmy.ForEachGolem(g => AddTarget(g));
					}
					break;
					
				case AbilityAffectedType.AbilityAffectedType_KnightAOE:
					List<Army> armies2 =gameModel.Armies;
					for (int p = 0; p < armies2.Count; p++)
					{
						Army activeArmy = armies2[p];
						activeArmy.ForEachGolem(g => g.ForEachKnight(k => AddTarget(k)));
					}
					break;
					
				case AbilityAffectedType.AbilityAffectedType_ManaWellAOE:
					foreach (Region region in gameModel.activeMap.AllRegions)
					{
						if (region.ManaWell != null)
							AddTarget(region);
					}
					break;
					
				default:
					break;
			}
		}
		
		/// <summary>
		/// Linear scan by reference over the current entries, so cost grows with the number of
		/// targets.
		/// </summary>
		private bool IsTargeting(ICombatParticipant target)
		{
			for (int targetInfoIndex = 0; targetInfoIndex < this.Targets.Count; ++targetInfoIndex)
			{
				if (Targets[targetInfoIndex].target == target)
				{
					return true;
				}
			}
			return false;
		}
		
        /// <summary>
        /// Returns a percentage. It is 100 when the ability's accuracy bonus is exactly 100, when
        /// there is no acting golem, or when the target is not a golem. A dead golem target yields
        /// -1. Otherwise the value comes from Rules using the attack path between the two locations
        /// and whether the ability is the golem's charge ability.
        /// </summary>
        public int ToHitTarget(ICombatParticipant target,  TargetingInfo.ToHitHistory toHitHistory)
        {
			Golem targetGolem = target as Golem;
			
			int toHit = -1;
            if (this.ActiveAbility.accuracyBonus.Current == 100)
		    {				
				toHit = 100;
			}
			else if (ActiveGolem == null)
			{
				// Not a golem then rolls off die roll or just passes...
				toHit = 100;			
			}
			else if (targetGolem == null)
			{
				// Not a golem then rolls off die roll or just passes...
				toHit = 100;			
			}
			else if (targetGolem.Alive)
			{
			    toHit = Rules.GetToHitTarget(this.ActiveGolem,
											 targetGolem,
			                                 this.ActiveAbility,
			                                 gameModel.activeMap.GetAttackPath(
												this.ActiveGolem.CurrentLocation,
											    targetGolem.CurrentLocation),
			                                 (this.ActiveAbility == ActiveGolem.ChargeAbility),
			                                 toHitHistory);			    
			}
            return toHit;
        }
		
        /// <summary>
        /// Builds a human-readable summary: a header with the ability and die roll, one line per
        /// target, then outcomeStrings.
        /// </summary>
        public string DebugResultString()
        {
            StringBuilder returnStringBuilder = new StringBuilder();

            // Give a prefix that tells the player what happened.
            returnStringBuilder.AppendFormat("{0} performed", this.ActiveAbility);
            if ((this.ActiveAbility.RequiresDieRoll == true) &&
                (this.primaryDieRoll >= 0))
            {
                returnStringBuilder.AppendFormat(" with die roll of {0}", this.primaryDieRoll);
            }
            
            if (Targets.Count > 0)
            {
                returnStringBuilder.Append(":");
                returnStringBuilder.AppendLine();                
                
				foreach (TargetInfo targetInfo in Targets)
				{					
				    bool rolledDoubles = false;				    
				    bool luckyHit = false;
                    
				    rolledDoubles = Rules.RolledDoubles(targetInfo.ability.Owner, targetInfo.target, primaryDieRoll);
				    luckyHit = Rules.CheckRolledLucky(targetInfo.ability.Owner, targetInfo.target, primaryDieRoll, targetInfo.cachedToHit);				    				    				    

				    // "ERROR" is kept when success is null. An AutoHit entry always shows plain
				    // "SUCCESS", because the roll-based labels are checked only for non-automatic
				    // results.
				    string successString = "ERROR";
                    // Then the result for the current specific target.
				    if (targetInfo.success != null)
				    {
						successString = "SUCCESS";
						if (targetInfo.autoSuccess == false)
						{
							if (targetInfo.success.Value == true)
							{																		   
							   // Labels are checked in a fixed order: super critical beats lucky
							   // hit, which beats critical success from doubles.
							   if (Rules.CheckRolledSuperCriticalHit(targetInfo.target, primaryDieRoll)) 
                               {
                                    successString = "SUPER CRITICAL!";
                               } 
							   else if (luckyHit)
							   {
								   successString = "LUCKY HIT!";
							   } 
							   else if (rolledDoubles)
							   {
								   successString = "CRITICAL SUCCESS!";
							   }
							}
							else
							{
                               if (Rules.CheckRolledCriticalMiss(primaryDieRoll)) 
                               {
                                    successString = "CRITICAL FAILURE! (Cooldown increasd by +2)";
                               }
                               else
                               {
    							    successString = "FAILURE";
                               }
							}
						}
				    }
					int toHit = targetInfo.cachedToHit;
					// A zero hit chance or zero damage drops that part. With toHit 65 and no
					// damage, the text becomes "(to hit chance = 65%, )".
					string toHitString = (toHit == 0? string.Empty : ("to hit chance = " + toHit + "%"));
					string damageString = (targetInfo.Damage == 0? string.Empty : ("damage = " + targetInfo.Damage));
					string paranString = (string.IsNullOrEmpty(toHitString) && string.IsNullOrEmpty(damageString)) ? string.Empty : (string.Format("({0}, {1})", toHitString, damageString));
				    returnStringBuilder.AppendFormat("  {0} vs {1} {2}",
									                 successString,
									                 targetInfo.target,
													 paranString);
				    returnStringBuilder.AppendLine();
                }
            }
            // And any additional information that we want to spit out...
            for (int index = 0; index < outcomeStrings.Count; ++index)
            {
                returnStringBuilder.Append(outcomeStrings[index]);
            }

            return returnStringBuilder.ToString();
        }

        /// <summary>
        /// Turns each target into a TargetResultInfo for display. Every entry must have success
        /// decided, because success.Value throws on null.
        /// </summary>
        public List<TargetResultInfo> GetTargetList(string activePlayer)
        {
            TargetResultInfo tempTarget;
            List<TargetResultInfo> targets = new List<TargetResultInfo>();

            foreach (TargetInfo targetInfo in Targets)
            {                
                // PlayerNumber is zero-based here: player 0 becomes "P1".
                string player = "P" + (targetInfo.target.Army.PlayerNumber + 1);
                
                tempTarget = new TargetResultInfo();
                tempTarget.targetPlayer = player;

                tempTarget.success = Localize.Strings.T("missed");
                if (targetInfo.success.Value)
                {
                    tempTarget.success = Localize.Strings.T("hit");
                }
                if (targetInfo.target != null)
                {
                    tempTarget.targetName = targetInfo.target.Name;
                }
                if (targetInfo.ability != null)
                {
                    if (targetInfo.ability.Name != null)
                    {
                        tempTarget.abilityName = targetInfo.ability.Name;
                    }
                }
                // A Region target is recognised by its runtime type name and used as its own
                // region. Any other target falls back to its CurrentLocation, which may leave
                // region unset.
                if (targetInfo.target.GetType().Name == "Region")
                {
                    tempTarget.region = (Region)targetInfo.target;
                }
                else if (targetInfo.target.CurrentLocation != null)
                {
                    tempTarget.region = targetInfo.target.CurrentLocation;
                }

                targets.Add(tempTarget);
            }

            return targets;
        }
	}
}
