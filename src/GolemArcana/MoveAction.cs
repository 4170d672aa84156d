/*
 * Moves a golem from its current region to a target region as a resumable ActionEngine action,
 * running the status effects, scenario triggers and passive abilities that the move sets off.
 * Start, Continue and Resume all re-enter WaitForNextInvocation. That method walks a fixed series
 * of phases: begin effects and triggers, exit effects, the move itself, enter effects, golem,
 * knight and burnout passives, the cost callback, then end effects and triggers. Each phase either
 * hands the invocation one sub-action and returns true, so the engine calls back, or reports that
 * it has nothing left. Flags and lazily filled stacks held in fields let each re-entry skip
 * finished work. The action returns false when the constructor rejected the move, otherwise true
 * once every phase is drained.
 */
using System;
using System.Collections.Generic;
using ZENVORIA.Logging;
using ActionEngine;
using System.Collections;

namespace GolemArcana
{
	[System.Serializable]
	public class MoveAction : ActionEngine.Action
	{
		private const string actionLog = "Action";
		private const string targetingLog = "TargetingInfo";

		/// <summary>
		/// Set only by the constructor; when false, Start logs errorMessage and returns false
		/// without running any phase.
		/// </summary>
		private bool canStart = true;
		private string errorMessage = string.Empty;
		private bool needsPassive = false;
		private bool needsKnightPassive = false;
		/// <summary>
		/// Knights whose passive is valid and not yet initialized at construction time. Each
		/// knight-passive phase decrements it and clears needsKnightPassive at zero. Example: two
		/// eligible knights give 2; the first pass drops it to 1 and runs one knight, the second
		/// drops it to 0, clears the flag and runs the other.
		/// </summary>
		private int knightPassiveCount = 0;
		private bool needsBurnoutPassive = false;
		/// <summary>
		/// Selects the displacement begin/end events instead of move begin/end; both kinds fill the
		/// same moveBegin and moveEnd stack fields.
		/// </summary>
		private bool isDisplacement = false;
		private TargetingInfo passiveTargeting = null;
		private TargetingInfo burnoutTargeting = null;

		/// <summary>
		/// Captured from the golem in the constructor, not when Start runs.
		/// </summary>
		private Region startRegion = null;
		private Region endRegion = null;
		private Golem golem = null;
		/// <summary>
		/// Guard the move and the cost callback so each happens once per run, since
		/// WaitForNextInvocation is re-entered after every sub-action.
		/// </summary>
		private bool didMove = false;
		private bool didPayCosts = false;
		private MovementType movementType;

		/// <summary>
		/// Null means the phase has not gathered its items yet; an empty stack means gathered and
		/// drained. Start resets all of them to null.
		/// </summary>
		private Stack<StatusEffect> exitStatusEffects = null;
		private Stack<StatusEffect> enterStatusEffects = null;
		private Stack<StatusEffect> moveBeginStatusEffects = null;
		private Stack<StatusEffect> moveEndStatusEffects = null;
		private Stack<ScenarioTrigger> moveBeginScenarioTriggers = null;
		private Stack<ScenarioTrigger> moveEndScenarioTriggers = null;

		public System.Action movementCostsCallback = null;

		private Nullable<LogLevel> actionLevel;
		private Nullable<LogLevel> targetingLevel;
		private bool didQuiet = false;

