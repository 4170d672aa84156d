/*
 * Defines a golem movement ability and a small timed wrapper around one. GolemMovement is set up
 * by Init, either directly or from JSON, and prices each activation by adding a move-type bonus
 * and a break-away charge to the base cost. At run time, Start caches the active golem and the
 * game model, then hands a MoveAction to the ActionInvocation. Continue receives its result,
 * applies the queued cooldown, reports the move to the tracker, and steps through the on-healed,
 * on-hit, on-hurt, on-damaged, on-killed and status-effect hooks before returning true. The many
 * terrain, cover and obstruction properties all read from one MovementMods instance.
 */
using ActionEngine;

using ZENVORIA;
using ZENVORIA.Logging;

using System;
using System.Collections;

using System.Xml.Serialization;

using UnityEngine;


namespace GolemArcana
{
	/// <summary>
	/// Pairs a movement with the movement that granted it and a remaining duration. Because this is
	/// a struct, calling Age on a copy, such as one read from a property or collection, leaves the
	/// stored value unchanged.
	/// </summary>
	[Serializable]
	public struct TemporaryMovement
	{
		private int            duration;
		private GolemMovement  source;
		
		private GolemMovement  move;

		public TemporaryMovement(int duration, GolemMovement move, GolemMovement source)
		{
			this.duration = duration;
			this.move = move;
			this.source = source;
		}

		public bool Active
		{
			// Zero or a negative count reads as inactive. For example, a value built with duration
			// 2 is inactive after two Age calls, and further Age calls keep lowering it below
			// zero.
			get { return (duration > 0); }
		}

		public GolemMovement Source
		{
			get { return this.source; }
		}
		
		public GolemMovement Move
		{
			get { return this.move; }
		}
		
		public void Age ()
		{
			--duration;
		}
	}
	
	[Serializable]
	public class  GolemMovement : Ability
	{

		/// <summary>
		/// The base number of allowed movements or guaranteed distance.
		/// </summary>
		public Statistic<int>   speed;

		/// <summary>
		/// Determines the level of movement freedom the Golem has on the board.
		/// </summary>
		private MovementType movementType;

		/// <summary>
		/// When this is set and the target is the golem's current location, Start passes no
		/// completion callback, so PayMoveCosts does not run. Continue clears the flag after the
		/// move resolves.
		/// </summary>
		public bool isCharge;

		/// <summary>
		/// Passed through to MoveAction and reset to false once the move state finishes, so it
		/// applies to one activation only.
		/// </summary>
		public bool isDisplacement;

		/// <summary>
		/// Passed to MoveAction. Both Init and the last Continue state reset it, so it covers a
		/// single use.
		/// </summary>
		public bool skipEndHereCheck;

		//Allows a Golem to ignore the AP cost for entering contested regions
		public Statistic<bool> ignoresContestedRegions =new Statistic<bool>(false);

		/// <summary>
		/// Backing store for every terrain, cover and obstruction cost property and method below;
		/// each one forwards to this object.
		/// </summary>
		MovementMods moveMods = new MovementMods();

		/// <summary>
		/// True if Golem can move in eight directions or false if only four.
		/// </summary>
		public Statistic<bool> canMoveDiagonally;

		/// <summary>
		/// Filled in Start and read in Continue, so Continue depends on Start having run first in
		/// the same activation.
		/// </summary>
		[NonSerialized]
		private GameModel gameModel;

		/// <summary>
		/// Taken from the targeting info in Start rather than from Parent; the warnings in Start
		/// and Continue fire when the two differ.
		/// </summary>
		private Golem golem;

		/// <summary>
		/// Continue advances through these states in declaration order, from Moving to
		/// FinishStatusEffectCreation.
		/// </summary>
		private enum ActionState : int {
			Moving				= 0,
			OnHealed,
			OnHit,
			OnHurt,
			OnDamaged,
			OnKilled,
			FinishStatusEffectCreation,
			Complete,
		}
		private ActionState			state;

