/*
 * Routes stylus input, networked game events and the Valkali lookup load for the game model. The
 * RPC methods share one relay pattern: a call tagged with the host player is applied here, and on
 * the server it is also re-sent to every other peer as a buffered call; any other call is
 * forwarded to the server and re-tagged as the host's. Stylus scans pass the CanHandleScan gates,
 * are decoded into an OIDCode and, by code type, become a select message, a deduction module for
 * ambiguous matches, or an invalid-scan popup. Scenario triggers for OID events run after most
 * scans.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GolemArcana;
using UnityEngine;

public partial class GameModel : MonoBehaviour {

	#region Network Broadcasts

	[RPC]
	public void NetworkBroadcastUIDone ( string sendingPlayer, string debugModuleName ) {
		// Only calls tagged with the host player are applied; any other sender is sent to the
		// server with the host tag, so the server runs this same branch.
		if ( sendingPlayer == ServerManager.hostPlayer ) {
			if ( Network.isServer ) {
				serverLog.Info ( "NetworkBroadcastUIDone" );
				// OthersBuffered keeps the call on the server so peers that connect later also
				// receive it.
				thisNetworkView.RPC ( "NetworkBroadcastUIDone", RPCMode.OthersBuffered, Network.player.guid, debugModuleName );
			}
			LazySingletonBehavior<UIManager>.Instance.DeployMessage ( new UIDoneMessage ( debugModuleName ) );
		} else {
			// The sender is replaced by ServerManager.hostPlayer, so the server treats the
			// forwarded call as one it should apply and relay.
			thisNetworkView.RPC ( "NetworkBroadcastUIDone", RPCMode.Server, ServerManager.hostPlayer, debugModuleName );
		}
	}

	public void BroadcastRollDice ( int primaryDieRoll ) {
		// Calls the RPC directly with this peer's guid, which takes the host branch only when that
		// guid equals ServerManager.hostPlayer.
		NetworkBroadcastRollDice ( primaryDieRoll, Network.player.guid );
	}

	[RPC]
	public void NetworkBroadcastRollDice ( int primaryDieRoll, string sendingPlayer ) {
		if ( sendingPlayer == ServerManager.hostPlayer ) {
			if ( Network.isServer ) {
				serverLog.Info ( string.Format ( "NetworkBroadcastRollDice {0}", primaryDieRoll ) );
				thisNetworkView.RPC ( "NetworkBroadcastRollDice", RPCMode.OthersBuffered, primaryDieRoll, Network.player.guid );
			}
			LazySingletonBehavior<UIManager>.Instance.DeployMessage ( new RollDiceMessage ( primaryDieRoll ) );
		} else {
			thisNetworkView.RPC ( "NetworkBroadcastRollDice", RPCMode.Server, primaryDieRoll, ServerManager.hostPlayer );
		}
	}

	public void BroadcastGolemAttack ( Ability ability, ICombatParticipant target ) {
		// The attacker's and the sender's guid are both this peer's guid; the attacker guid is
		// passed on unchanged through every relay.
		NetworkBroadcastGolemAttack ( ability.Owner.PID, ability.PID, target.PID, Network.player.guid, Network.player.guid );
	}

	[RPC]
	public void NetworkBroadcastGolemAttack ( int attackerPID, int abilityPID, int targetPID, string attackerPlayer, string sendingPlayer ) {
		if ( sendingPlayer == ServerManager.hostPlayer ) {
			// The attacker, ability and target are looked up before relaying; any missing one logs
			// an error and stops the call, so the server relays nothing for it.
			ICombatParticipant attacker = GetCombatParticipant ( attackerPID );
			if ( attacker == null ) {
				log.Error ( "NetworkBroadcastGolemAttack couldn't find attacker " + attackerPID );
				return;
			}
			Ability ability = attacker.GetAbilityByPID ( abilityPID );
			if ( ability == null ) {
				log.Error ( "NetworkBroadcastGolemAttack couldn't find ability " + abilityPID );
				return;
			}
			ICombatParticipant target = GetCombatParticipant ( targetPID );
			if ( target == null ) {
				log.Error ( "NetworkBroadcastGolemAttack couldn't find target " + targetPID );
				return;
			}
			// This host branch deploys no UI message; beyond the lookups, its only effect is the
			// server relay below.
			if ( attackerPlayer != Network.player.guid ) {
				log.Warn ( "NetworkBroadcastGolemAttack is used for multiplayer gaming, and this needs to properly set up the non-interactive results screen for other clients!" );
				log.Warn ( "Does this function even need to be called?" );
			}
			if ( Network.isServer ) {
				serverLog.Info ( string.Format ( "NetworkBroadcastGolemAttack, {0}, {1}, {2}, {3}", attackerPID, abilityPID, targetPID, attackerPlayer ) );
				thisNetworkView.RPC ( "NetworkBroadcastGolemAttack", RPCMode.OthersBuffered, attackerPID, abilityPID, targetPID, attackerPlayer, Network.player.guid );
			}
		} else {
			thisNetworkView.RPC ( "NetworkBroadcastGolemAttack", RPCMode.Server, attackerPID, abilityPID, targetPID, attackerPlayer, ServerManager.hostPlayer );
		}
	}

	[RPC]
	public void CheckToMoveBlessingOrCurse ( int ancientPID, int abilityPID, string sendingPlayer ) {
		if ( sendingPlayer == ServerManager.hostPlayer ) {
			if ( Network.isServer ) {
				serverLog.Info ( string.Format ( "CheckToMoveBlessingOrCurse, {0}, {1}", ancientPID, abilityPID ) );
				thisNetworkView.RPC ( "CheckToMoveBlessingOrCurse", RPCMode.OthersBuffered, ancientPID, abilityPID, Network.player.guid );
			}
			// The server relays first and looks up afterwards, so other peers receive the call
			// even if the ancient or ability is missing here.
			AncientOne ancient = GetAncientOne ( ancientPID );
			if ( ancient == null ) {
				log.Error ( "CheckToMoveBlessingOrCurse: Ancient is null" );
				return;
			}
			Ability ability = ancient.GetAbilityByPID ( abilityPID );
			if ( ability == null ) {
				log.Error ( "CheckToMoveBlessingOrCurse: Ability is null" );
				return;
			}
			bool removedAny = false;
			// Only effects whose Source is this exact ability instance count; each must target a
			// Region to be removed.
			List<StatusEffect> createdEffects = WorldArmy.CopyStatusEffectsCreatedBy ( ancient );
			for ( int i = 0; i < createdEffects.Count; i++ ) {
				StatusEffect effect = createdEffects [ i ];
				if ( ReferenceEquals ( effect.Source, ability ) ) {
					Region region = effect.Target as Region;
					if ( region == null ) {
						log.Warn ( string.Format ( "{0} is referencing a status effect [{1}] not owned by a region [{2}]", ancient.Name, effect.Name, effect.Target.Name ) );
					} else {
						// Effects from the same ability on golems in that region are removed
						// before the region's blessing or curse is dispelled.
						for ( int j = 0; j < region.occupyingGolems.Length; j++ ) {
							Golem golem = region.occupyingGolems [ j ];
							if ( golem == null ) {
								continue;
							}
							List<StatusEffect> golemEffects = golem.Army.CopyStatusEffectsTargeting ( golem );
							for ( int k = 0; k < golemEffects.Count; k++ ) {
								StatusEffect golemEffect = golemEffects [ k ];
								if ( ReferenceEquals ( golemEffect.Source, ability ) ) {
									golemEffect.Remove ();
								}
							}
						}
						if ( ability.type == AbilityType.AbilityType_Blessing ) {
							// Codex_None is passed to both dispel calls; the ability type picks
							// blessing or curse, and any other type dispels neither.
							region.DispelBlessing ( Codex.Codex_None );
						} else if ( ability.type == AbilityType.AbilityType_Curse ) {
							region.DispelCurse ( Codex.Codex_None );
						}
						effect.Remove ();
						removedAny = true;
					}
				}
			}
			createdEffects.Clear ();
			// Mana is changed once however many effects were removed. With a manaCost of 5 and an
			// alternate manaCost of 2 the army gains 3; a higher alternate cost takes mana away.
			if ( removedAny ) {
				ancient.Army.ModifyMana ( ability.cost.manaCost.Current - ability.costAlt.manaCost.Current );
			}
		} else {
			thisNetworkView.RPC ( "CheckToMoveBlessingOrCurse", RPCMode.Server, ancientPID, abilityPID, ServerManager.hostPlayer );
		}
	}

	public void BroadcastGameModelReady () {
		// Listeners are told first; after the game-started event and GameInitialized, the UI is
		// built.
		if ( OnGameModelReady != null ) {
			OnGameModelReady ();
		}
		LazySingletonBehavior<GolemEventManager>.Instance.SendMessage ( "OnGameStarted" );
		GameInitialized = true;
		FinishUIInitialization ( false );
		// The deployment module is attached under the game screen branch and hidden; the map
		// layout is added as its child before SetData fills it.
		armyDeploymentModule = ArmyDeploymentModuleV6.CreateMe ( this );
		GetGameRootHelper.GetGameRoot ( LazySingletonBehavior<UIManager>.Instance.Root ).GetGameScreenBranch ().AddChild ( armyDeploymentModule );
		armyDeploymentModule.Hidden = true;
		MapLayoutModuleV7 mapLayout = MapLayoutModuleV7.CreateMe ( this );
		armyDeploymentModule.AddChild ( mapLayout );
		mapLayout.SetData ();
		// With no connected stylus, a popup is shown whose callback asks the UI for the stylus
		// manager.
		if ( SceneSingletonBehavior<OIDManager>.Instance.ConnectedDeviceCount == 0 ) {
			NoStylusPopup popup = NoStylusPopup.CreateMe ( new System.Action ( StylusManagerClick ) );
			LazySingletonBehavior<UIManager>.Instance.Root.AddChild ( popup );
		}
	}

	private void StylusManagerClick () {
		LazySingletonBehavior<UIManager>.Instance.DeployMessage ( new GenericTextMessage ( "show_stylus_manager" ) );
	}

	public void BroadcastGameComplete () {
		// Every autosave is deleted and the list cleared, then coroutines stop before
		// OnGameComplete receives endGameResult.
		for ( int i = 0; i < autosaves.Count; i++ ) {
			SaveManager.DeleteSave ( autosaves [ i ] );
		}
		autosaves.Clear ();
		StopAllCoroutines ();
		if ( OnGameComplete != null ) {
			OnGameComplete ( endGameResult );
		}
	}

	#endregion

	#region Stylus Scanning

	/// <summary>
	/// The gates run in order: handshake, background loading, stylus ownership, then the OID
	/// filter. Only the filter mismatch plays the negative tap sound; the others refuse silently.
	/// </summary>
	public bool CanHandleScan ( string device, int value ) {
		if ( WaitingForHandshake () ) {
			log.Info ( "handlescan waiting for handshake" );
			return false;
		}
		if ( BackgroundManager.IsLoading ) {
			log.Info ( "stylus input waiting for load" );
			return false;
		}
		if ( !CurrentArmyCanUseStylus ( device ) ) {
			return false;
		}
		// A filterOID of zero or more accepts only that exact value; -1 or any negative value
		// accepts all.
		if ( filterOID >= 0 && value != filterOID ) {
			SoundManager.PlaySound ( SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01 );
			return false;
		}
		return true;
	}

	private void HandleScan ( string device, int value ) {
		log.Debug ( "HANDLESCAN: " + value );
		if ( !CanHandleScan ( device, value ) ) {
			return;
		}
		// The filter clears once a scan is accepted, so it restricts a single scan.
		filterOID = -1;
		lastOIDRead = value;
		// The value 90101 is never decoded; it only runs the OID scan triggers.
		if ( value == 90101 ) {
			HandleOIDScanTriggers ();
			return;
		}
		OIDCode code = new OIDCode ( value );
		if ( code.CodeType == OIDCodeType.OIDCode_Golem ) {
			List<Golem> matchingGolems = GetAllGolemsMatchingOID ( code.RootCode );
			int golemCount = matchingGolems.Count;
			if ( golemCount == 1 ) {
				SendObjectSelectMessage ( matchingGolems [ 0 ], device, code );
			} else if ( golemCount > 1 ) {
				// Before the game starts, a scan that matches several golems sends a bare
				// OIDCodeMessage with no button modifier, and no golem is chosen.
				if ( !GameStarted ) {
					OIDCodeMessage preGameMessage = new OIDCodeMessage ( code, ( ButtonMessage ) null );
					LazySingletonBehavior<UIManager>.Instance.DeployMessage ( preGameMessage );
					HandleOIDScanTriggers ();
					return;
				}
				int candidateCount = 0;
				Golem candidate = null;
				foreach ( Golem golem in matchingGolems ) {
					candidateCount++;
					candidate = golem;
				}
				// When the UI blocks golem selection, the scan ends with the negative sound and no
				// scenario triggers run.
				if ( candidateCount > 1 ) {
					UIBlockGolemSelectionMessage blockMessage = new UIBlockGolemSelectionMessage ();
					LazySingletonBehavior<UIManager>.Instance.DeployMessage ( blockMessage );
					if ( blockMessage.GolemMessagingBlocked ) {
						log.Info ( "Golem Messaging Has Been Blocked!" );
						SoundManager.PlaySound ( SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01 );
						return;
					}
					ButtonMessage buttonMessage = null;
					int buttonHeld = oidManager.GetButtonHeld ( device );
					if ( buttonHeld != -1 ) {
						buttonMessage = new ButtonMessage ( device, buttonHeld, true );
					}
					OIDCodeMessage codeMessage = new OIDCodeMessage ( code, buttonMessage );
					GameRoot gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
					UIModule screenBranch = gameRoot.GetGameScreenBranch ();
					// The game root's deduction module is reused if it exists, or created and
					// added under the screen branch; it receives every match along with the code
					// and held button.
					GolemDeductionModuleV7 deductionModule = gameRoot.GetDeductionModule ();
					if ( deductionModule == null ) {
						deductionModule = GolemDeductionModuleV7.CreateMe ();
						screenBranch.AddChild ( deductionModule );
					}
					deductionModule.Initialize ( matchingGolems, codeMessage );
				} else if ( candidateCount == 1 ) {
					SendObjectSelectMessage ( candidate, device, code );
				} else {
					SendObjectSelectMessage ( matchingGolems [ 0 ], device, code );
				}
			} else {
				ShowInvalidScanPopup ( Localize.Strings.T ( "Golem is not present in game" ), Localize.Strings.T ( "Invalid OID Code" ), code );
			}
		} else if ( code.CodeType == OIDCodeType.OIDCode_Region ) {
			Region selected = null;
			log.Debug ( string.Format ( "World Army contains {0} regions", worldArmy.CalculateTypeCount<Region> () ) );
			// Every region is checked, so if several share the root code the last one visited is
			// selected.
			worldArmy.ForEachRegion ( ( Region region ) => {
				if ( region.OIDCode == code.RootCode ) {
					selected = region;
				}
			} );
			if ( selected != null ) {
				log.Debug ( "Selecting Region " + selected.Name );
				SendObjectSelectMessage ( selected, device, code );
			} else {
				ShowInvalidScanPopup ( Localize.Strings.T ( "Region is not present in game" ), Localize.Strings.T ( "Invalid OID Code" ), code );
			}
		} else if ( code.CodeType == OIDCodeType.OIDCode_Relic ) {
			// Actual codes at or above RootCode + 2 are treated as constructs. For example,
			// RootCode 400 with ActualCode 402 looks up constructs whose OIDCode is 402, while 400
			// or 401 look up relics with code 400.
			int constructCode = code.RootCode + 2;
			if ( code.ActualCode >= constructCode ) {
				List<Construct> matchingConstructs = GetAllConstructsMatchingOID ( constructCode );
				int constructCount = matchingConstructs.Count;
				if ( constructCount == 1 ) {
					SendObjectSelectMessage ( matchingConstructs [ 0 ], device, code );
					// The early return stops the final HandleOIDScanTriggers call, so triggers run
					// exactly once.
					HandleOIDScanTriggers ();
					return;
				}
				if ( constructCount > 1 ) {
					int aliveCount = 0;
					Construct aliveConstruct = null;
					// Unlike the golem path, only living constructs count: one living construct is
					// selected directly, and if none are alive the first match is used.
					foreach ( Construct construct in matchingConstructs ) {
						if ( construct.Alive ) {
							aliveCount++;
							aliveConstruct = construct;
						}
					}
					if ( aliveCount > 1 ) {
						UIBlockGolemSelectionMessage blockMessage = new UIBlockGolemSelectionMessage ();
						LazySingletonBehavior<UIManager>.Instance.DeployMessage ( blockMessage );
						if ( blockMessage.GolemMessagingBlocked ) {
							log.Info ( "Golem Messaging Has Been Blocked!" );
							SoundManager.PlaySound ( SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01 );
							return;
						}
						ButtonMessage buttonMessage = null;
						int buttonHeld = oidManager.GetButtonHeld ( device );
						if ( buttonHeld != -1 ) {
							buttonMessage = new ButtonMessage ( device, buttonHeld, true );
						}
						OIDCodeMessage codeMessage = new OIDCodeMessage ( code, buttonMessage );
						GameRoot gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
						UIModule screenBranch = gameRoot.GetGameScreenBranch ();
						GolemDeductionModuleV7 deductionModule = gameRoot.GetDeductionModule ();
						if ( deductionModule == null ) {
							deductionModule = GolemDeductionModuleV7.CreateMe ();
							screenBranch.AddChild ( deductionModule );
						}
						deductionModule.Initialize ( matchingConstructs, codeMessage );
					} else if ( aliveCount == 1 ) {
						SendObjectSelectMessage ( aliveConstruct, device, code );
					} else {
						SendObjectSelectMessage ( matchingConstructs [ 0 ], device, code );
					}
				} else {
					ShowInvalidScanPopup ( Localize.Strings.T ( "Construct is not present in game" ), Localize.Strings.T ( "Invalid OID Code" ), code );
				}
			} else {
				List<Relic> matchingRelics = GetAllRelicsMatchingOID ( code.RootCode );
				int relicCount = matchingRelics.Count;
				if ( relicCount == 1 ) {
					// Ownership is confirmed before the relic's carrying golem is selected.
					matchingRelics [ 0 ].ConfirmOwnership ();
					SendObjectSelectMessage ( matchingRelics [ 0 ].Golem, device, code );
				} else if ( relicCount > 1 ) {
					log.Warn ( "Found multiple in-game relics for relic OID: " + code.RootCode );
					Army currentArmy = GetArmy ( CurrentArmy );
					// With duplicates, a relic in the current army's ownership wins; otherwise the
					// first match is used.
					for ( int i = 0; i < relicCount; i++ ) {
						Relic relic = matchingRelics [ i ];
						if ( relic.Army == currentArmy ) {
							relic.ConfirmOwnership ();
							SendObjectSelectMessage ( relic.Golem, device, code );
							HandleOIDScanTriggers ();
							return;
						}
					}
					matchingRelics [ 0 ].ConfirmOwnership ();
					SendObjectSelectMessage ( matchingRelics [ 0 ].Golem, device, code );
				} else {
					ShowInvalidScanPopup ( Localize.Strings.T ( "Relic is not present in game" ), Localize.Strings.T ( "Invalid OID Code" ), code );
				}
			}
		} else if ( code.CodeType == OIDCodeType.OIDCode_Equipment ) {
			// Equipment scans always look for golems with OID 70, whatever code was scanned;
			// messages for the pre-game case and the deduction module carry a code built from 70,
			// while a single match is selected with the scanned code.
			int equipmentGolemCode = 70;
			List<Golem> equipmentGolems = GetAllGolemsMatchingOID ( equipmentGolemCode );
			// If no such golem exists, nothing is shown, and only the scenario triggers run.
			if ( equipmentGolems.Count > 0 ) {
				if ( !GameStarted ) {
					OIDCodeMessage preGameMessage = new OIDCodeMessage ( new OIDCode ( equipmentGolemCode ), ( ButtonMessage ) null );
					LazySingletonBehavior<UIManager>.Instance.DeployMessage ( preGameMessage );
					// This pre-game branch runs triggers here and then again at the end of
					// HandleScan, because it does not return.
					HandleOIDScanTriggers ();
				} else if ( equipmentGolems.Count > 1 ) {
					UIBlockGolemSelectionMessage blockMessage = new UIBlockGolemSelectionMessage ();
					LazySingletonBehavior<UIManager>.Instance.DeployMessage ( blockMessage );
					if ( blockMessage.GolemMessagingBlocked ) {
						log.Info ( "Golem Messaging Has Been Blocked!" );
						SoundManager.PlaySound ( SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01 );
						return;
					}
					ButtonMessage buttonMessage = null;
					int buttonHeld = oidManager.GetButtonHeld ( device );
					if ( buttonHeld != -1 ) {
						buttonMessage = new ButtonMessage ( device, buttonHeld, true );
					}
					GameRoot gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
					UIModule screenBranch = gameRoot.GetGameScreenBranch ();
					GolemDeductionModuleV7 deductionModule = gameRoot.GetDeductionModule ();
					if ( deductionModule == null ) {
						deductionModule = GolemDeductionModuleV7.CreateMe ();
						screenBranch.AddChild ( deductionModule );
					}
					deductionModule.Initialize ( equipmentGolems, new OIDCodeMessage ( new OIDCode ( equipmentGolemCode ), buttonMessage ) );
				} else if ( equipmentGolems.Count == 1 ) {
					SendObjectSelectMessage ( equipmentGolems [ 0 ], device, code );
				}
			}
		} else if ( code.CodeType == OIDCodeType.OIDCode_ControlCard ) {
			// The raw GetButtonHeld result goes into the message, including -1 when no button is
			// held.
			ControlCardMessage controlCardMessage = new ControlCardMessage ( code, device, oidManager.GetButtonHeld ( device ) );
			LazySingletonBehavior<UIManager>.Instance.DeployMessage ( controlCardMessage );
		} else if ( code.CodeType == OIDCodeType.OIDCode_BannerClip ) {
			// The offset from BANNER_CLIP_START is split into blocks of 25. An offset of 53 gives
			// clipIndex 2, BannerClip value 3 and bannerNumber 4.
			int clipIndex = ( code.ActualCode - OIDCode.BANNER_CLIP_START ) / 25;
			BannerClip bannerClip = ( BannerClip ) ( clipIndex + 1 );
			int bannerNumber = ( code.ActualCode - OIDCode.BANNER_CLIP_START ) % 25 + 1;
			Debug.Log ( "Banner clip = " + clipIndex.ToString () + " -- Banner number = " + bannerNumber.ToString () );
			for ( int i = 0; i < armies.Count; i++ ) {
				if ( armies [ i ].BannerClip == bannerClip ) {
					Army army = armies [ i ];
					// Every golem with that flag number in a matching army is selected, and no
					// code is attached; if none match, nothing is shown.
					army.ForEachGolem ( ( Golem golem ) => {
						if ( golem.FlagNumber == bannerNumber ) {
							SendObjectSelectMessage ( golem, device, null );
						}
					} );
				}
			}
		} else {
			log.Error ( "DON'T KNOW HOW TO HANDLE THAT CODE!" );
			ShowInvalidScanPopup ( Localize.Strings.T ( "Unknown Code Scanned." ), Localize.Strings.T ( "Invalid OID Code" ), code );
		}
		HandleOIDScanTriggers ();
	}

	private void HandleOIDScanTriggers () {
		// Triggers are popped and run immediately, one after another, until the stack is empty.
		Stack<ScenarioTrigger> triggers = activeScenario.GetTriggersForEvent ( StatusEffectEvent.StatusEffectEvent_OnOIDCode, false );
		while ( triggers.Count > 0 ) {
			ScenarioTrigger trigger = triggers.Pop ();
			ActionEngine.ActionInvocation invocation = new ActionEngine.ActionInvocation ( environment, trigger );
			invocation.RunImmediate ();
		}
	}

	private void ShowInvalidScanPopup ( string message, string header, OIDCode code ) {
		log.Warn ( string.Format ( "{0}, {1}, Root Code: {2}, Actual Scan Code: {3}", header, message, code.RootCode, code.ActualCode ) );
		// While an error popup is already open the sound is skipped, but the popup call below
		// still runs.
		if ( !errorPopupOpen ) {
			SoundManager.PlaySound ( SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01 );
		}
		// Each root code is recorded once, however often it is scanned.
		if ( !invalidCodes.Contains ( code.RootCode ) ) {
			invalidCodes.Add ( code.RootCode );
		}
		DisplayLocalPopup ( message, header, Popup.PopupSize.Small );
	}

	/// <summary>
	/// The held button becomes a pressed ButtonMessage modifier; with no button held (-1) the
	/// modifier is null. The deployed message is returned to the caller.
	/// </summary>
	public ObjectSelectMessage SendObjectSelectMessage ( ICombatParticipant selectedObject, string device, OIDCode code ) {
		ButtonMessage buttonMessage = null;
		int buttonHeld = oidManager.GetButtonHeld ( device );
		if ( buttonHeld != -1 ) {
			buttonMessage = new ButtonMessage ( device, buttonHeld, true );
		}
		ObjectSelectMessage selectMessage = new ObjectSelectMessage ( selectedObject, code, buttonMessage );
		LazySingletonBehavior<UIManager>.Instance.DeployMessage ( selectMessage );
		return selectMessage;
	}

	public ObjectSelectMessage SendObjectSelectMessage ( ICombatParticipant selectedObject, OIDCodeMessage codeMessage ) {
		// This overload reuses the code and button modifier already captured in an OIDCodeMessage,
		// for example one passed to the deduction module.
		ObjectSelectMessage selectMessage = new ObjectSelectMessage ( selectedObject, codeMessage.Code, codeMessage.ButtonModifier );
		LazySingletonBehavior<UIManager>.Instance.DeployMessage ( selectMessage );
		return selectMessage;
	}

	public OIDCodeMessage SendOIDCodeMessage ( OIDCode code, string device ) {
		ButtonMessage buttonMessage = null;
		int buttonHeld = oidManager.GetButtonHeld ( device );
		if ( buttonHeld != -1 ) {
			buttonMessage = new ButtonMessage ( device, buttonHeld, true );
		}
		OIDCodeMessage codeMessage = new OIDCodeMessage ( code, buttonMessage );
		LazySingletonBehavior<UIManager>.Instance.DeployMessage ( codeMessage );
		return codeMessage;
	}

	/// <summary>
	/// Searches every army's golems and returns every match in army order; the list is empty when
	/// nothing matches.
	/// </summary>
	public List<Golem> GetAllGolemsMatchingOID ( int rootID ) {
		List<Golem> selectedGolems = new List<Golem> ();
		for ( int i = 0; i < armies.Count; i++ ) {
			Army army = armies [ i ];
			army.ForEachGolem ( ( Golem golem ) => {
				if ( golem.OIDCode == rootID ) {
					log.Debug ( string.Format ( "Code[{2}]ToObject found a selected golem {0} ({1})", golem.Name, golem.OIDCode, rootID ) );
					selectedGolems.Add ( golem );
				}
			} );
		}
		return selectedGolems;
	}

	public List<Relic> GetAllRelicsMatchingOID ( int rootID ) {
		List<Relic> selectedRelics = new List<Relic> ();
		for ( int i = 0; i < armies.Count; i++ ) {
			Army army = armies [ i ];
			army.ForEachGolem ( ( Golem golem ) => {
				// Only relics carried by a golem are found, so a relic no golem carries never
				// matches.
				if ( golem.IsCarryingRelic && golem.CarriedRelic.OIDCode == rootID ) {
					selectedRelics.Add ( golem.CarriedRelic );
				}
			} );
		}
		return selectedRelics;
	}

	public List<Construct> GetAllConstructsMatchingOID ( int rootID ) {
		List<Construct> selectedConstructs = new List<Construct> ();
		for ( int i = 0; i < armies.Count; i++ ) {
			Army army = armies [ i ];
			army.ForEachGolem ( ( Golem golem ) => {
				// Only golems that are Constructs are compared with the root code.
				Construct construct = golem as Construct;
				if ( construct != null && construct.OIDCode == rootID ) {
					selectedConstructs.Add ( construct );
				}
			} );
		}
		return selectedConstructs;
	}

	public void GolemScan ( List<Golem> golems, string device, OIDCode code ) {
		ButtonMessage buttonMessage = null;
		int buttonHeld = oidManager.GetButtonHeld ( device );
		// Unlike SendObjectSelectMessage, the modifier is never null: a default ButtonMessage
		// stands in when no button is held.
		if ( buttonHeld != -1 ) {
			buttonMessage = new ButtonMessage ( device, buttonHeld, true );
		} else {
			buttonMessage = new ButtonMessage ();
		}
		ScanMessage scanMessage = new ScanMessage ( golems, code, buttonMessage );
		LazySingletonBehavior<UIManager>.Instance.DeployMessage ( scanMessage );
	}

	public void ScanRegion ( Region region, string device, OIDCode code ) {
		ButtonMessage buttonMessage = null;
		int buttonHeld = oidManager.GetButtonHeld ( device );
		if ( buttonHeld != -1 ) {
			buttonMessage = new ButtonMessage ( device, buttonHeld, true );
		} else {
			buttonMessage = new ButtonMessage ();
		}
		// The single region is wrapped in a one-item list so it can go into the same ScanMessage
		// used for golem lists.
		List<Region> regions = new List<Region> ( 1 );
		regions.Add ( region );
		ScanMessage scanMessage = new ScanMessage ( regions, code, buttonMessage );
		LazySingletonBehavior<UIManager>.Instance.DeployMessage ( scanMessage );
	}

	#endregion

	#region Stylus Buttons

	/// <summary>
	/// Button handlers check loading and stylus ownership but not the handshake that CanHandleScan
	/// also waits for.
	/// </summary>
	private void ButtonClicked ( string device, int button ) {
		if ( BackgroundManager.IsLoading ) {
			log.Info ( "stylus input waiting for load" );
			return;
		}
		if ( !CurrentArmyCanUseStylus ( device ) ) {
			return;
		}
		// A click is sent as a released button message.
		LazySingletonBehavior<UIManager>.Instance.DeployMessage ( new ButtonMessage ( device, button, false ) );
	}

	private void ButtonDown ( string device, int button ) {
		if ( BackgroundManager.IsLoading ) {
			log.Info ( "stylus input waiting for load" );
			return;
		}
		if ( !CurrentArmyCanUseStylus ( device ) ) {
			return;
		}
		// Only button 3 reports press and release separately; down and up for other buttons are
		// ignored.
		if ( button == 3 ) {
			LazySingletonBehavior<UIManager>.Instance.DeployMessage ( new ButtonMessage ( device, button, true ) );
		}
	}

	private void ButtonUp ( string device, int button ) {
		if ( BackgroundManager.IsLoading ) {
			log.Info ( "stylus input waiting for load" );
			return;
		}
		if ( !CurrentArmyCanUseStylus ( device ) ) {
			return;
		}
		if ( button == 3 ) {
			LazySingletonBehavior<UIManager>.Instance.DeployMessage ( new ButtonMessage ( device, button, false ) );
		}
	}

	private bool CurrentArmyCanUseStylus ( string device ) {
		// The fake pen device always passes. For a real stylus, input is refused only when the
		// current army is not the world army, has a selected stylus name, and that name differs
		// from the device.
		if ( device != FakePen.FAKE_PEN_DEVICE_NAME ) {
			Army army = GetArmy ( CurrentArmy );
			// When GetArmy returns null, any device is accepted.
			if ( army != null ) {
				log.Info ( string.Format ( "Establishing stylus ownership Army {0} vs Device {1}", army.SelectedStylusName, device ) );
				if ( army != worldArmy && !string.IsNullOrEmpty ( army.SelectedStylusName ) && army.SelectedStylusName != device ) {
					log.Debug ( string.Format ( "Ignoring input from un-selected stylus {0} vs {1}", army.SelectedStylusName, device ) );
					return false;
				}
			}
		}
		return true;
	}

	#endregion

	#region Valkali Data

	private void LoadValkaliData () {
		string libraryUrl = LazySingletonBehavior<ContentManager>.Instance.GetJSONDataFileByName ( "valkali_library" );
		if ( string.IsNullOrEmpty ( libraryUrl ) ) {
			log.Error ( "GameModel could not load Valkali Library, is the ContentManager not ready?" );
			return;
		}
		// Parsing runs as a buffered content process; the URL travels as args[0] and is read back
		// from CurrentBufferedProcess when the process runs.
		LazySingletonBehavior<ContentManager>.Instance.AddBufferedProcess ( new ContentManager.BufferedProcess.ProcessDelegate ( () => {
			ContentManager.BufferedProcess process = LazySingletonBehavior<ContentManager>.Instance.CurrentBufferedProcess;
			string url = ( string ) process.args [ 0 ];
			LazySingletonBehavior<ContentManager>.Instance.LoadContentAsync ( url, new ContentManager.ContentLoaded ( ( string loadedUrl, byte[] bytes ) => {
				try {
					Hashtable library = ( Hashtable ) fastJSON.JSON.Parse ( System.Text.Encoding.UTF8.GetString ( bytes ) );
					ArrayList masks = ( ArrayList ) library [ "masks" ];
					foreach ( Hashtable mask in masks ) {
						// JSON numbers are parsed as double and cast to int. A duplicate oidCode
						// makes Add throw, so the catch below stops parsing and skips the
						// remaining masks, while masks added before it stay in the lookup.
						int oidCode = ( int ) ( double ) mask [ "oidCode" ];
						valkaliLookup.Add ( oidCode, new ValkaliMetaData ( ( string ) mask [ "figureNumber" ], oidCode, JSONInterpreter_Structs.InterpretUIRep ( ( Hashtable ) mask [ "uiRep" ] ) ) );
					}
				} catch ( Exception ex ) {
					log.Error ( "GameModel could not load Valkali Library " + ex.Message );
					log.Error ( ex.StackTrace );
				}
				// FinishBufferedProcess is called after success, a parse error or a load failure,
				// so the process always finishes.
				LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess ();
			} ), new ContentManager.ContentLoadFailed ( ( string failedUrl, string error ) => {
				log.Error ( "GameModel could not load Valkali Library " + error );
				LazySingletonBehavior<ContentManager>.Instance.FinishBufferedProcess ();
			} ), true );
		} ), new object[] { libraryUrl } );
	}

	#endregion

	public void PrintAllAttackHistory () {
		// Writes the health history of every golem in allGolems to the log.
		Dictionary<int, Golem>.Enumerator enumerator = allGolems.GetEnumerator ();
		while ( enumerator.MoveNext () ) {
			enumerator.Current.Value.LogHealthHistory ();
		}
	}

}
