/*
 * Sequences the displacement that follows a finished ability, playing one push or teleport module
 * at a time. Non-dry-run AbilityDoneMessage results are queued. When one carries push or teleport
 * data, the state moves from Execute to Displacement and the server asks the game model to finish
 * push actions, whose evaluate messages then queue up and start TryPush or TryTeleport. Each
 * UIDoneMessage pools the finished module and starts the next queued entry, pushes before
 * teleports. Once the queues drain, the state returns to Execute, which pools modules, clears
 * queues, refreshes the parent and rechecks queued results.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using GolemArcana;

public class DisplacementHelper {
	private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("UIModule.DisplacementHelper");

	private GameModel gameModel;
	private UIModule parentModule;
	private CallToActionWidget callToActionWidget;
	private System.Action refreshParent;

	/// <summary>
	/// Starts in Execute, where only ability results are gathered; evaluate, done and button
	/// messages are acted on only in Displacement.
	/// </summary>
	private State state = State.Execute;

	private GolemPushModuleV6 pushModule;
	private GolemTeleportModuleV6 teleportModule;

	/// <summary>
	/// Results queue here even during Displacement and are examined only after the state returns to
	/// Execute.
	/// </summary>
	Queue<GolemArcana.TargetingInfo> resultsTargetInfo = new Queue<GolemArcana.TargetingInfo>();
	Queue<EvaluatePushMessage> pushMessages = new Queue<EvaluatePushMessage>();
	Queue<EvaluateTeleportMessage> teleportMessages = new Queue<EvaluateTeleportMessage>();

	public bool IsDisplacing {
		get {
			return this.state == State.Displacement;
		}
	}

	/// <summary>
	/// Must run before HandleMessage, since the displacement path dereferences gameModel and
	/// parentModule.
	/// </summary>
	public void SetData(GameModel gameModel, UIModule parentModule, CallToActionWidget callToAction, System.Action refreshParent) {
		this.parentModule = parentModule;
		this.gameModel = gameModel;
		this.callToActionWidget = callToAction;
		this.refreshParent = refreshParent;

		Reset();
	}

	public void Reset() {
		// SetState returns early when already in Execute, so in that case queues are not cleared
		// and refreshParent is not called; the resets below still pool any live module.
		SetState(State.Execute);

		ResetPush();
		ResetTeleport();
	}

	public void HandleMessage(UIMessage coreMessage) {
        AbilityDoneMessage abilityDoneMessage = coreMessage as AbilityDoneMessage;
        // Dry-run results are ignored; real ones queue even mid-displacement, and TryDisplacement
        // acts on them only in Execute.
        if(abilityDoneMessage != null && !abilityDoneMessage.IsDryRun) {            
			resultsTargetInfo.Enqueue(abilityDoneMessage.TargetInfo);
            TryDisplacement();
        }

        if(state == State.Displacement) {
            EvaluatePushMessage evaluatePushMessage = coreMessage as EvaluatePushMessage;
            if(evaluatePushMessage != null) {
                // Stops a message that is already queued from being queued and played twice.
                if(!pushMessages.Contains(evaluatePushMessage)) {
                    pushMessages.Enqueue(evaluatePushMessage);
                    TryPush();
                }
            }

            EvaluateTeleportMessage evaluateTeleportMessage = coreMessage as EvaluateTeleportMessage;
            if(evaluateTeleportMessage != null) {
                if(!teleportMessages.Contains(evaluateTeleportMessage)) {
                    teleportMessages.Enqueue(evaluateTeleportMessage);
                    TryTeleport();
                }
            }

            UIDoneMessage doneMessage = coreMessage as UIDoneMessage;
			if(doneMessage != null) {
				// ResetPush must come first because TryPush builds a module only when neither
				// module is live.
				if(pushMessages.Count > 0) {
					ResetPush();
					TryPush();
				} else if(teleportMessages.Count > 0) {
					ResetPush();
					ResetTeleport();
					TryTeleport();
				} else {
					// With nothing queued, go back to Execute and check results that arrived
					// meanwhile; false means none needed displacement, which gets logged.
					SetState(State.Execute);
					if(!TryDisplacement()) {
						log.Info(string.Format("Recieved UIDoneMessage from unexpected source {0}. Resetting state to EXECUTE with {1} remaining push actions and {2} remaining teleport actions.", doneMessage.DebugModuleName, pushMessages.Count, teleportMessages.Count));
					}
				}
            }

            ButtonMessage button = coreMessage as ButtonMessage;
            if(button != null) {
                // Non-confirm buttons are marked consumed while displacing; confirm clicks pass
                // through untouched.
                if(!button.ConfirmClicked) {
                    coreMessage.Consumed = true;
                }
            }
        }
    }

    private void SetState(State newState) {
		if(newState == state) {
			return;
		}

		state = newState;

		switch(state) {
			// Leaving displacement pools both modules and drops unplayed pushes and teleports
			// before notifying the parent.
			case State.Execute: {
				if(pushModule != null) {
					pushModule.Pool();
				}
				pushModule = null;

				if(teleportModule != null) {
					teleportModule.Pool();
				}
				teleportModule = null;

				pushMessages.Clear();
				teleportMessages.Clear();
				if(refreshParent != null) {
					refreshParent();
				}

				break;
			}
			case State.Displacement: {
				ResetPush();
				ResetTeleport();

				break;
			}
		}
	}

	private bool TryDisplacement() {
		// The && order means NeedsDisplacement dequeues results only in Execute. Returns true on
		// clients too, though only the server requests push actions.
		if(state == State.Execute && NeedsDisplacement) {
			SetState(State.Displacement);

			//this calls back out to evaluate pushes and teleports. evaluate will pick up the next one
			if(Network.isServer) {
				gameModel.FinishPushActions(Network.player.guid);
			}
			return true;
		}
		return false;
	}

	private bool NeedsDisplacement {
		get {
			// Reading this property dequeues entries until one needs displacement, consuming the
			// ability results that need none along the way.
			while(resultsTargetInfo.Count > 0) {
				GolemArcana.TargetingInfo results = resultsTargetInfo.Dequeue();
				// Example: an entry whose pushData has count 0 and whose teleportData has count 2
				// returns true; a null entry, or one with both lists null or empty, is discarded.
				if(results != null && ((results.pushData != null && results.pushData.Count > 0) || (results.teleportData != null && results.teleportData.Count > 0))) {
					return true;
				}
			}
			return false;
		}
	}

	private bool ProcessingDisplacement {
		get {
			return (pushMessages.Count > 0 || teleportMessages.Count > 0);
		}
	}

    private void ResetPush() {
        if(pushModule != null) {
            pushModule.Pool();
            pushModule = null;
        }
    }

    private void TryPush() {
        // While any module is live, a new message waits in its queue until the next UIDoneMessage
        // starts it.
        if(pushModule == null && teleportModule == null) {
			pushModule = GolemPushModuleV6.CreateMe();
            ContinuePush();            
        }
    }

    private void ContinuePush() {
        if(pushMessages.Count > 0) {
            //this means we've got another push to play. only play one
            //at a time.                          
            EvaluatePushMessage msg = pushMessages.Dequeue();
            // A dead target is skipped: the same module moves on to the next push, else to
            // teleports, else displacement ends.
            if(msg.Target.Alive) {
                //if not dead, we find out what direction needs/can be applied.
                //this is applied in both hit, not-hit and 'Deflect' cases
                parentModule.AddChild(pushModule);
                pushModule.SetData(msg.Ability, msg.Attacker, msg.Target, msg.MovementType, msg.Distance, msg.PushBehavior, msg.IsAttackerOwner, msg.DirectedRegion, msg.ValidRegions);
            }
            else {
                //see if we can handle another message, if not we're done
                if(pushMessages.Count > 0) {
                    ContinuePush();
                }
                else if(teleportMessages.Count > 0) {
                    ResetPush();
                    TryTeleport();
                }
                else {
					SetState(State.Execute);
                    TryDisplacement();
                }
			}
			// Runs after either branch, dead targets included; the confirm prompt appears only
			// when gameModel.CanControl accepts the target and a widget was supplied.
			if(gameModel.CanControl((GolemArcana.ICombatParticipant) msg.Target) && this.callToActionWidget != null) {
				callToActionWidget.SetData(Localize.Strings.T("CONFIRM TO RESOLVE DISPLACEMENT"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
			}
        }
        else if(ProcessingDisplacement) {
            TryTeleport();
        }
        else {
			SetState(State.Execute);
            TryDisplacement();
        }
    }

    private void ResetTeleport() {
        if(teleportModule != null) {
            teleportModule.Pool();
            teleportModule = null;
        }
    }

    private void TryTeleport() {
        if(teleportModule == null && pushModule == null) {
            teleportModule = GolemTeleportModuleV6.CreateMe();
			ContinueTeleport();
        }
    }

    private void ContinueTeleport() {
        if(teleportMessages.Count > 0) {
            //this means we've got another teleport to play. only play one
            //at a time.                          
            EvaluateTeleportMessage msg = teleportMessages.Dequeue();
            if(msg.Target.Alive) {
                parentModule.AddChild(teleportModule);
                teleportModule.SetData(msg.Ability, msg.Target, msg.RegionCover, msg.IsAttackerOwner);
            }
            else {
                //see if we can handle another message, if not we're done
                if(teleportMessages.Count > 0) {
                    ContinueTeleport();
                }
                else {
                    SetState(State.Execute);
                    TryDisplacement();
                }
            }

            if(gameModel.CanControl((GolemArcana.ICombatParticipant) msg.Target) && this.callToActionWidget != null) {
                callToActionWidget.SetData(Localize.Strings.T("CONFIRM TO RESOLVE DISPLACEMENT"), CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm);
            }
        }
        else if(ProcessingDisplacement) {
            TryTeleport();
        }
        else {
			SetState(State.Execute);
            TryDisplacement();
        }
    }

    private enum State {
		Execute,
		Displacement,
	}
}