		/// <summary>
		/// Captured in Start, before the move changes the golem's location, and reported to the
		/// tracker once the move resolves.
		/// </summary>
		private int                             activationCost;


		/// <summary>
		/// Sets only the name, UI representation and type. Speed, cost, cooldown and child outcome
		/// are left for FromJSON, which calls Init.
		/// </summary>
		public GolemMovement(ICombatParticipant owner) : base( owner )
		{
			name = "Generic Movement Action";
			uiRep = new UIRep( name, string.Empty, string.Empty, string.Empty, null );
			this.type = AbilityType.AbilityType_None;
		}

		public GolemMovement(MovementType movementType, int apCost, int speed, bool canMoveDiagonally, ICombatParticipant owner) : base( owner )
		{
			Init(movementType, apCost, speed, canMoveDiagonally);
			this.type = AbilityType.AbilityType_None;
		}

		public MovementType MoveType
		{
			get { return this.movementType; }
		}


		public Statistic<int> AllTerrainCostBonus
		{
			get { return this.moveMods.allTerrainCostBonus; }
		}

		public Statistic<float> AllTerrainCostMod
		{
			get { return this.moveMods.allTerrainCostMod; }
		}

		public Statistic<int> PlainsCostBonus
		{
			get { return this.moveMods.TerrainCostBonus(TerrainType.TerrainType_Plains); }
		}

		public Statistic<float> PlainsCostMod
		{
			get { return this.moveMods.TerrainCostMod(TerrainType.TerrainType_Plains); }
		}

		public Statistic<int> HillsCostBonus
		{
			get { return this.moveMods.TerrainCostBonus(TerrainType.TerrainType_Hills); }
		}

		public Statistic<float> HillsCostMod
		{
			get { return this.moveMods.TerrainCostMod(TerrainType.TerrainType_Hills); }
		}

		public Statistic<int> MountainsCostBonus
		{
			get { return this.moveMods.TerrainCostBonus(TerrainType.TerrainType_Mountains); }
		}

		public Statistic<float> MountainsCostMod
		{
			get { return this.moveMods.TerrainCostMod(TerrainType.TerrainType_Mountains); }
		}

		public Statistic<int> ChasmsCostBonus
		{
			get { return this.moveMods.TerrainCostBonus(TerrainType.TerrainType_Chasms); }
		}

		public Statistic<float> ChasmsCostMod
		{
			get { return this.moveMods.TerrainCostMod(TerrainType.TerrainType_Chasms); }
		}

		public Statistic<int> ShallowsCostBonus
		{
			get { return this.moveMods.TerrainCostBonus(TerrainType.TerrainType_Shallows); }
		}

		public Statistic<float> ShallowsCostMod
		{
			get { return this.moveMods.TerrainCostMod(TerrainType.TerrainType_Shallows); }
		}

		public Statistic<int> DeepsCostBonus
		{
			get { return this.moveMods.TerrainCostBonus(TerrainType.TerrainType_Deeps); }
		}

		public Statistic<float> DeepsCostMod
		{
			get { return this.moveMods.TerrainCostMod(TerrainType.TerrainType_Deeps); }
		}

		public Statistic<int> DesertsCostBonus
		{
			get { return this.moveMods.TerrainCostBonus(TerrainType.TerrainType_Deserts); }
		}

		public Statistic<float> DesertsCostMod
		{
			get { return this.moveMods.TerrainCostMod(TerrainType.TerrainType_Deserts); }
		}

		public Statistic<int> WastesCostBonus
		{
			get { return this.moveMods.TerrainCostBonus(TerrainType.TerrainType_Wastes); }
		}

		public Statistic<float> WastesCostMod
		{
			get { return this.moveMods.TerrainCostMod(TerrainType.TerrainType_Wastes); }
		}

		public Statistic<int> VoidCostBonus
		{
			get { return this.moveMods.TerrainCostBonus(TerrainType.TerrainType_Void); }
		}