		public MoveAction(Golem golem, Region endRegion, MovementType movementType, bool isDisplacement,
			bool needsPassive, bool needsKnightPassive, bool needsBurnoutPassive, bool skipEndHereCheck = false,
			System.Action moveCostsCallback = null) :
			base("MoveAction")
		{
			// With a null golem every other field keeps its default and only canStart and
			// errorMessage are set.
			if (golem == null)
			{
				this.errorMessage = "Trying to do a move action with a null golem!";
				this.canStart = false;
			}
			else
			{
				this.movementCostsCallback = moveCostsCallback;
				this.movementType = movementType;
				this.golem = golem;
				this.endRegion = endRegion;
				this.needsPassive = needsPassive;
				this.needsKnightPassive = needsKnightPassive;
				this.needsBurnoutPassive = needsBurnoutPassive;
				this.isDisplacement = isDisplacement;

				this.startRegion = golem.CurrentLocation;
				if(startRegion == null)
				{
					log.Info("Golem Is Being Moved From A Null Region.");
				}

				if (endRegion != null)
				{
					// A null endRegion skips this check and leaves canStart at its initial true;
					// skipEndHereCheck overrides a failed check.
					this.canStart = endRegion.CanEndHere(golem, movementType);
					if (skipEndHereCheck)
					{
						this.canStart = true;
					}
					if (!this.canStart)
					{
						this.errorMessage = "Trying to do a move action with a null golem!";
					}
				}
				else
				{
					log.Info("Moving Golem To Null Region.");
				}

				if (needsKnightPassive) // count number of knight passives total
				{
					this.knightPassiveCount = 0;
					// Uses the same eligibility test as the knight search in
					// HandleKnightPassiveCreation, so the count matches the knights that search
					// can find.
					for (int lp = 0; lp < golem.KnightCount; lp++)
					{
						Knight k = golem.GetKnight(lp);
						if (k.passiveAbility == null || !k.passiveAbility.IsValid)
						{
							continue;
						}
						if (k.passiveInitalized)
						{
							continue;
						}
						this.knightPassiveCount++;
					}
				}
			}
		}

		public override Type ResultType
		{
			get
			{
				return typeof(bool);
			}
		}

		/// <summary>
		/// Clears per-run state so the same instance can be started again, then enters the phase
		/// sequence; if no phase needs to wait, the action returns true at once.
		/// </summary>
		public override void Start(ActionInvocation invocation)
		{
			if (!this.canStart)
			{
				log.Error(errorMessage);
				invocation.Return(false);
			}
			else
			{
				this.exitStatusEffects = null;
				this.enterStatusEffects = null;
				this.moveBeginStatusEffects = null;
				this.moveEndStatusEffects = null;
				this.moveBeginScenarioTriggers = null;
				this.moveEndScenarioTriggers = null;
				this.passiveTargeting = null;
				this.burnoutTargeting = null;
				this.didMove = false;
				this.didPayCosts = false;
				this.actionLevel = null;
				this.targetingLevel = null;
				this.didQuiet = false;

				if(!this.WaitForNextInvocation(invocation))
				{
					invocation.Return(true);
				}
			}
		}

		/// <summary>
		/// The child's result is ignored; progress is tracked only through this object's fields.
		/// </summary>
		public override void Continue(ActionInvocation invocation, object result)
		{
			if(!this.WaitForNextInvocation(invocation))
			{
				invocation.Return(true);
			}
		}

		public override void Resume(ActionInvocation invocation)
		{
			if(!this.WaitForNextInvocation(invocation))
			{
				invocation.Return(true);
			}
		}

		/// <summary>
		/// Returns true after handing exactly one sub-action to the invocation, false once all
		/// phases are exhausted. The order matters: begin effects run before leaving, exit effects
		/// see the golem still in the start region, enter effects and passives run after the golem
		/// is placed, and costs are paid before end effects.
		/// </summary>
		private bool WaitForNextInvocation(ActionInvocation invocation)
		{

			if (isDisplacement)
			{
				if (HandleDisplacementBeginStatusEffect(invocation))
				{
					return true;
				}
				if (HandleDisplacementBeginScenarioTrigger(invocation))
				{
					return true;
				}
			}
			else
			{
				if (HandleMoveBeginStatusEffect(invocation))
				{
					return true;
				}
				if (HandleMoveBeginScenarioTrigger(invocation))
				{
					return true;
				}
			}

			if (HandleExitStatusEffect(invocation))
			{
				return true;
			}
			// Repeated calls return true through didMove, and a failed move is only logged, so the
			// sequence continues to enter effects and passives either way.
			if(!this.DoMove())
			{
				GolemArcana.MoveAction.log.Info("Failed To Actually Move!");
			}
			if (HandleEnterStatusEffect(invocation))
			{
				return true;
			}

			if (HandlePassiveCreation(invocation))
			{
				return true;
			}
			// Also runs on the re-entry after each knight passive, because knights reuse
			// passiveTargeting; this removes the previous knight's targeting info before the next
			// one is pushed.
			if (this.passiveTargeting != null)
			{
				GameModelAccessors.Model.RemoveTargetingInfo(passiveTargeting);
				this.passiveTargeting = null;
			}

			if (HandleKnightPassiveCreation(invocation))
			{
				return true;
			}
			if (this.passiveTargeting != null)
			{
				GameModelAccessors.Model.RemoveTargetingInfo(passiveTargeting);
				this.passiveTargeting = null;
			}

			if (HandleBurnoutPassiveCreation(invocation))
			{
				return true;
			}
			if (this.burnoutTargeting != null)
			{
				GameModelAccessors.Model.RemoveTargetingInfo(burnoutTargeting);
				this.burnoutTargeting = null;
			}

			// Runs after the passive phases have finished and before end effects; didPayCosts
			// stops the callback from firing again on later re-entries.
			if (!this.didPayCosts)
			{
				this.didPayCosts = true;
				if (this.movementCostsCallback != null)
				{
					this.movementCostsCallback();
				}
			}

			if (isDisplacement)
			{
				if (HandleDisplacementEndStatusEffect(invocation))
				{
					return true;
				}
				if (HandleDisplacementEndScenarioTrigger(invocation))
				{
					return true;
				}
			}
			else
			{
				if (HandleMoveEndStatusEffect(invocation))
				{
					return true;
				}
				if (HandleMoveEndScenarioTrigger(invocation))
				{
					return true;
				}
			}

			// Callers turn this into invocation.Return(true).
			return false;
		}

