/*
 * Runs a scenario trigger as a one-shot action whose children are first a run of conditions and
 * then the events to run if every condition passes. FromJSON fills the children in that order and
 * records how many are conditions. Start marks the trigger fired, pushes it onto the active
 * scenario's trigger stack and invokes the first child. Continue takes each child's result, stops
 * on a failed condition, and otherwise invokes the next child. Each path that ends a run after the
 * push calls TryPopTrigger. A failed condition clears the fired flag so the trigger can fire
 * again, while a completed run leaves it set until ResetFiredFlag.
 */
namespace GolemArcana {
    using System;
    using ActionEngine;
    using System.Collections;
    using System.Collections.Generic;

    [Serializable]
    public class ScenarioTrigger : Outcome {
        public StatusEffectEvent triggeringEvent;

        /// <summary>
        /// Set when Start begins a run; while it is set, Start returns true at once without
        /// invoking any child.
        /// </summary>
        private bool hasFired = false;
        /// <summary>
        /// Death actions that were also added as children, tracked separately so
        /// CleanupDeathActions can remove them as children before a run.
        /// </summary>
        private List<GolemDeathAction> deathActions = new List<GolemDeathAction>();

        public bool HasFired { get { return hasFired; } }

        /// <summary>
        /// A death action already in the list is ignored, so it is never tracked or added as a
        /// child twice through this method.
        /// </summary>
        public void AddGolemDeathAction(GolemDeathAction deathAction) {
            if (!deathActions.Contains(deathAction)) {
                deathActions.Add(deathAction);
                AddChild(deathAction);
            }
        }

        public override void FromJSON(ActionEnvironment environment, Hashtable json) {
            if (json == null) {
                ActionEngine.Action.log.Error("Cannot create Outcome from NULL JSON");
                return;
            }
            // A uiRep entry takes priority over a bare name; with neither key, uiRep and name keep
            // their previous values.
            if (json.ContainsKey("uiRep")) {
                uiRep = JSONInterpreter_Structs.InterpretUIRep((Hashtable) json["uiRep"]);
                name = uiRep.name;
            } else if (json.ContainsKey("name")) {
                uiRep = new UIRep((string)json["name"], string.Empty, string.Empty, string.Empty);
                name = uiRep.name;
            }
            if (json.ContainsKey("triggeringEvent")) {
                triggeringEvent = (StatusEffectEvent) Enum.Parse(typeof(StatusEffectEvent), (string) json["triggeringEvent"]);
            }
            // Emptying children first means ChildCount right after adding the conditions equals
            // the number of conditions; without a conditions key, conditionCount keeps its
            // previous value.
            children = new ActionEngine.Action[0]; // Clear the children array
            if (json.ContainsKey("conditions")) { // See if there are any conditions
                AddChildren(environment.CreateActionsFromJson((ArrayList)json["conditions"]));
                conditionCount = ChildCount;
            }
            // Events are appended after the conditions, so with 2 conditions and 3 events, indexes
            // 0 and 1 are conditions and 2 to 4 are events.
            if (json.ContainsKey("events")) { // Add events (this will be append actions)
                AddChildren(environment.CreateActionsFromJson((ArrayList)json["events"]));
            }
        }

        public override void Start(ActionInvocation ai) {
            // Only allow a trigger to fire once until it is reset
            if (hasFired) {
                ActionEngine.Action.log.Info("ScenarioTrigger " + Name + " has already fired! Returning...");
                ai.Return(true);
                return;
            } else {
                // Set before the push and the first invoke, so any Start reached while this run is
                // in progress returns early.
                hasFired = true;
            }

            // Push into the current scenario's trigger queue
            GameModelAccessors.Model.activeScenario.activeTriggers.Push(this);

            // cleanup death actions before execution
            CleanupDeathActions();

            // See if there are any conditions
            if (ChildCount > 0) {
                // Index 0 is the first condition; Continue advances from here one child per
                // result.
                currentChild = 0;
                ai.Invoke(children[currentChild]);
            } else {
                ActionEngine.Action.log.Error("ScenarioTrigger " + Name + " has no children!");
                // With no children Continue will never run, so the trigger pushed above is popped
                // here before returning false.
                GameModelAccessors.Model.activeScenario.TryPopTrigger();
                ai.Return(false);
            }
        }

        public override void Continue(ActionInvocation ai, object result) {
            // A false result stops the run only while the index is still in the condition range;
            // results from events are ignored. With conditionCount 2, false from child 1 stops the
            // run, but false from child 2 does not.
            if (currentChild < conditionCount && !ToBool(result)) {
                string message = String.Format("Not evaluating Outcome {0} Event(s) because condition {1} failed for: ", Name, children[currentChild].Name);
                if (ai.IsTraceEnabled) {
                    ai.Trace(message);
                }
                GameModelAccessors.Model.activeScenario.TryPopTrigger();
                if (!DebugModule._debugModule.hideTriggerConditionFailures) {
                    string triggerFailMsg = String.Format("{0}: \"{1}\" failed conditional: {2}\n\n",
                        triggeringEvent.ToString(), Name, children[currentChild].Name);
                    DebugModule._debugModule.triggerExecutionStrings.Add(triggerFailMsg);
                }

                // Clearing the flag lets this trigger try again on a later event, unlike a
                // completed run, which leaves it set.
                hasFired = false;
                ai.Return(false);
                return;
            }

            // The pre-increment moves to the next child before the bound check; with 5 children,
            // the result of child 4 makes currentChild 5 and ends the run.
            if (++currentChild < ChildCount) {
                // Only events are logged as executing; conditions that pass add no message.
                if (currentChild >= conditionCount) {
                    string triggerExeSuccMsg = String.Format("{0}: \"{1}\" executing outcome: {2}\n",
                        triggeringEvent.ToString(), Name, children[currentChild].Name);
                    DebugModule._debugModule.triggerExecutionStrings.Add(triggerExeSuccMsg);
                }
                ai.Invoke(children[currentChild]);
            } else {
                if (ai.IsTraceEnabled) {
                    ai.Trace("Scenario Trigger Evaluation Succeeded: " + Name);
                }
                string triggerSuccMsg = String.Format("Execution Complete for {0}: \"{1}\"\n\n",
                    triggeringEvent.ToString(), Name);
                DebugModule._debugModule.triggerExecutionStrings.Add(triggerSuccMsg);
                GameModel localMod = GameModelAccessors.Model;
                Scenario activeScenario = localMod.activeScenario;
                // The tracker is told about the trigger only when every child has run, after the
                // last event's result arrives.
                localMod.Tracker.OnScenarioTriggerActivated(Name);
                activeScenario.TryPopTrigger();
                ai.Return(true);
            }
        }

        public void ResetFiredFlag() {
            hasFired = false;
        }

        // Remove all death actions that are children of this scenario trigger
        private void CleanupDeathActions() {
            // Called from Start before the first child is invoked, so every death action added
            // before this run is removed as a child and the list is emptied.
            if (deathActions.Count > 0) {
                for (int i = 0; i < deathActions.Count; ++i) {
                    RemoveChild(deathActions[i]);
                }
                deathActions.Clear();
            }
        }
    }
}