		public Statistic<float> VoidCostMod
		{
			get { return this.moveMods.TerrainCostMod(TerrainType.TerrainType_Void); }
		}

		public Statistic<int> PitCostBonus
		{
			get { return this.moveMods.TerrainCostBonus(TerrainType.TerrainType_Pit); }
		}

		public Statistic<float> PitCostMod
		{
			get { return this.moveMods.TerrainCostMod(TerrainType.TerrainType_Pit); }
		}

		public Statistic<int> SwampsCostBonus
		{
			get { return this.moveMods.TerrainCostBonus(TerrainType.TerrainType_Swamps); }
		}

		public Statistic<float> SwampsCostMod
		{
			get { return this.moveMods.TerrainCostMod(TerrainType.TerrainType_Swamps); }
		}


		public Statistic<int> AllCoverCostBonus
		{
			get { return this.moveMods.allCoverCostBonus; }
		}

		public Statistic<float> AllCoverCostMod
		{
			get { return this.moveMods.allCoverCostMod; }
		}

		public Statistic<int> NoCoverCostBonus
		{
			get { return this.moveMods.CoverCostBonus(RegionCover.RegionCover_None); }
		}

		public Statistic<float> NoCoverCostMod
		{
			get { return this.moveMods.CoverCostMod(RegionCover.RegionCover_None); }
		}

		public Statistic<int> GroundCoverCostBonus
		{
			get { return this.moveMods.CoverCostBonus(RegionCover.RegionCover_Ground); }
		}

		public Statistic<float> GroundCoverCostMod
		{
			get { return this.moveMods.CoverCostMod(RegionCover.RegionCover_Ground); }
		}

		public Statistic<int> MediumCoverCostBonus
		{
			get { return this.moveMods.CoverCostBonus(RegionCover.RegionCover_Medium); }
		}

		public Statistic<float> MediumCoverCostMod
		{
			get { return this.moveMods.CoverCostMod(RegionCover.RegionCover_Medium); }
		}

		public Statistic<int> HeavyCoverCostBonus
		{
			get { return this.moveMods.CoverCostBonus(RegionCover.RegionCover_Heavy); }
		}

		public Statistic<float> HeavyCoverCostMod
		{
			get { return this.moveMods.CoverCostMod(RegionCover.RegionCover_Heavy); }
		}


		public Statistic<int> AllObstructionCostBonus
		{
			get { return this.moveMods.allObstructionCostBonus; }
		}

		public Statistic<float> AllObstructionCostMod
		{
			get { return this.moveMods.allObstructionCostMod; }
		}

		/// <summary>
		/// The argument is the obstruction count; these properties expose counts zero through four.
		/// </summary>
		public Statistic<int> NoObstructionsCostBonus
		{
			get { return this.moveMods.ObstructionCostBonus(0); }
		}

		public Statistic<float> NoObstructionsCostMod
		{
			get { return this.moveMods.ObstructionCostMod(0); }
		}

		public Statistic<int> OneObstructionsCostBonus
		{
			get { return this.moveMods.ObstructionCostBonus(1); }
		}

		public Statistic<float> OneObstructionsCostMod
		{
			get { return this.moveMods.ObstructionCostMod(1); }
		}

		public Statistic<int> TwoObstructionsCostBonus
		{
			get { return this.moveMods.ObstructionCostBonus(2); }
		}

		public Statistic<float> TwoObstructionsCostMod
		{
			get { return this.moveMods.ObstructionCostMod(2); }
		}

		public Statistic<int> ThreeObstructionsCostBonus
		{
			get { return this.moveMods.ObstructionCostBonus(3); }
		}

		public Statistic<float> ThreeObstructionsCostMod
		{
			get { return this.moveMods.ObstructionCostMod(3); }
		}

		public Statistic<int> FourObstructionsCostBonus
		{
			get { return this.moveMods.ObstructionCostBonus(4); }
		}