		private void QuietNoisyLogs()
		{
			if (!this.didQuiet)
			{
				LogLevel level;
				if (Logger.GetLoggerLevel(actionLog, out level))
				{
					actionLevel = level;
					Logger.SetLoggerLevel(actionLog, LogLevel.Warn);
				}
				if (Logger.GetLoggerLevel(targetingLog, out level))
				{
					targetingLevel = level;
					Logger.SetLoggerLevel(targetingLog, LogLevel.Warn);
				}

				didQuiet = true;
			}
		}

		/// <summary>
		/// Puts back the levels captured when the two loggers were lowered to Warn; a logger whose
		/// level could not be read keeps its current level.
		/// </summary>
		private void RestoreNoisyLogs()
		{
			if (didQuiet)
			{
				if (actionLevel != null)
				{
					Logger.SetLoggerLevel(actionLog, (LogLevel)actionLevel);
				}
				if (targetingLevel != null)
				{
					Logger.SetLoggerLevel(targetingLog, (LogLevel)targetingLevel);
				}
				didQuiet = false;
			}
		}

		/// <summary>
		/// If the end region cannot fit the golem, didMove is set and false returned without
		/// touching any region, so the golem stays put. Modifications are captured before the move
		/// so floaties can show the change in statistics afterwards. When both regions exist,
		/// success is the end region's result, replacing the start region's.
		/// </summary>
		private bool DoMove()
		{
			if (didMove)
			{
				return true;
			}

			if (endRegion != null && !endRegion.CanFit(golem))
			{
				didMove = true;
				return false;
			}

			bool success = true;
			List<Modification> modifications = golem.GetAllModifications();	
			if (startRegion != null)
			{
				success = startRegion.RemoveGolemFromHere(golem);
			}
			if (endRegion != null)
			{
				success = endRegion.MoveGolemHere(golem, movementType, false);
			}
			// Set even when endRegion is null, which leaves the golem with no location.
			golem.location.Current = endRegion;
			golem.ShowStatisticFloatiesCompare(modifications, null);
			didMove = true;
			return success;
		}

		/// <summary>
		/// Region effects live in the world army and are looked up by region PID. Stack's list
		/// constructor pushes in list order, so the last listed effect is popped first.
		/// </summary>
		private Stack<StatusEffect> GetStatusEffectsForRegionAsStack(Region region, StatusEffectEvent e)
		{
			if (region == null)
			{
				return new Stack<StatusEffect>();
			}
			Army env = GameModelAccessors.Model.WorldArmy;
			List<StatusEffect> outList = env.CopyStatusEffectsWithEventsFor(region.PID, e);
			return new Stack<StatusEffect>(outList);
		}

