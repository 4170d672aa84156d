/*
 * Runs one army's start-of-turn upkeep as a staged action: a victory-point check, then mana
 * gathering with any mana-gained triggers, then aging, tick and region-remain status effect
 * events, and finally marking all modifications dirty. The `stage` field is the shared state that
 * routes control. Coroutine pauses go out through ai.Yield and come back through Resume, which
 * advances via NextStage. Invoked child actions come back through Continue, which keeps draining
 * the current stage's queue. Start must run first, since it resolves the model and current army
 * that every later step reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ActionEngine;
using UnityEngine;
using Action = ActionEngine.Action;

namespace GolemArcana
{
	[Serializable]
	[ActionExposed]
	[ActionCapture (
		Note = "Ends the turn and does any upkeep",
		Category = "Verb"
	)]
	public class PerformUpkeep : Action
	{
		/// <summary>
		/// When true, mana gathering, the AP penalty, golem statistic floaties and the two-second
		/// pauses are skipped; victory checks and status effect events still run.
		/// </summary>
		public bool skipBeginTurn = false;

		[NonSerialized]
		private GameModel gameModel = null;
		private Army currentArmy = null;
		/// <summary>
		/// Cursor into the child actions built by OnEffects; HandleNextAction advances it and
		/// resets it to 0 once both the children and the region-remain pairs are used up.
		/// </summary>
		private int currentChild;
		/// <summary>
		/// Set by the victory-check callback; it decides whether NextStage inserts the two-second
		/// VICTORY_POINTS_END pause before mana.
		/// </summary>
		private bool showedFloatieVP = false;
		private bool showedFloatieEffects = false;
		/// <summary>
		/// Read only as a condition for the pause after the mana triggers; Start resets it to
		/// false.
		/// </summary>
		private bool gainedSomeMana = false;
		/// <summary>
		/// Pairs of a golem and a world-army effect collected in OnEffects, consumed front to back
		/// by GetNextGolemRemain after all children have run.
		/// </summary>
		private List<KeyValuePair<Golem,StatusEffect>> golemRegionRemain = new List<KeyValuePair<Golem,StatusEffect>>();
		/// <summary>
		/// Filled in OnMana only when mana was gathered; each HandleNextManaAction call pops one
		/// trigger.
		/// </summary>
		private Stack<ScenarioTrigger> beginTurnManaGainTriggers = new Stack<ScenarioTrigger>();

		private Stage stage = Stage.NONE;

		/// <summary>
		/// Stages run in declared order, except VICTORY_POINTS_END, which is entered only when a
		/// victory floatie was shown.
		/// </summary>
		public enum Stage { NONE, VICTORY_POINTS, VICTORY_POINTS_END, MANA, EFFECTS }

		public PerformUpkeep ()
		{
		}

		public void EndTurnParamData()
		{
		}

		public override System.Type ResultType
		{
			get { return typeof(void); }
		}

		public override void Start(ActionInvocation ai)
		{
			// Clears the children from a previous run, since OnEffects appends to them with
			// AddChild.
			RemoveAllChildren();

			showedFloatieVP = false;
			showedFloatieEffects = false;
			gainedSomeMana = false;
			stage = Stage.NONE;

			gameModel = GameModelAccessors.Model;
            
			currentArmy = gameModel.GetArmy(gameModel.CurrentArmy);
			if (currentArmy == null)
			{
				log.Error(name + " Cannot find CurrentArmy");
				// Ends the action with false without entering any stage.
				ai.Return(false);
				return;
			}
			log.Info("Performing Upkeep Action for army: " + currentArmy.ArmyName);

			name = string.Format(
				"PerformUpkeep Army:{0}, Player{1}(@{2})",
				currentArmy.ArmyName, 
				currentArmy.playerId,
				currentArmy.PlayerNumber
			);
			
			NextStage(ai);

		}

		public override void Continue(ActionInvocation ai, object result)
		{

			// Invoked child actions report back here; only MANA and EFFECTS have queues left to
			// drain, and any other stage ends the action with true.
			switch(stage)
			{
			case Stage.MANA:
				HandleNextManaAction(ai);
				break;
			case Stage.EFFECTS:
				HandleNextAction(ai);
				break;
			default:
				ai.Return(true);
				break;
			}
		}

		private void HandleNextManaAction(ActionInvocation ai)
		{
			Action nextAction;

			// Triggers run one at a time: each Invoke returns through Continue, which calls back
			// here until the stack is empty.
			if (beginTurnManaGainTriggers.Count > 0)
			{
				nextAction = beginTurnManaGainTriggers.Pop();
			}
			else
			{
				// The pause after the last trigger applies only to a non-world army on a normal
				// turn with gainedSomeMana set; after the pause, Resume moves on to effects.
				if (!skipBeginTurn
				    && currentArmy != gameModel.WorldArmy
				    && gainedSomeMana)
				{
					ai.Yield(gameModel.StartCoroutine(gameModel.WaitForSeconds(2f)));	
				}
				else
				{
					NextStage(ai);
				}
				return;
			}

			ai.Invoke(nextAction);	
		}

		private void HandleNextAction(ActionInvocation ai)
		{
			Action nextAction;

			// Children run first, in the order OnEffects added them; only then are the
			// region-remain pairs drained.
			if (currentChild >= ChildCount)
			{
				nextAction = GetNextGolemRemain();
				if (nextAction == null)
				{
					// Reset so that a later pass starts again from the first child.
					currentChild = 0;
					ShowFloatieEffects();

					// Pausing two seconds keeps the floaties visible before Resume reaches OnEnd;
					// if no floatie callback has set the flag by this check, the action ends at
					// once.
					if (!skipBeginTurn
					    && currentArmy != gameModel.WorldArmy
					    && showedFloatieEffects)
					{
						ai.Yield(gameModel.StartCoroutine(gameModel.WaitForSeconds(2f)));	
					}
					else
					{
						NextStage(ai);
					}
					return;
				}
			}
			else
			{
				nextAction = children[currentChild++];
			}

			ai.Invoke(nextAction);	
		}

		private Action GetNextGolemRemain()
		{
			// Returns null once the list is empty, which HandleNextAction treats as the end of the
			// effects stage.
			StatusEffect remainEffect = null;
			if (golemRegionRemain.Count > 0)
			{
				KeyValuePair<Golem, StatusEffect> kvp = golemRegionRemain[0];
				golemRegionRemain.RemoveAt(0);
				remainEffect = kvp.Value;
				// Binds the effect's OnRemain event to the golem standing in its region, so an
				// effect paired with several golems runs once per golem.
				remainEffect.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnRemain, kvp.Key);
			}
			return remainEffect;
		}

		/// <summary>
		/// Each ai.Yield in this class comes back here, and the stage set before the yield picks
		/// the next step.
		/// </summary>
		public override void Resume(ActionInvocation ai)
		{
			NextStage(ai);
		}

		private void NextStage(ActionInvocation ai)
		{
			switch (stage)
			{
			case Stage.NONE:
				OnVictoryPoints(ai);
				break;
			case Stage.VICTORY_POINTS:
				// Example: the victory callback set showedFloatieVP, so a two-second pause runs
				// before mana; without it, mana starts directly.
				if (showedFloatieVP)
					OnVictoryPointsEnd(ai);
				else
					OnMana(ai);
				break;
			case Stage.VICTORY_POINTS_END:
				OnMana(ai);
				break;
			case Stage.MANA:
				OnEffects(ai);
				break;
			case Stage.EFFECTS:
				OnEnd(ai);
				break;
			}
		}

		private void OnVictoryPoints(ActionInvocation ai)
		{
			stage = Stage.VICTORY_POINTS;
			// The callback passed to CheckVictoryConditions only sets showedFloatieVP; the
			// coroutine's completion resumes the action.
			ai.Yield (
				gameModel.StartCoroutine (
					gameModel.CheckVictoryConditions (
						currentArmy,
						delegate
						{
							showedFloatieVP = true;
						}
					)
				)
			);
		}
		
		private void OnVictoryPointsEnd(ActionInvocation ai)
		{
			stage = Stage.VICTORY_POINTS_END;
			ai.Yield(gameModel.StartCoroutine(gameModel.WaitForSeconds(2f)));	
		}

		private void OnMana(ActionInvocation ai)
		{
			stage = Stage.MANA;

			// Mana gains and the AP penalty are skipped on a skipped turn, but
			// HandleNextManaAction still runs so the stage advances.
			if (!skipBeginTurn)
			{
				bool manaBase = currentArmy.GatherBaseMana(gameModel);
				bool manaControl = currentArmy.GatherManaFromControlledRegions(gameModel);

				// OnManaGained triggers are fetched only if base or region mana was actually
				// gathered, so a turn without gain fires none.
				if (manaBase || manaControl)
				{
                    beginTurnManaGainTriggers = gameModel.activeScenario.GetTriggersForEvent(StatusEffectEvent.StatusEffectEvent_OnManaGained, false);
				}
                
                currentArmy.ApplyAPPenalty();
            }
            
			HandleNextManaAction(ai);
		}

		private void OnEffects(ActionInvocation ai)
		{
			stage = Stage.EFFECTS;

			StatusEffect se = null;

			// Each source list is copied before filtering, so RemoveAll leaves the army's own
			// collection untouched; the Contains check keeps only effects the army still holds.
			List<StatusEffect> se_OnCreatorTurn = new List<StatusEffect>(currentArmy.CreatedStatusEffects);
			se_OnCreatorTurn.RemoveAll(x => x.AgesOnTurn != StatusEffectAges.StatusEffectAges_OnCreatorTurn);
			
			for(int i = 0; i < se_OnCreatorTurn.Count; ++i)
			{
				se = se_OnCreatorTurn[i];
				if(se != null && currentArmy.CreatedStatusEffects.Contains(se))
				{
					    AddChild(se.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnAge, null));
				}
			}

			List<StatusEffect> se_OnTargetTurn = new List<StatusEffect>(currentArmy.OwnedStatusEffects);
			se_OnTargetTurn.RemoveAll(x => x.AgesOnTurn != StatusEffectAges.StatusEffectAges_OnTargetTurn);
			
			for(int i = 0; i < se_OnTargetTurn.Count; ++i)
			{
				se = se_OnTargetTurn[i];
				if(se != null && currentArmy.OwnedStatusEffects.Contains(se))
				{
				AddChild(
					se.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnAge, null)
				);
				}
			}
			
			// Effects that age on the next matching turn are taken from every effect in the model,
			// but only those created while this army was active are aged.
			List<StatusEffect> se_OnNextMatchingTurn = gameModel.CopyAllStatusEffects();
			se_OnNextMatchingTurn.RemoveAll(x => x.AgesOnTurn != StatusEffectAges.StatusEffectAges_OnNextMatchingTurn);
			
			for(int i = 0; i < se_OnNextMatchingTurn.Count; ++i)
			{
				se = se_OnNextMatchingTurn[i];
				//Only age effects related to this army
				if (se != null && currentArmy == se.ActiveArmyDuringCreation)
					AddChild(se.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnAge, null));
			}
			
			// World-turn aging happens only during the world army's own upkeep.
			if (gameModel.WorldArmy == currentArmy)
			{
				List<StatusEffect> se_OnWorldTurn = gameModel.CopyAllStatusEffects();
				se_OnWorldTurn.RemoveAll(x => x.AgesOnTurn != StatusEffectAges.StatusEffectAges_OnWorldTurn);
				
				for(int i = 0; i < se_OnWorldTurn.Count; ++i)
				{
					se = se_OnWorldTurn[i];
					if(se != null)
					AddChild(se.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnAge, null));
				}
			}
			
			// Tick events are queued for the effects the army owns, after all the aging events.
			List<StatusEffect> se_OnTick = new List<StatusEffect>(currentArmy.OwnedStatusEffects);
			for(int i = 0; i < se_OnTick.Count; ++i)
			{
				se = se_OnTick[i];
				if(se != null && (currentArmy.OwnedStatusEffects.Contains(se) || !se.HasStatusEvent(StatusEffectEvent.StatusEffectEvent_OnTick)))
				{
					AddChild(se.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnTick, null));
				}
			}
			
			// Remain pairs are only collected here and run after every child; dead golems are
			// skipped, and the effects come from the world army for each golem's current region.
			currentArmy.ForEachGolem (
				delegate (Golem g)
				{
					if (g.Alive)
					{
						List<StatusEffect> list = gameModel.WorldArmy.CopyStatusEffectsWithEventsFor(g.CurrentLocation.PID, StatusEffectEvent.StatusEffectEvent_OnRemain);
						if (list != null)
						{
							for (int i = 0; i < list.Count; i++)
							{
								se = list[i];
								golemRegionRemain.Add(new KeyValuePair<Golem, StatusEffect>(g, se));
							}
						}
					}
				}

			);

			// Modifications are assigned to a StatusEffect variable, so they are queued like
			// effects; only those with an OnTick event are added.
			List<Modification> mods = GameModelAccessors.Model.participant.Mods;
			for (int i = 0; i < mods.Count; i++)
			{
				se = mods[i];
				if (se != null && se.HasStatusEvent (StatusEffectEvent.StatusEffectEvent_OnTick)) 
				{
					AddChild (se.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnTick, null));
				}
			}

			// Restarts the child cursor so draining begins with the first queued event.
			currentChild = 0;
			HandleNextAction(ai);
		}

		private void OnEnd(ActionInvocation ai)
		{
			// Ends upkeep after every stage, returning true.
			Modification.MarkAllModificationsDirty();
			ai.Return(true);
		}

		private void ShowFloatieEffects ()
		{
			if (!skipBeginTurn)
			{
				currentArmy.ForEachGolem (
					delegate (Golem g)
					{
						if (g.Alive)
						{
			 		       g.ShowStatisticFloaties (null, delegate { showedFloatieEffects = true; });
						}
					}
				);
			}
		}
	}
}