		public Statistic<float> FourObstructionsCostMod
		{
			get { return this.moveMods.ObstructionCostMod(4); }
		}


		public Statistic<int> TerrainCostBonus(TerrainType type)
		{
			return moveMods.TerrainCostBonus(type);
		}

		public Statistic<float> TerrainCostMod(TerrainType type)
		{
			return moveMods.TerrainCostMod(type);
		}

		public Statistic<int> CoverCostBonus(RegionCover type)
		{
			return moveMods.CoverCostBonus(type);
		}

		public Statistic<float> CoverCostMod(RegionCover type)
		{
			return moveMods.CoverCostMod(type);
		}

		public Statistic<int> ObstructionCostBonus(int amount)
		{
			return moveMods.ObstructionCostBonus(amount);
		}

		public Statistic<float> ObstructionCostMod(int amount)
		{
			return moveMods.ObstructionCostMod(amount);
		}


		/// <summary>
		/// Builds a fresh cost, speed and diagonal statistic, a one-turn cooldown, and an outcome
		/// child holding a ReflectiveAction. The display name drops everything up to the first
		/// underscore of the enum name, so MovementType_Walk becomes "Walk Movement Action". With
		/// no underscore, IndexOf returns -1 and the whole name is kept.
		/// </summary>
		private void Init(MovementType movementType, int apCost, int speed, bool canMoveDiagonally)
		{
			this.skipEndHereCheck = false;

			this.movementType = movementType;
			
			this.speed = new Statistic<int>(speed, 0, 10);
			this.canMoveDiagonally = new Statistic<bool>(canMoveDiagonally);

			this.cost = new Cost(apCost, 0, 0);

			Outcome  outcome = new Outcome();
			outcome.AddChild( new ReflectiveAction() );
			this.AddChild( outcome );

			this.cooldown = new Statistic<int>(1);

			// Create Name As The Type And With Movement Appended
			var moveTypeAsString = this.movementType.ToString();

			// Cut Off The Enum Prefix
			moveTypeAsString = moveTypeAsString.Substring(moveTypeAsString.IndexOf("_") + 1);

			this.name = moveTypeAsString + " Movement Action";
			this.uiRep = new UIRep( this.name, string.Empty, string.Empty, string.Empty, null );

			this.statTracker = new StatTracker( this );
			this.statTracker.AddTrackedObject( this.cost );

			this.affectedType = new Statistic<AbilityAffectedType>(AbilityAffectedType.AbilityAffectedType_Region);
			this.targetType = AbilityTargetAffiliationType.AbilityTargetAffiliationType_All;
		}

		/// <summary>
		/// Every one of the four keys must be present. If any is missing, it logs and returns
		/// without calling Init, leaving the object as the constructor made it.
		/// </summary>
		public void FromJSON(Hashtable json)
		{
			string[] requiredFields = { "movementType", "movementCost", "speed", "canMoveDiagonally" };

			foreach(string s in requiredFields)
			{
				if(!json.ContainsKey(s))
				{
					ZENVORIA.Logging.Logger.GetLogger( "JSON" ).Error("Golem Movement JSON is missing " + s);
					return;
				}
			}

			string type = (string)json[requiredFields[0]];
			// Enum.Parse throws if the string is not a MovementType member name.
			MovementType mt = (MovementType) System.Enum.Parse(typeof(MovementType), type);
			// JSON numbers arrive as double and are truncated toward zero by the cast, so a value
			// of 2.7 becomes 2.
			int mc = (int)(double)json[requiredFields[1]];
			int speed = (int)(double)json[requiredFields[2]];
			bool dm = ((bool)json[requiredFields[3]]);
			this.Init(mt, mc, speed, dm);

			return;
		}