		/// <summary>
		/// Golem effects come from the golem's own army rather than the world army.
		/// </summary>
		private Stack<StatusEffect> GetStatusEffectsForGolemAsStack(Golem golem, StatusEffectEvent e)
		{
			if (golem == null)
			{
				return new Stack<StatusEffect>();
			}
			List<StatusEffect> outList = golem.Army.CopyStatusEffectsWithEventsFor(golem.PID, e);
			return new Stack<StatusEffect>(outList);
		}

		private bool HandleExitStatusEffect(ActionInvocation invocation)
		{
			if (this.exitStatusEffects == null)
			{
				this.exitStatusEffects = GetStatusEffectsForRegionAsStack(startRegion, StatusEffectEvent.StatusEffectEvent_OnExit);
			}
			return HandleStatusEffect(this.exitStatusEffects, StatusEffectEvent.StatusEffectEvent_OnExit, invocation);
		}

		private bool HandleEnterStatusEffect(ActionInvocation invocation)
		{
			if (this.enterStatusEffects == null)
			{
				this.enterStatusEffects = GetStatusEffectsForRegionAsStack(endRegion, StatusEffectEvent.StatusEffectEvent_OnEnter);
			}
			return this.HandleStatusEffect(this.enterStatusEffects, StatusEffectEvent.StatusEffectEvent_OnEnter, invocation);
		}

		private bool HandleMoveBeginStatusEffect(ActionInvocation invocation)
		{
			if (this.moveBeginStatusEffects == null)
			{
				this.moveBeginStatusEffects = GetStatusEffectsForGolemAsStack(golem, StatusEffectEvent.StatusEffectEvent_OnMoveBegin);
			}
			return this.HandleStatusEffect(this.moveBeginStatusEffects, StatusEffectEvent.StatusEffectEvent_OnMoveBegin, invocation);
		}

		private bool HandleDisplacementBeginStatusEffect(ActionInvocation invocation)
		{
			if (this.moveBeginStatusEffects == null)
			{
				this.moveBeginStatusEffects = GetStatusEffectsForGolemAsStack(golem, StatusEffectEvent.StatusEffectEvent_OnDisplacementBegin);
			}
			return this.HandleStatusEffect(this.moveBeginStatusEffects, StatusEffectEvent.StatusEffectEvent_OnDisplacementBegin, invocation);
		}

		private bool HandlePassiveCreation(ActionInvocation invocation)
		{
			if (!needsPassive)
			{
				return false;
			}
			// Cleared before anything else, so a failed participant lookup still ends this phase
			// instead of retrying on every re-entry.
			needsPassive = false;

			ICombatParticipant participant = ICombatParticipantHelperMethods.TargetableParticipant(golem);
			if (participant == null)
			{
				log.Error("Actor " + golem.Name + " of Type " + EnumHelperMethods.Name(golem.ParticipantType) + " with Passive ability " +
					golem.passiveAbility.Name + " has no TargetableParticipant");
				return false;
			}

			// handle passive ability if present
			GameModel gameModel = GameModelAccessors.Model;
			passiveTargeting = new TargetingInfo(gameModel, golem.passiveAbility, 1);
			passiveTargeting.SetTarget(participant, true);
			gameModel.PushTargetingInfo(passiveTargeting);
			// Yields the coroutine; the engine re-enters through Resume once it finishes, and the
			// targeting pushed here is removed on that pass.
			invocation.Yield(gameModel.StartCoroutine(gameModel.EvaluateActiveAbility(passiveTargeting, false, false)));
			golem.passiveInitalized = true;
			return true;
		}

