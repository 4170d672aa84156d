/*
 * Turn flow for a networked match: army, unit and region lookups, the end-of-turn handshake
 * between host and clients, advancing to the next army, round and phase, per-phase AP and cooldown
 * setup, capture-zone victory points and deciding the end-game result. An end turn starts at
 * HandshakeEndTurnStart, which runs EndTurnAsync. That coroutine fires scenario triggers and
 * upkeep, picks the next active army, checks victory and then reports HandshakeEndTurnDone. The
 * server gathers per-player HandshakeEndTurnPlayer reports in activeHandshake and, once all
 * players are done, sends HandshakeEndTurnFinish, which updates the UI. The shared state is
 * CurrentArmy, CurrentArmyOrder, CurrentPhase, CurrentRound and the cached endGameResult.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using UnityEngine;

using ZENVORIA;
using ZENVORIA.Logging;
using ActionEngine;
using GolemArcana;
using Localize;

public partial class GameModel : MonoBehaviour
{
	/// <summary>
	/// Linear scan for the first army whose GUID matches, skipping null slots; returns null when
	/// none match. The other two overloads below scan the same way, keyed on playerId and
	/// PlayerNumber.
	/// </summary>
	public Army GetArmy( int uid )
	{
		for ( int a = 0, aEnd = armies.Count; a < aEnd; a++ )
		{ 
			if ( armies[a] != null && armies[a].GUID == uid )
			{ 
				return armies[a]; 
			}
		}
		return null;
	}
	public Army GetArmy( string playerID )
	{
		for ( int a = 0, aEnd = armies.Count; a < aEnd; a++ )
		{ 
			if ( armies[a] != null && armies[a].playerId == playerID )
			{ 
				return armies[a]; 
			}
		}
		return null;
	}
	public Army GetArmyByIndex( int armyIndex )
	{
		for ( int a = 0, aEnd = armies.Count; a < aEnd; a++ )
		{ 
			if ( armies[a] != null && armies[a].PlayerNumber == armyIndex )
			{ 
				return armies[a]; 
			}
		}
		return null;
	}
	/// <summary>
	/// Every army except the world army and the participant's army, whatever its battle state. The
	/// capacity is presized to the full list.
	/// </summary>
	public List<Army> GetPlayerArmies()
	{
		List<Army> playerArmies = new List<Army>( armies.Count );
		for ( int a = 0, aEnd = armies.Count; a < aEnd; a++ )
		{ 
			Army army = armies[a];
			if ( army == worldArmy || army == participant.Army )
			{
				continue;
			}
			playerArmies.Add( army );
		}
		return playerArmies;
	}

	/// <summary>
	/// Same filter as GetPlayerArmies, further limited to armies that are Active or NotStarted.
	/// EndTurnAsync and CheckForEndGameSolution use it to tell whether the game can still go on.
	/// </summary>
	public List<Army> GetRemainingArmies()
	{
		List<Army> remainingArmies = new List<Army>( armies.Count );
		for ( int a = 0, aEnd = armies.Count; a < aEnd; a++ )
		{ 
			Army army = armies[a];
			if ( army == worldArmy || army == participant.Army ) 
			{
				continue;
			}
			if ( army.BattleState == Army.ArmyBattleState.ArmyBattleState_Active 
				|| army.BattleState == Army.ArmyBattleState.ArmyBattleState_NotStarted )
			{
				remainingArmies.Add( army );
			}
		}
		return remainingArmies;
	}

	/// <summary>
	/// Dictionary lookup. TryGetValue leaves result null on a miss, so unknown uids return null
	/// rather than throwing; the AncientOne and Relic getters below work the same way.
	/// </summary>
	public Knight GetKnight( int uid )
	{ 
		Knight result = null; 
		this.allKnights.TryGetValue( uid, out result ); 
		return result; 
	}

	public AncientOne GetAncientOne( int uid ) 
	{ 
		AncientOne result = null; 
		this.allAncientOnes.TryGetValue( uid, out result ); 
		return result; 
	}

	public Relic GetRelic( int uid )
	{ 
		Relic result = null; 
		this.allRelics.TryGetValue( uid, out result ); 
		return result; 
	}

	/// <summary>
	/// Looks the uid up among all golems and returns it only if that golem is a Construct. A
	/// non-Construct golem with that uid yields null.
	/// </summary>
	public Construct GetConstruct( int uid ) 
	{ 
		Golem golem=null; 
		this.allGolems.TryGetValue( uid, out golem ); 
		return ( golem as Construct); 
	}

	public Region GetRegionByPID( int pid )
	{
		return this.activeMap.GetRegionByPID( pid );
	}
	public Region GetRegionByOID( int oid )
	{
		return this.activeMap.GetRegionByOID( oid );
	}

	public Region GetRegion( int xCoord, int zCoord, bool convertToLocal = false )
	{
		return this.activeMap.GetRegion( xCoord, zCoord, convertToLocal );
	}

	/// <summary>
	/// Tries each lookup in a fixed order: golem, knight, ancient one, region by PID, relic,
	/// construct. The first non-null hit wins, so if one uid exists in several tables the earlier
	/// kind is returned. Null if no table has it.
	/// </summary>
	public ICombatParticipant GetCombatParticipant( int uid )
	{
		{
			Golem tempGolem = this.GetGolem( uid );
			if ( tempGolem != null )
			{
				return tempGolem;
			}	
		}
		{
			Knight tempKnight = this.GetKnight( uid );
			if ( tempKnight != null )
			{
				return tempKnight;
			}	
		}
		{			
			AncientOne tempAncientOne = this.GetAncientOne( uid );
			if ( tempAncientOne != null )
			{
				return tempAncientOne;
			}
		}
		{
			Region tempRegion = this.GetRegionByPID( uid );
			if ( tempRegion != null )
			{
				return tempRegion;
			}
		}
		{
			Relic tempRelic = this.GetRelic( uid );
			if ( tempRelic != null )
			{
				return tempRelic;
			}
		}
		{
			Construct tempConstruct = this.GetConstruct( uid );
			if ( tempConstruct != null )
			{
				return tempConstruct;
			} 
		}
		return null;
	}
	
	/// <summary>
	/// Gathers every army's OwnedStatusEffects into one new list. The list is new, but it holds the
	/// same effect objects.
	/// </summary>
	public List<StatusEffect> CopyAllStatusEffects()
	{
		List<StatusEffect> sfx = new List<StatusEffect>();
		for ( int a = 0, aEnd = this.armies.Count; a < aEnd; a++ )
		{
			sfx.AddRange( this.armies[a].OwnedStatusEffects );
		}
		return sfx;
	}
	
	/// <summary>
	/// First step of the end-turn handshake. Only a call stamped with the host player's id acts. It
	/// resets the handshake, hides the HUD and starts EndTurnAsync, and the server then relays it,
	/// buffered, to the other peers. A call from anyone else is sent on to the server stamped with
	/// the host player's id.
	/// </summary>
	[RPC]
	public void HandshakeEndTurnStart( int armyUID, string sendingPlayer )
	{
		log.Debug("HandshakeEndTurnStart from sendingPlayer " + sendingPlayer + ", armyUID " + armyUID);

		if ( sendingPlayer == ServerManager.hostPlayer) 
		{
			activeHandshake.Initialize();
			GameRoot gr = GetGameRootHelper.GetGameRoot(LazySingletonBehavior<UIManager>.Instance.Root);
			gr.GetHudScreenBranch().HUDModule.Hidden = true;
			StartCoroutine(EndTurnAsync(armyUID));

			if ( Network.isServer ) 
			{
				thisNetworkView.RPC("HandshakeEndTurnStart", RPCMode.OthersBuffered, armyUID, Network.player.guid);
			}
		} 
		else 
		{
			thisNetworkView.RPC("HandshakeEndTurnStart", RPCMode.Server, armyUID, ServerManager.hostPlayer);
		}
	}

	/// <summary>
	/// Reports that this peer finished EndTurnAsync. hasSentDone limits each peer to one report per
	/// handshake. A client forwards its report to the server, while the server records a player
	/// directly through HandshakeEndTurnPlayer.
	/// </summary>
	[RPC]
	public void HandshakeEndTurnDone(string sendingPlayer)
	{
		log.Debug("HandshakeEndTurnDone from sendingPlayer " + sendingPlayer);
		
		if ( sendingPlayer == ServerManager.hostPlayer) 
		{
			if ( Network.isServer ) 
			{
				if ( !activeHandshake.hasSentDone ) 
				{
					activeHandshake.hasSentDone = true;
					HandshakeEndTurnPlayer(sendingPlayer, Network.player.guid);	
				}
				else
				{
					log.Debug("HandshakeEndTurnDone already sent as host");
				}
			}
		} 
		else 
		{
			if ( Network.isServer ) 
			{
				HandshakeEndTurnPlayer(sendingPlayer, Network.player.guid);
			}
			else if ( !activeHandshake.hasSentDone ) 
			{
				activeHandshake.hasSentDone = true;
				log.Debug("HandshakeEndTurnDone sending to hostPlayer " + ServerManager.hostPlayer + " as sendingPlayer " +  sendingPlayer);
				thisNetworkView.RPC("HandshakeEndTurnDone", RPCMode.Server, sendingPlayer );
			}
			else
			{
				log.Debug("HandshakeEndTurnDone already sent to host");
			}
		}
	}

	/// <summary>
	/// Marks donePlayer as done. Names not already keyed in donePlayers are ignored. On the server
	/// the mark is relayed to the others, and once AllPlayersDone is true, HandshakeEndTurnFinish
	/// runs; hasSentFinish makes sure that happens only once.
	/// </summary>
	[RPC]
	public void HandshakeEndTurnPlayer(string donePlayer, string sendingPlayer)
	{
		log.Debug("HandshakeEndTurnPlayer of donePlayer " + donePlayer + " from sendingPlayer " + sendingPlayer);
		
		if ( sendingPlayer == ServerManager.hostPlayer) 
		{
			if ( activeHandshake.donePlayers.ContainsKey(donePlayer) ) 
			{
				activeHandshake.donePlayers[donePlayer] = true;
			}
			
			if ( Network.isServer ) 
			{
				thisNetworkView.RPC("HandshakeEndTurnPlayer", RPCMode.OthersBuffered, donePlayer, Network.player.guid);
				
				if ( !activeHandshake.hasSentFinish ) 
				{
					if ( activeHandshake.AllPlayersDone ) 
					{
						activeHandshake.hasSentFinish = true;
						HandshakeEndTurnFinish (Network.player.guid);
					}
				}
				else
				{
					log.Debug("HandshakeEndTurnPlayer already sent HandshakeEndTurnFinish");
				}
			}
		} 
		else 
		{
			thisNetworkView.RPC("HandshakeEndTurnPlayer", RPCMode.Server, donePlayer, ServerManager.hostPlayer);
		}
	}

	/// <summary>
	/// Closes the handshake, asks every peer to refresh the overview UI and shows the HUD again.
	/// When the turn has passed to the world army, the server starts the next end turn straight
	/// away, so the world army's turn moves on without input.
	/// </summary>
	[RPC]
	public void HandshakeEndTurnFinish(string sendingPlayer)
	{
		if ( sendingPlayer == ServerManager.hostPlayer) 
		{
			log.Debug("HandshakeEndTurnFinish from sendingPlayer " + sendingPlayer);
			activeHandshake.Resolve( true );
			thisNetworkView.RPC( "ChangePhaseUI", RPCMode.All, ServerManager.hostPlayer);
	        GameRoot gr = GetGameRootHelper.GetGameRoot(LazySingletonBehavior<UIManager>.Instance.Root);
	        gr.GetHudScreenBranch().HUDModule.Hidden = false;

			if ( Network.isServer ) 
			{
				thisNetworkView.RPC("HandshakeEndTurnFinish", RPCMode.OthersBuffered, Network.player.guid);

				if ( CurrentArmy == this.WorldArmy.GUID ) 
				{
					HandshakeEndTurnStart(CurrentArmy, Network.player.guid);
				}
			} 
		} 
		else 
		{
			thisNetworkView.RPC("HandshakeEndTurnFinish", RPCMode.Server, ServerManager.hostPlayer);
		}
	}

	/// <summary>
	/// Shows the overview only when the current active army is not local to this machine. A local
	/// army is one whose playerId is this player's guid or is recognised by
	/// ServerManager.IsLocalPlayerID.
	/// </summary>
	[RPC]
	public void ChangePhaseUI(string sendingPlayer)
	{
		bool	hideOverview = true;
		// The count starts at 1 and the world army is skipped. If the world army is in the list,
		// the count equals armies.Count only when every other army is local, e.g. world plus two
		// local armies gives 1 + 2 = 3, and then the overview state is left untouched.
		int		localArmyCount = 1;
		for ( int a = 0, aEnd = armies.Count; a < aEnd; a++ )
		{
			Army army = armies[a];
			if ( army == worldArmy )
			{
				continue;
			}
			if ( army == CurrentActiveArmy )
			{
				if ( ( army.playerId == Network.player.guid || ServerManager.IsLocalPlayerID(army.playerId) ) ) 
				{
					hideOverview = false;
				}	
			}
			if ( army.playerId == Network.player.guid || ServerManager.IsLocalPlayerID(army.playerId) )
			{
				localArmyCount++;
			}
		}

		if ( localArmyCount == armies.Count )
		{
			return;
		}
		
		GameRoot gr = GetGameRootHelper.GetGameRoot(LazySingletonBehavior<UIManager>.Instance.Root);
		HUDBranch hb = gr.GetHudScreenBranch();
		
		if (hideOverview) 
		{
			hb.gameSuperViewModule.SetOverviewState(OverViewState.ON);
		} 
		else 
		{
			hb.gameSuperViewModule.SetOverviewState(OverViewState.OFF);
		}
	}

	/// <summary>
	/// Ends armyUID's turn only if it is the current army; otherwise it just logs. In both cases it
	/// checks victory, may autosave and reports HandshakeEndTurnDone, so the handshake can always
	/// complete.
	/// </summary>
	private IEnumerator	EndTurnAsync( int armyUID )
	{
		bool forceWinner = false;
		if ( CurrentArmy == armyUID )
		{
			Army previousArmy = GetArmy(armyUID);
			
			// Trigger stacks are popped, so triggers run in the reverse order they were pushed.
			// Each invocation is awaited before the next one starts.
			Stack<ScenarioTrigger> endTurnTriggers = activeScenario.GetTriggersForEvent( StatusEffectEvent.StatusEffectEvent_OnTurnEnd );
			while ( endTurnTriggers.Count > 0 )
			{
				ScenarioTrigger trigger = endTurnTriggers.Pop();
				ActionInvocation endTurnInvocation = new ActionInvocation( environment, trigger );
				yield return endTurnInvocation.Run ();
			}

			if ( previousArmy != null )
			{
				previousArmy.EndTurn( this );
			
				// Mana-gain triggers fire only for a non-world army that ends its turn with AP
				// left over.
				if ( previousArmy != worldArmy &&  previousArmy.CurrentAP > 0 ) 
				{
					Stack<ScenarioTrigger> manaGainTriggers = activeScenario.GetTriggersForEvent( StatusEffectEvent.StatusEffectEvent_OnManaGained );
					while ( manaGainTriggers.Count > 0 )
					{
						ScenarioTrigger trigger = manaGainTriggers.Pop();
						ActionInvocation manaGainInvocation = new ActionInvocation( environment, trigger );
						yield return manaGainInvocation.Run();
					}
				}
			}

			int examinedArmyCount = 0;
			int numberOfArmies = armyOrder.Count;
			Army nextArmy = null;
			
			int nextArmyIndex = -1;
			// The round is captured before the search below, because the search can move
			// CurrentRound on. The deployment-limit check further down must compare against the
			// round the turn ended in.
			int roundTurnEndedOn = CurrentRound;
			List<Army>	skippedArmies = new List<Army>();
			// Moves forward through armyOrder at most once per entry until an Active or NotStarted
			// army turns up. The continue still runs the increment, and the nextArmy condition
			// then ends the loop. Example: order [5,7,9] at index 2 wraps to 0, moves the phase or
			// round on, and tries army 5. If army 5 is Eliminated it is added to skippedArmies and
			// index 1 (army 7) is tried next.
			for ( ; nextArmy == null && examinedArmyCount < numberOfArmies; examinedArmyCount++ )
			{
				if ( CurrentArmyOrder + 1 >= armyOrder.Count )
				{
					CurrentArmyOrder = 0;
					// When CalculateNumberOfPhases has set NumberOfPhasesInRound to 1, every wrap
					// of the army order starts a new round. Each wrap also resets AP and fires the
					// new-round triggers.
					if ( CurrentPhase + 1 >= NumberOfPhasesInRound )
					{
						CurrentPhase = 0;
						CurrentRound = CurrentRound + 1;
						log.Info("New Round: " + CurrentRound );
					}
					else
					{
						CurrentPhase = CurrentPhase + 1;
					}
					ResetAllArmyAPForPhase( CurrentPhase );	
				
					Stack<ScenarioTrigger> newRoundTriggers = activeScenario.GetTriggersForEvent( StatusEffectEvent.StatusEffectEvent_OnNewRound );
					while ( newRoundTriggers.Count > 0 )
					{
						ScenarioTrigger trigger = newRoundTriggers.Pop();
						ActionInvocation newRoundInvocation = new ActionInvocation( environment, trigger );
						yield return newRoundInvocation.Run();
					}
				}
				else
				{
					CurrentArmyOrder = CurrentArmyOrder + 1;
				}

				int potentialNextArmyIndex = armyOrder[CurrentArmyOrder];
				Army potentialNextArmy = GetArmy(potentialNextArmyIndex);
				if ( potentialNextArmy != null ) 
				{
					if ( potentialNextArmy.BattleState == Army.ArmyBattleState.ArmyBattleState_Active || potentialNextArmy.BattleState == Army.ArmyBattleState.ArmyBattleState_NotStarted ) 
					{
						nextArmyIndex = potentialNextArmyIndex;
						nextArmy = potentialNextArmy;
						continue;
					}
				}

				// Only Eliminated or Withdraw armies get upkeep as skipped armies. Null lookups
				// and any other states are passed over without upkeep.
				if ( potentialNextArmy != null ) 
				{
					if ( potentialNextArmy.BattleState == Army.ArmyBattleState.ArmyBattleState_Eliminated || potentialNextArmy.BattleState == Army.ArmyBattleState.ArmyBattleState_Withdraw ) 
					{
						skippedArmies.Add( potentialNextArmy );
					}
				}
			}
			
			log.Info("NextArmy: " +  CurrentArmyOrder);
			// Stays -1 when no army qualified. In that case nextArmy is null and the win is forced
			// below.
			CurrentArmy = nextArmyIndex;

			if ( previousArmy != null ) 
			{
				previousArmy.PerformUpkeep();
				// The deployment-round hook fires only for real player armies, only when the
				// scenario sets a limit of 0 or more, and only on the turn that ends in exactly
				// that round.
				if ( previousArmy != worldArmy && previousArmy != participant.Army && activeScenario.deploymentRoundLimit >= 0 && roundTurnEndedOn == activeScenario.deploymentRoundLimit  ) {
					previousArmy.OnDeploymentRoundLimitReached();
				}
			}
			// Perform upkeep for players who are not participating
			int storedCurrentArmy = CurrentArmy;
			// CurrentArmy is set to each skipped army while its upkeep invocation runs and is
			// restored afterwards. That way the new current army is unchanged once the loop ends.
			for ( var j = 0; j < skippedArmies.Count; j++  ) 
			{
				skippedArmies[j].PerformPreUpkeep();
				skippedArmies[j].PerformUpkeep();
				CurrentArmy = skippedArmies[j].GUID;

				ActionInvocation invocation = new ActionInvocation( environment, new PerformUpkeep() );
				yield return invocation.Run();				
			}
			CurrentArmy = storedCurrentArmy;

			if ( nextArmy != null ) 
			{
				nextArmy.PerformPreUpkeep();
				
				UIManager ui = LazySingletonBehavior<UIManager>.Instance;
				GameRoot root = ui.Root as GameRoot;
				UpkeepModuleV7 upkeepModule = null;
				// Without a GameRoot the upkeep screen is skipped but upkeep itself still runs.
				// The world army never gets the screen.
				if (root == null)
				{
					log.Error("EndTurnAsync: start next turn - GameRoot is NULL");
				}
				else if ( nextArmy != this.WorldArmy )
				{
					upkeepModule = UpkeepModuleV7.CreateMe();
					root.GetGameScreenBranch().AddChild(upkeepModule);
					upkeepModule.SetData( nextArmy );
					yield return upkeepModule.Yield();
				}
				
				ActionInvocation invocation = null;
				{
					// When the army has a unit, upkeep runs as an ability aimed at that unit, with
					// the OnHitTarget step masked. Its targeting info is pushed only for the
					// length of the run. An army with no units gets a bare PerformUpkeep
					// invocation.
					ICombatParticipant firstUnit = nextArmy.FirstUnit;					if ( firstUnit != null ) 
					{
						Ability upkeepAbility = new Ability( nextArmy.FirstUnit );
						upkeepAbility.AddChild( new PerformUpkeep() );
						upkeepAbility.MaskAbilityEvaluationStep( AbilityEvaluationStep.OnHitTarget );
	
						TargetingInfo targeting = new TargetingInfo( this, upkeepAbility, 0 );
						targeting.SetTarget( firstUnit, true );
						this.PushTargetingInfo( targeting );
						
						invocation = new ActionInvocation( environment, upkeepAbility );
						yield return invocation.Run();
						
						this.RemoveTargetingInfo( targeting );
					}
					else
					{
						invocation = new ActionInvocation( environment, new PerformUpkeep() );
						yield return invocation.Run();
					}
				}
				if ( upkeepModule != null ) 
				{
					upkeepModule.Pool();
				}
				// Turn-begin triggers fire only when a non-world army starts its turn.
				if ( nextArmy != this.WorldArmy )
				{
					Stack<ScenarioTrigger> newTurnTriggers = activeScenario.GetTriggersForEvent( StatusEffectEvent.StatusEffectEvent_OnTurnBegin );
					while ( newTurnTriggers.Count > 0 )
					{
						ScenarioTrigger trigger = newTurnTriggers.Pop();
						ActionInvocation newTurnInvocation = new ActionInvocation( environment, trigger );
						yield return newTurnInvocation.Run();
					}
				}
				
				string previousArmyName = previousArmy != null ? previousArmy.ArmyName : "NULL ARMY";
				// invocation is always assigned on this path, because both upkeep branches above
				// create one. Its final state decides the log level.
				if (invocation.State == ActionInvocation.InvocationState.Complete)
				{
					log.Debug("EndTurn of Army " + previousArmyName + " succeeded");
				}
				else if (invocation.State == ActionInvocation.InvocationState.Error)
				{
					log.Error("EndTurn of Army " + previousArmyName + " failed");
				}
				else
				{
					string error = "EndTurn of Army " + previousArmyName + " ended with unrecognized invocation state: " + invocation.State;
					log.Error(error);
				}
			}
			else
			{
				log.Warn("NULL Army at this point. We should have declared a winner already");
				forceWinner = true;
			}
		}
		else
		{
			log.Warn("Trying to end turn of " + armyUID + " but current army is " + CurrentArmy );
		}

		// A roundLimit of 0 or less means there is no round limit. Otherwise reaching it forces a
		// winner, just as running out of eligible armies does.
		bool roundLimitGameOver =  activeScenario.roundLimit > 0 &&( CurrentRound >= activeScenario.roundLimit );
		yield return StartCoroutine( AttemptOnVictoryEndRoutine(roundLimitGameOver || forceWinner) );

		// Autosaves only when there are no network connections. A filename already in autosaves,
		// or an empty one, is not added again.
		if (SaveManager.AutoSaveEnabled == true && Network.connections.Length == 0)
		{
			log.Info("Autosaving game!");
			string autosave = SaveManager.AutosaveGame(this);
			if (!string.IsNullOrEmpty(autosave) && !this.autosaves.Contains(autosave))
			{
				this.autosaves.Add(autosave);
			}
		}

		HandshakeEndTurnDone(Network.player.guid);
	}
	/// <summary>
	/// Clears ArmyOrderSet before sorting, which leaves the order to be set again by
	/// SortArmiesByAPV.
	/// </summary>
	public void DetermineArmyInitiative()
	{
		ArmyOrderSet = false;
		SortArmiesByAPV();
	}
	public void CalculateNumberOfPhases()
	{
		NumberOfPhasesInRound = 1;
	}

	/// <summary>
	/// Every army gets a phase-0 AP setup. The world army gets base AP and no mana. A player army
	/// gets AP from the first build-point bracket its maxBuildPoints fits into, with values above
	/// the last bracket capped at AP4, and mana from its scenario mana rule.
	/// </summary>
	public void CalculateAPPerPhase()
	{
		for ( int a = 0, aEnd = armies.Count; a < aEnd; a++ )
		{
			Army army = armies[a];
			int initialAP = Constants.PHASE_AP1;
			int cooldown = Constants.PHASE_COOLDOWN1;
			if ( army == worldArmy ) 
			{
				army.SetAPPerPhase( 0, initialAP, 0 );
			}
			else
			{
                int maxBuildPoints = this.activeScenario.GetArmyMakeupRule(army.PlayerNumber).maxBuildPoints;
                if (maxBuildPoints <= Constants.PHASE_SCENARIOBUILDPOINT1)
                {
                    initialAP = Constants.PHASE_AP1;
                }
                else if (maxBuildPoints <= Constants.PHASE_SCENARIOBUILDPOINT2)
                {
                    initialAP = Constants.PHASE_AP2;
                }
                else if (maxBuildPoints <= Constants.PHASE_SCENARIOBUILDPOINT3)
                {
                    initialAP = Constants.PHASE_AP3;
                }
                else if (maxBuildPoints <= Constants.PHASE_SCENARIOBUILDPOINT4)
                {
                    initialAP = Constants.PHASE_AP4;
                }
                else
                {
                    log.Warn(" maxBP " + maxBuildPoints + " above the max defined limit, so leaving it at AP4");
                    initialAP = Constants.PHASE_AP4;
                }
				int startingMana = this.activeScenario.GetArmyManaRule(army.PlayerNumber).baseManaPerTurn;
				army.SetAPPerPhase( 0, initialAP, startingMana );

				// Adds the phase cooldown to every golem movement cooldown and every golem and
				// knight ability cooldown that is above zero, so a cooldown of 0 stays 0. Ability
				// bases are rebuilt from their Current value, not their Base.
				army.ForEachGolem( delegate ( Golem g ) 
				{
					MovementType[] moveTypes = g.GetMovementTypes();
					for ( var i = 0; i < moveTypes.Length; i++ ) 
					{
						int golemCooldown = g.GetMovementCooldownBase(moveTypes[i]);
						if ( golemCooldown > 0 ) 
						{
							golemCooldown += cooldown;
						}
						g.SetMovementCooldownBase( moveTypes[i], golemCooldown );
					}
					for ( int b = 0; b < g.AbilityCount; b++ )
					{
						int abilityCooldown = g.GetAbility( b ).cooldown.Current;
						if ( abilityCooldown > 0 ) 
						{
							abilityCooldown += cooldown;
						}
						g.GetAbility( b ).cooldown.Base = abilityCooldown;
					}
					g.ForEachKnight( delegate( Knight k ) {
						for ( int c = 0; c < k.AbilityCount; c++ )
						{	
							int abilityCooldown = k.GetAbility( c ).cooldown.Current;
							if ( abilityCooldown > 0 ) 
							{
								abilityCooldown += cooldown;
							}
							k.GetAbility( c ).cooldown.Base = abilityCooldown;
						}
					} );
				} );
			}
		}
	}
	
	/// <summary>
	/// Reapplies each army's AP for the phase. EndTurnAsync calls it after moving CurrentPhase
	/// forward.
	/// </summary>
	public void ResetAllArmyAPForPhase( int phase )
	{
		for ( int a = 0, aEnd = armies.Count; a < aEnd; a++ )
		{
			Army army = armies[a];
			army.SetAPFromPhase( CurrentPhase );
		}
	}

	/// <summary>
	/// Victory conditions here are only king-of-the-hill scoring. This routine just awaits that one
	/// check.
	/// </summary>
	public IEnumerator	CheckVictoryConditions( Army evaluatingArmy = null, ShowedFloaties showedFloaties = null )
	{
		yield return StartCoroutine( CheckKingOfTheHillConditions(evaluatingArmy, showedFloaties) );
	}

	/// <summary>
	/// Scores capture locations for a single army. With no evaluatingArmy it ends at once.
	/// showedFloaties is invoked once at the end if any VP floatie was shown.
	/// </summary>
	public IEnumerator	CheckKingOfTheHillConditions( Army evaluatingArmy = null, ShowedFloaties showedFloaties = null )
	{
        log.Warn("CheckKingOfTheHillConditions");
		if ( evaluatingArmy == null ) 
		{
			yield break;
		}
		string resultString = string.Empty;
		List<Army> contestingArmies = new List<Army>();
		List<Region> contestingRegions = new List<Region>();

		// find region that has the a controlling army
		bool hasShowedFloaties = false;
		for( int regionIndex = 0; regionIndex < AllCaptureLocations.Count; regionIndex ++)
		{
			Region region = AllCaptureLocations[regionIndex];
			if (region != null)
			{
				Army occupyingArmy = region.GetControllingArmy();
				// Only regions controlled by evaluatingArmy are kept. If that army's region is not
				// a capture zone for it, a null entry is stored, which the scoring loop below
				// skips.
				if (occupyingArmy != evaluatingArmy) 
				{
					continue;
				}
				if (occupyingArmy != null) // occupyingArmy is in control but might not be in the Capture Zone
				{
					if ( !region.IsCaptureZoneForArmy( occupyingArmy.PlayerNumber ) )
					{
						occupyingArmy = null;
					}
				}

				contestingArmies.Add(occupyingArmy);
				contestingRegions.Add(region);

				string armyName = "No Army";
				if ( occupyingArmy != null ) {
					armyName = occupyingArmy.ArmyName;
				}
				resultString += string.Format("{0} controls {1}\n", armyName, region.Name);
			}
		}
		for ( int regionIndex = 0; regionIndex < contestingArmies.Count; regionIndex++ ) 
		{
			Army army = contestingArmies[regionIndex];
			if (army == null) {
				continue;
			}
			Region region = contestingRegions[regionIndex];
			CaptureZone captureData = region.CaptureData;
			CaptureRule captureRule = captureData.GetCaptureRuleForArmy( army.PlayerNumber );
			string message = Strings.T("Control Region: {0}", region.Name);
			int vpGained = 0;
			// Class-based scoring adds the capture rule's VP for each non-Construct golem in the
			// region, showing a floatie and effect per golem that scores. Otherwise the rule's
			// flat generalVP is awarded and shown once on the army's largest golem there.
			if ( captureRule.UsesClassVP ) 
			{
				for ( int golemIndex = 0; golemIndex < region.occupyingGolems.Length; golemIndex++ )
				{
					Golem golem = region.occupyingGolems[golemIndex];
					if ( golem == null ) 
					{
						continue;
					}
					if ( golem is Construct )
					{
						continue;
					}
					int vp = captureRule.GetVPForGolemClass( golem.golemClass );
					vpGained += vp;
					if ( vp > 0 ) 
					{
						golem.GameRep.ShowFloatie( Strings.T("{0} VP", vp), Constants.WHITE_COLOR );
                        hasShowedFloaties = true;
                        GameObject vfx = (GameObject)Instantiate(Resources.Load("VFX/grid_fx_victorypoint", typeof(GameObject)));
                        vfx.transform.parent = golem.CurrentLocation.GameRep.thisTransform;
                        vfx.transform.position = golem.CurrentLocation.GameRep.worldPos;
                        vfx.transform.localScale = Vector3.one;
					}
				}
				army.ModifyVictoryPoints( vpGained, message );
			}
			else
			{
				vpGained = captureRule.generalVP;
				army.ModifyVictoryPoints( vpGained, message );

				Golem largestGolem = region.GetLargestGolem( army );
				if ( largestGolem != null && vpGained > 0 ) {
					largestGolem.GameRep.ShowFloatie( Strings.T("{0} VP", vpGained), Constants.WHITE_COLOR );
                    hasShowedFloaties = true;
                    GameObject vfx = (GameObject)Instantiate(Resources.Load("VFX/grid_fx_victorypoint", typeof(GameObject)));
                    vfx.transform.parent = largestGolem.CurrentLocation.GameRep.thisTransform;
                    vfx.transform.position = largestGolem.CurrentLocation.GameRep.worldPos;
                    vfx.transform.localScale = Vector3.one;
				}
			}

			log.Info("Multiple Capture Locations, " + army.ArmyName +" Victory Points: "+army.VictoryPoints);
			resultString += string.Format("{0} has {1} out of {2} Victory Points\n", army.ArmyName, army.VictoryPoints, activeScenario.GetVictoryPointLimit( army ));

			// VP-gained triggers run once per scoring region, even when that region awarded 0 VP.
			Stack<ScenarioTrigger> VPTriggers = activeScenario.GetTriggersForEvent( StatusEffectEvent.StatusEffectEvent_OnVictoryPointsGained );
			while ( VPTriggers.Count > 0 )
			{
				ScenarioTrigger trigger = VPTriggers.Pop();
				ActionInvocation vpInvocation = new ActionInvocation( environment, trigger );
				yield return vpInvocation.Run();
			}
		}
        if (hasShowedFloaties && showedFloaties != null)
        {
            showedFloaties();
        }
	}

	/// <summary>
	/// Works out the end-game result and, if it is valid, runs the victory routine to completion. A
	/// forced call that still yields no valid result is logged as an error.
	/// </summary>
	public IEnumerator AttemptOnVictoryEndRoutine( bool forceWinner )
	{
		this.CheckForEndGameSolution(forceWinner);
		if ( endGameResult.Valid ) 
		{
			log.Debug("Someone has won the scenario!");
			yield return StartCoroutine( OnVictoryEndRoutine(endGameResult) );
		}
		else if (forceWinner)
		{
			log.Error( "force winner set to true yet on victory end routine not triggered" );
		}
	}	

	public bool HasValidEndGameSolution()
	{
		CheckForEndGameSolution(false);
		return endGameResult.Valid;
	}

	/// <summary>
	/// The result is computed once: when endGameResult is already valid, nothing changes. A lone
	/// remaining army is marked last-standing before scoring.
	/// </summary>
	private void CheckForEndGameSolution( bool forceVictoryCondition )
	{
		if ( endGameResult.Valid ) 
		{
			log.Info( "Already Generated and End Game Result. Here it is." );
			return;
		}
		List<Army> remainingArmies = GetRemainingArmies();
		if ( remainingArmies.Count == 1 ) 
		{
			remainingArmies[0].SetAsLastArmyStanding();
		}
		List<Army> playerArmies = GetPlayerArmies();

		if (forceVictoryCondition)
		{
			List<Army> drawArmies = new List<Army>();

			// The forced path takes the top VP among the remaining armies, and every army at that
			// value shares it. Example: VPs 4, 7, 7 give a draw between the two 7s, while 4, 7
			// gives a victory for the 7. An empty remaining list leaves drawArmies empty and ends
			// in a total draw.
			int vpMax = int.MinValue;
			for (int i = 0; i < remainingArmies.Count; i++)
			{
				Army nextArmy = remainingArmies[i];
				if(nextArmy.VictoryPoints >= vpMax)
				{
					vpMax = nextArmy.VictoryPoints;
				}
			}
			for (int i = 0; i < remainingArmies.Count; i++)
			{
				Army nextArmy = remainingArmies[i];
				if (nextArmy.VictoryPoints == vpMax)
				{
					drawArmies.Add(nextArmy);
				}
			}

			if (drawArmies.Count == 0)
			{
				endGameResult.InitTotalDraw(playerArmies);
			}
			else if (drawArmies.Count == 1)
			{
				endGameResult.InitVictory(playerArmies, null, drawArmies[0]);
			}
			else
			{
				endGameResult.InitDraw(playerArmies, drawArmies);
			}
		}
		else
		{
			List<Army> victoryArmies = new List<Army>();
			for ( int a = 0, aEnd = playerArmies.Count; a < aEnd; a++ )
			{
				Army army = playerArmies[a];
				// Without forcing, the winners are Active player armies that have reached their
				// scenario VP limit. One such army is a victory and several are a draw.
				if ( army.VictoryPoints >= activeScenario.GetVictoryPointLimit( army ) && army.BattleState == Army.ArmyBattleState.ArmyBattleState_Active) 
				{
					victoryArmies.Add( army );
				}
			}
			
			if ( victoryArmies.Count == 0 )
			{
				// Get the current winner and perform an absolute victory win...
				if ( GetRemainingArmies().Count <= 1 )
				{
					this.CheckForEndGameSolution(true);
				}	
			}
			else if ( victoryArmies.Count == 1 ) 
			{
				endGameResult.InitVictory( playerArmies, victoryArmies[0], null );
			}
			else
			{
				endGameResult.InitDraw( playerArmies, victoryArmies );
			}
		}
	}

	/// <summary>
	/// Sets each army's GameRanking from its place in the result: absolute victory 4, victory 3,
	/// draw 2, loss 1, concede 0. It then awaits the game-end triggers before broadcasting that the
	/// game is complete.
	/// </summary>
	private IEnumerator OnVictoryEndRoutine( EndGameResult endGameResult )
	{
		log.Warn( "END GAME RESULT FOUND! " + endGameResult.ToString());
		if (endGameResult.AbsoluteVictoryArmy != null)
		{
			endGameResult.AbsoluteVictoryArmy.GameRanking = 4;
		}
		if (endGameResult.VictoryArmy != null)
		{
			endGameResult.VictoryArmy.GameRanking = 3;
		}

		for ( int i = 0, iEnd = endGameResult.DrawArmies.Count; i < iEnd; i++ )
		{
			endGameResult.DrawArmies[i].GameRanking = 2;
		}
		
		for ( int i = 0, iEnd = endGameResult.LoseArmies.Count; i < iEnd; i++ )
		{
			endGameResult.LoseArmies[i].GameRanking = 1;
		}

		for ( int i = 0, iEnd = endGameResult.ConcedeArmies.Count; i < iEnd; i++ )
		{
			endGameResult.ConcedeArmies[i].GameRanking = 0;
		}

		Stack<ScenarioTrigger> gameEndTriggers = activeScenario.GetTriggersForEvent( StatusEffectEvent.StatusEffectEvent_OnGameEnd );
		while ( gameEndTriggers.Count > 0 )
		{
			ScenarioTrigger trigger = gameEndTriggers.Pop();
			ActionInvocation gameEndInvocation = new ActionInvocation( environment, trigger );
			yield return gameEndInvocation.Run();
		}

		this.BroadcastGameComplete();
	}
}