		/// <summary>
		/// Starts from the base cost for the given activation offset, then adds the golem's bonus
		/// for this movement type and the break-away cost at its current location. For example, a
		/// base of 2, a walk bonus of 1 and a break-away cost of 3 give 6 AP. Movement types not
		/// listed in the switch add no bonus. If Parent is not a Golem, the base cost is returned
		/// unchanged after an error is logged.
		/// </summary>
		public override Cost CalculateCost(int activationOffset)
		{
			Cost cost = base.CalculateCost( activationOffset );

			int golemBreakCost = 0;

			Golem golem = this.Parent as Golem;
			
			if (golem != null)
			{
				// Break Away Cost Contains The Calculation For Multiple Engagements Below
				golemBreakCost = Rules.GetBreakAwayCost(golem, golem.location.Current, this.MoveType);

				int bonusCost = 0;

				switch(MoveType)
				{
				case MovementType.MovementType_Walk: bonusCost = golem.WalkAPCostBonus.Current; break;
				case MovementType.MovementType_WalkAlt: bonusCost = golem.WalkAltAPCostBonus.Current; break;
				case MovementType.MovementType_Fly: bonusCost = golem.FlyAPCostBonus.Current; break;
				case MovementType.MovementType_Swim: bonusCost = golem.SwimAPCostBonus.Current; break;
				}

				//add break away cost
				cost.apCost.Current = (cost.apCost.Current + bonusCost + golemBreakCost);
			}
			else
			{
				log.Error("My Parent Is NOT A Golem!");
			}


			return cost;
		}

		/// <summary>
		/// Resets the state machine and prices the activation at offset 0. It marks the ability
		/// used this round before the move runs, then invokes MoveAction; the move's result comes
		/// back through Continue in the Moving state.
		/// </summary>
		public override void Start(ActionInvocation ai)
		{
			state = ActionState.Moving;

			var ti = GameModelAccessors.TargetInfo;
			golem = ti.ActiveGolem;
			gameModel = GameModelAccessors.Model;
			Region target = ti.TargetRegion;
			
			if (target == null)
			{
				log.Warn("Getting A NULL Region!");
			}
			
			if (golem != this.Parent as Golem)
			{
				log.Warn("The golem from targeting info should be this golem! ...");
			}

			activationCost = this.CalculateCost(0).apCost.Current;
			
			this.UsedThisRound = true;
			
			System.Action onMoveComplete = PayMoveCosts;

			// A charge that ends where the golem already stands does not pay activation counts or
			// cooldown.
			if (this.isCharge && target == golem.CurrentLocation)
				onMoveComplete = null;

			ai.Invoke(new MoveAction(
				golem,
				target,
				this.movementType,
				this.isDisplacement,
				golem.CheckNeedsPassive(),
				golem.CheckNeedsKnightPassive(),
				golem.CheckNeedsBurnoutPassive(),
				this.skipEndHereCheck,
				onMoveComplete
			));
		}