		private bool HandleKnightPassiveCreation(ActionInvocation invocation)
		{
			if (!this.needsKnightPassive)
			{
				return false;
			}
			// Decremented before the search, so the pass that reaches zero still runs one knight
			// and then the phase ends.
			knightPassiveCount--;
			if (knightPassiveCount <= 0)
			{
				this.needsKnightPassive = false;
			}

			// pick the first knight whose passive has not run yet
			Knight knight = null;
			// Takes the first knight with a valid passive that has not been initialized. A skipped
			// knight resets the variable, so finishing the loop without a match leaves it null.
			for (int lp = 0; lp < golem.KnightCount; lp++)
			{
				knight = golem.GetKnight(lp);
				if (knight.passiveAbility == null || !knight.passiveAbility.IsValid)
				{
					knight = null;
					continue;
				}
				if (knight.passiveInitalized)
				{
					knight = null;
					continue;
				}

				break;
			}

			// No eligible knight left: the phase reports nothing to wait on and the sequence moves
			// on.
			if (knight == null)
			{
				return false;
			}

			ICombatParticipant participant = ICombatParticipantHelperMethods.TargetableParticipant(knight);
			if (participant == null)
			{
				log.Error("Actor " + knight.Name + " of Type " + EnumHelperMethods.Name(knight.ParticipantType) + " with Passive ability " +
					knight.passiveAbility.Name + " has no TargetableParticipant");
				return false;
			}

			// handle passive ability if present
			GameModel gameModel = GameModelAccessors.Model;
			passiveTargeting = new TargetingInfo(gameModel, knight.passiveAbility, 1);
			passiveTargeting.SetTarget(participant, true);
			gameModel.PushTargetingInfo(passiveTargeting);
			invocation.Yield(gameModel.StartCoroutine(gameModel.EvaluateActiveAbility(passiveTargeting, false, false)));
			knight.passiveInitalized = true;
			return true;
		}

		/// <summary>
		/// Builds the burnout ability in code: a self-targeted natural effect with zero cost and
		/// zero range, plus three outcomes loaded by id from the JSON library. If any table is
		/// missing, burnout is abandoned; needsBurnoutPassive is already cleared, so it is not
		/// retried.
		/// </summary>
		private bool HandleBurnoutPassiveCreation(ActionInvocation invocation)
		{
			if (!this.needsBurnoutPassive)
			{
				return false;
			}
			needsBurnoutPassive = false;

			ICombatParticipant participant = ICombatParticipantHelperMethods.TargetableParticipant(golem);
			if (participant == null)
			{
				log.Error("Actor " + golem.Name + " of Type " + EnumHelperMethods.Name(golem.ParticipantType) + " with Burnout ability has no TargetableParticipant");
				return false;
			}

			// handle burnout ability
			GameModel gameModel = GameModelAccessors.Model;
			string abilityName = Localize.Strings.T("Burnout");
			string desc = Localize.Strings.T("Locks out random abilities and knights after stages of damage to this Colossus.");
			Ability ability = new Ability(participant);
			ability.SetUIRep(abilityName, desc);
			ability.abilityKeyword = new Statistic<AbilityKeyword>(AbilityKeyword.AbilityKeyword_Natural);
			ability.affectedType = new Statistic<AbilityAffectedType>(AbilityAffectedType.AbilityAffectedType_Golem);
			ability.targetType = AbilityTargetAffiliationType.AbilityTargetAffiliationType_Self;
			ability.type = AbilityType.AbilityType_NaturalEffect;
			ability.cost = new Cost(0, 0, 0);
			ability.range = new Statistic<int>(0);
			string outcome1ID = "Colossus Burnout: Moderate Shutdown random abilities and knights";
			Hashtable effectTable = gameModel.JSONLibrary.GetOutcomeJSON(outcome1ID);
			if (effectTable == null)
			{
				log.Error("Cannot initialize a NULL effect " + outcome1ID);
				return false;
			}
			Outcome outcome = new Outcome(outcome1ID);
			// Each outcome is built with the invocation's environment and added in order, so the
			// ability's children follow the order of the three ids.
			outcome.FromJSON(invocation.Environment, effectTable);
			ability.AddChild(outcome);
			string outcome2ID = "Colossus Burnout: Heavy Shutdown random abilities and knights";
			effectTable = gameModel.JSONLibrary.GetOutcomeJSON(outcome2ID);
			if (effectTable == null)
			{
				log.Error("Cannot initialize a NULL effect " + outcome2ID);
				return false;
			}
			outcome = new Outcome(outcome2ID);
			outcome.FromJSON(invocation.Environment, effectTable);
			ability.AddChild(outcome);
			string outcome3ID = "Colossus Burnout: Severe Shutdown random abilities and knights";
			effectTable = gameModel.JSONLibrary.GetOutcomeJSON(outcome3ID);
			if (effectTable == null)
			{
				log.Error("Cannot initialize a NULL effect " + outcome3ID);
				return false;
			}
			outcome = new Outcome(outcome3ID);
			outcome.FromJSON(invocation.Environment, effectTable);
			ability.AddChild(outcome);
			burnoutTargeting = new TargetingInfo(gameModel, ability, 1);
			burnoutTargeting.SetTarget(participant, true);
			gameModel.PushTargetingInfo(burnoutTargeting);
			// Stored on the golem before the evaluation is yielded, so the ability is already
			// attached while it runs.
			golem.BurnoutAbilityPassive = ability;
			invocation.Yield(gameModel.StartCoroutine(gameModel.EvaluateActiveAbility(burnoutTargeting, false, false)));
			return true;
		}

