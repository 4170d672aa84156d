/*
 * Spawns the construct named by a relic into the relic's current region and then starts that
 * construct's passive ability. Start resets the state and invokes the parent-relic getter built in
 * FromJSON. Continue checks the relic, yields on a coroutine that polls the region until a
 * construct appears, and asks the game model to create one. Resume runs the passive the first
 * time; on the following call it removes the passive's targeting info and returns true.
 * hasStartedPassive is what tells those two Resume calls apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using ActionEngine;

namespace GolemArcana
{
    [Serializable]
    [ActionExposed]
    [ActionCapture(Note = "Creates a construct and places it in the relic's current region.", Category = "Verb")]
    public class CreateConstruct : ActionEngine.Action
    {
        [NonSerialized]
        GameModel gameModel;
        Relic parentRelic;
        Region targetRegion;
        Construct createdConstruct;
        /// <summary>
        /// Built from the "parentRelic" entry and stays null when that entry is absent.
        /// </summary>
        protected ActionEngine.Action getTarget;
        private bool hasStartedPassive = false;

        /// <summary>
        /// Pushed onto the game model in RunConstructPassive and removed again in the Resume call
        /// that follows.
        /// </summary>
        TargetingInfo passiveTargeting;

        public CreateConstruct() {            
        }

        /// <summary>
        /// For inspector
        /// </summary>
        /// <param name="parentRelic">Parent relic.</param>
        public void CreateConstructParamData(Relic parentRelic) {            
        }

        public override Type ResultType {
            get {
                return typeof(bool);
            }
        }

        public override void FromJSON(ActionEnvironment environment, Hashtable json) {
            ConditionalDescriptionFromJSON(environment, json);
            json = ((Hashtable)json["params"]);
            GetTarget(environment, json);
            this.name = "CreateConstruct";
        }

        protected void GetTarget(ActionEnvironment environment, Hashtable json) {
            Hashtable targetJSON = (Hashtable)json["parentRelic"];
            if (targetJSON != null) {
                getTarget = environment.CreateActionFromJson(targetJSON);
                getTarget.Name = "CreateConstruct.GetTarget";
            }
        }

        #region implemented abstract members of Action

        /// <summary>
        /// Every field is cleared, so a rerun starts from the relic lookup again.
        /// </summary>
        public override void Start(ActionInvocation ai) {
            parentRelic = null;
            createdConstruct = null;
            targetRegion = null;
            hasStartedPassive = false;

            ai.Invoke(this.getTarget);
        }

        public override void Continue(ActionInvocation ai, object result) {
            log.Info(Name + "continue" + result);
            // A null relic means this is the result of getTarget, the first Continue.
            if (parentRelic == null) {
                
                parentRelic = result as Relic;
                
                targetRegion = parentRelic != null ? parentRelic.CurrentLocation : null;
                gameModel = parentRelic != null ? parentRelic.ActiveModel : null;

                // Fails when the relic is missing, has no region, names no construct, or its
                // region already holds a construct.
                if(parentRelic == null || targetRegion == null || string.IsNullOrEmpty(parentRelic.SpawnedConstruct) || targetRegion.ContainsConstruct()) {
                    log.Error("CreateConstruct expects a valid relic, spawn location, and construct FigureNumber!");
                    ai.Return(false);
                    return;
                }
            }            

            if(createdConstruct == null) {
                // The polling coroutine is started before the creation request. Because the region
                // was just checked to be empty, it waits at least until the construct shows up.
                ai.Yield(gameModel.StartCoroutine(DelayForConstructCreation()));
                gameModel.CreateConstruct(parentRelic.SpawnedConstruct, parentRelic.Army.GUID, parentRelic.PID, targetRegion.PID, -1, Network.player.guid);
            }
            else {
                log.Error("Create construct has ALREADY created a construct?");
                ai.Return(false);
            }
        }

        public override void Resume(ActionInvocation ai) {
            log.Info(Name + " resume Complete!");

            if(!hasStartedPassive) {
                RunConstructPassive(ai);
            }
            else {
                gameModel.RemoveTargetingInfo(passiveTargeting);
                ai.Return(true);
            }
        }
        #endregion

        /// <summary>
        /// Completes only once a construct appears in the region, and stores that construct for the
        /// passive step.
        /// </summary>
        public IEnumerator DelayForConstructCreation() {
            while (!targetRegion.ContainsConstruct()) {
                yield return null;
            }
            createdConstruct = targetRegion.GetConstruct();
        }

        /// <summary>
        /// hasStartedPassive is set before anything else, so even an early return here counts as
        /// the passive step having run.
        /// </summary>
        protected void RunConstructPassive(ActionInvocation ai) {
            hasStartedPassive = true;
            if (createdConstruct.passiveAbility == null || !createdConstruct.passiveAbility.IsValid) {
                log.Debug(createdConstruct.Name + " has no passive ability");
                ai.Return(true);
                return;
            }
            
            Ability passive = createdConstruct.passiveAbility;

            //In cases where the construct extends a relic, the base Construct passiveInitalized is never used yet
            if (createdConstruct.passiveInitalized) {
                log.Debug(createdConstruct.Name + " has already initialized their passive " + passive.Name);
                ai.Return(true);
                return;
            }
                        
            ICombatParticipant constructActor = ICombatParticipantHelperMethods.TargetableParticipant(createdConstruct);
            if (constructActor == null) {
                log.Error(String.Format("Actor {0} of Type {1} with Passive ability {2} has no TargetableParticipant", createdConstruct.Name, EnumHelperMethods.Name(createdConstruct.ParticipantType), passive.Name));
                ai.Return(true);
                return;
            }

            passiveTargeting = new TargetingInfo(gameModel, passive, 1);
            passiveTargeting.SetTarget(constructActor, true);
            gameModel.PushTargetingInfo(passiveTargeting);

            // The passive is evaluated against the construct itself as the only target.
            ai.Yield(gameModel.StartCoroutine(gameModel.EvaluateActiveAbility(passiveTargeting, false, false)));

            createdConstruct.passiveInitalized = true;
        }
    }
}