		/// <summary>
		/// Each hook state calls its hook. When the hook returns false, the state advances and
		/// Continue recurses at once. When it returns true, the state is left unchanged, so the
		/// next Continue call from the engine runs the same hook again. Only the last state returns
		/// control to the invocation.
		/// </summary>
		public override void Continue(ActionInvocation ai, object result)
		{
			switch(state)
			{

				case ActionState.Moving:

					bool actuallyMoved = false;
					// A non-bool result is logged and treated as "did not move", but processing
					// still goes on.
					if (result is bool)
					{
						actuallyMoved = (bool)result;
					}
					else
					{
						log.Error("This Was Expecting A bool!");
					}

					if (!actuallyMoved)
					{
						log.Info("Move Action Didn't Actually Move Golem");
					}

					if (golem != this.Parent as Golem)
					{
						ActionEngine.Action.log.Warn( "The golem from targeting info should be this golem! ..." );
					}

					// Applies the cooldown that PayMoveCosts queued during the move, then clears
					// the queue so it is not applied twice.
					this.ApplyCachedCooldown();
					this.ClearCachedCooldown();

					// Passes location.Last as the origin, which assumes the move has already
					// updated the golem's location.
					this.gameModel.Tracker.OnGolemMovementActivated(
						golem,
						this.activationCost,
						golem.location.Last,
						this.movementType
					);
					
					this.isDisplacement = false;
					this.isCharge = false;

					log.Info("GolemMovement Action Complete!");

					this.state = ActionState.OnHealed;
					Continue(ai, true);
					break;

				case ActionState.OnHealed:
					if(!OnHealedTarget(ai))
					{
						this.state = ActionState.OnHit;
						Continue(ai, true);
					}
					break;

				case ActionState.OnHit:
					if(!OnHitTarget(ai))
					{
						this.state = ActionState.OnHurt;
						Continue(ai, true);
					}
					break;

				case ActionState.OnHurt:
					if(!OnHurtTarget(ai))
					{
						this.state = ActionState.OnDamaged;
						Continue(ai, true);
					}
					break;

				case ActionState.OnDamaged:
					if(!OnDamagedTarget(ai))
					{
						this.state = ActionState.OnKilled;
						Continue(ai, true);
					}
					break;

				case ActionState.OnKilled:
					if(!OnKilledTarget(ai))
					{
						this.state = ActionState.FinishStatusEffectCreation;
						Continue(ai, true);
					}
					break;

				case ActionState.FinishStatusEffectCreation:
					if(!OnFinishStatusEffectCreation(ai))
					{
						this.skipEndHereCheck = false;
						ai.Return(true);
					}
					break;

			}
		}		

		/// <summary>
		/// Runs as the MoveAction completion callback. If a cooldown is already running, it queues
		/// one more turn; otherwise it queues the full cooldown value.
		/// </summary>
		private void PayMoveCosts()
		{
			this.IncrementActivationCount();
			this.IncrementTimesUsedThisRound();
			if(this.currentCooldown.Current > 0 )
			{
				this.QueueCooldownModification(1);
			}
			else
			{
				this.QueueCooldownModification(this.cooldown.Current);
			}
		}

		public bool Diagonal
		{
			get { return this.canMoveDiagonally.Current; }
		}

		/// <summary>
		/// Counts how many consecutive activations fit in the army's current AP by adding each
		/// successive cost. For example, with 5 AP and costs 2, 2, 3, the running totals are 2 and
		/// 4, both of which fit, then 7, which does not, so the result is 2.
		/// </summary>
		public int RemainingMoveActions()
		{
			int max = Owner.Army.CurrentAP;
			int next = 0;
			int nextCost = CalculateCost(next).apCost.Current;

			while (nextCost <= max)
			{
				++next;
				nextCost += CalculateCost(next).apCost.Current;
			}

			return next;
		}

		/// <summary>
		/// Sums the costs for activation offsets 0 through numActivations - 1, so GetCost(2) equals
		/// CalculateCost(0) + CalculateCost(1). A count below 1 logs an error and returns
		/// int.MaxValue.
		/// </summary>
		public int GetCost(int numActivations = 1)
		{
			if(numActivations < 1)
			{
				log.Error("wrong number of activations");
				return int.MaxValue;
			}

			int cost = 0;

			for(int i = 0; i < numActivations; ++i)
			{
				cost += CalculateCost(i).apCost.Current;
			}

			return cost;
		}

		public override string ToString()
		{
			// Abilities whose display name contains "None" print as an empty string.
			if (uiRep.name.Contains("None"))
				return string.Empty;

			// At least one activation is priced, so an unused ability still shows the cost of its
			// first move.
			int numActivations = Mathf.Max(this.activationCount.Current, 1);
			return string.Format
			(
				"{0}: Speed={1}, Diagonal={2}, Cooldown={3}, Activations={4}, Current Cost={5}",
				uiRep.name,
				this.speed.Current.ToString(),
				this.canMoveDiagonally.Current.ToString(),
				this.activationCount.Current.ToString(),
				numActivations,
				GetCost(numActivations)
			);
		}
	}
}