		private bool HandleMoveEndStatusEffect(ActionInvocation invocation)
		{
			if (this.moveEndStatusEffects == null)
			{
				this.moveEndStatusEffects = GetStatusEffectsForGolemAsStack(golem, StatusEffectEvent.StatusEffectEvent_OnMoveEnd);
			}
			return this.HandleStatusEffect(this.moveEndStatusEffects, StatusEffectEvent.StatusEffectEvent_OnMoveEnd, invocation);
		}

		private bool HandleDisplacementEndStatusEffect(ActionInvocation invocation)
		{
			if (this.moveEndStatusEffects == null)
			{
				this.moveEndStatusEffects = GetStatusEffectsForGolemAsStack(golem, StatusEffectEvent.StatusEffectEvent_OnDisplacementEnd);
			}
			return this.HandleStatusEffect(this.moveEndStatusEffects, StatusEffectEvent.StatusEffectEvent_OnDisplacementEnd, invocation);
		}

		/// <summary>
		/// Runs one effect per call. If the golem is not alive, the rest of the stack is left unrun
		/// and the phase reports done. SetCurrentEvent yields the action that is invoked, and
		/// floaties appear only for effects that carry this event.
		/// </summary>
		private bool HandleStatusEffect(Stack<StatusEffect> stack, StatusEffectEvent statusEffectEvent, ActionInvocation invocation)
		{
			if (stack.Count > 0 && golem.Alive)
			{
				StatusEffect e = stack.Pop();
				invocation.Invoke(e.SetCurrentEvent(statusEffectEvent, golem));
				if(e.HasStatusEvent(statusEffectEvent))
				{
					golem.ShowStatisticFloaties(e, null);
				}
				return true;
			}
			return false;
		}

		private bool HandleMoveBeginScenarioTrigger(ActionInvocation invocation)
		{
			if (moveBeginScenarioTriggers == null)
			{
				// The scenario supplies the stack directly and it is stored as is; later calls pop
				// from it until it is empty.
				moveBeginScenarioTriggers = GameModelAccessors.Model.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnMoveBegin, false);
			}
			return HandleScenarioTrigger(moveBeginScenarioTriggers, invocation);
		}

		private bool HandleMoveEndScenarioTrigger(ActionInvocation invocation)
		{
			if (moveEndScenarioTriggers == null)
			{
				moveEndScenarioTriggers = GameModelAccessors.Model.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnMoveEnd, false);
			}
			return HandleScenarioTrigger(moveEndScenarioTriggers, invocation);
		}

		private bool HandleDisplacementBeginScenarioTrigger(ActionInvocation invocation)
		{
			if (moveBeginScenarioTriggers == null)
			{
				moveBeginScenarioTriggers = GameModelAccessors.Model.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnDisplacementBegin, false);
			}
			return HandleScenarioTrigger(moveBeginScenarioTriggers, invocation);
		}

		private bool HandleDisplacementEndScenarioTrigger(ActionInvocation invocation)
		{
			if (moveEndScenarioTriggers == null)
			{
				moveEndScenarioTriggers = GameModelAccessors.Model.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnDisplacementEnd, false);
			}
			return HandleScenarioTrigger(moveEndScenarioTriggers, invocation);
		}

		/// <summary>
		/// Invokes one trigger per call. When the stack is empty and the loggers were lowered,
		/// their levels are restored before the phase reports done.
		/// </summary>
		private bool HandleScenarioTrigger(Stack<ScenarioTrigger> stack, ActionInvocation invocation)
		{
			if (stack.Count > 0)
			{
				ScenarioTrigger e = stack.Pop();
				invocation.Invoke(e);
				return true;
			}
			if (didQuiet)
			{
				RestoreNoisyLogs();
			}
			return false;
		}
	}
}
