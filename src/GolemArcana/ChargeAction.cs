/*
 * Carries out the movement side of a melee charge. It finds a walking path from the attacker to
 * the target region, decides which defenders in that region are pushed out and where to, and
 * stores the result as ChargeData on the current targeting info. Start clears the state and yields
 * on a coroutine. The coroutine waits a frame, asks the map for a path and polls until
 * FinishChargePath sets chargePathReady. Resume then copies the hit results from the model's last
 * targeting info, rolls the displacements, and hands off to DoDisplacement.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using ActionEngine;

namespace GolemArcana
{
    [System.Serializable]
    [ActionCapture(Note = "Combine a melee attack with the golem's walk movement to attempt to charge a fully occupied region.", Category = "Verb")]
    [ActionExposed]
    public class ChargeAction : ActionEngine.Action
    {
        private Golem attacker;
        private Region startRegion;
        private Region targetRegion;

        [NonSerialized]
        private GameModel gameModel;

        //These are updated after we find the charge path

        private List<Region> chargePath = new List<Region>();
        /// <summary>
        /// Stays false until the pathfinding callback has stored its result. An empty path still
        /// sets it, so the polling loop ends either way.
        /// </summary>
        private bool chargePathReady;
        /// <summary>
        /// Maps each pushed golem to the region it is pushed into. Dictionary.Add throws if the
        /// same golem is added twice.
        /// </summary>
        private Dictionary<Golem, Region> targetDisplacementActions = new Dictionary<Golem, Region>();


        public ChargeAction(ChargeAbility chargeAbility, Golem attacker, Ability meleeAbility, Region startRegion, Region targetRegion) : base("ChargeAction") {
            this.attacker = attacker;
            this.startRegion = startRegion;
            this.targetRegion = targetRegion;
            gameModel = attacker.ActiveModel;
            Name = "Charge (" + meleeAbility.Name + ")";
        }

        public override Type ResultType {
            get {
                return typeof(bool);
            }
        }

        public override void Start(ActionInvocation ai) {
            PerformCharge(ai);
        }        

        /// <summary>
        /// Waits one frame, then requests a path with a callback and polls until the callback
        /// has delivered its result into chargePath, even when that result is empty.
        /// </summary>
        IEnumerator DelayForChargePath() {
            yield return null;

            MovementType moveType = attacker.GetGolemMovementType(0);

            // The path comes back through FinishChargePath instead of a return value.
            gameModel.activeMap.FindPath(this.FinishChargePath, attacker, moveType, 1, 0, attacker.MoveIsDiagonal(moveType), targetRegion, true);

            while (!this.chargePathReady) {                
                yield return null;
            }
        }

        void FinishChargePath(PathResult path) {
            chargePath = path.regionList;
            chargePathReady = true;
        }

        public override void Continue(ActionInvocation ai, object result) {
            ai.Return(true);            
        }

        /// <summary>
        /// Runs after the path coroutine completes. The path must end at the charged region, and
        /// the region just before it is where the attacker stops; e.g. path [A, B, T] gives T as
        /// startTargetRegion and B as goalRegion.
        /// </summary>
        public override void Resume(ActionInvocation ai) {
                        
            //Make sure we actually have a valid charge path!
            if(!chargePath.Contains(targetRegion)) {
                log.Warn("PerformCharge: The charge path was missing the final target region! Adding it to the end of the list");
                chargePath.Add(targetRegion);
            }
            // At least two regions are needed to take both the last and the second-to-last entries
            // below.
            if (chargePath.Count < 2) {
                log.Error("PerformCharge: The charge path only has " + chargePath.Count + " regions");
                ai.Return(true);
                return;                
            }

            Region startTargetRegion = chargePath[chargePath.Count - 1];
            Region goalRegion = chargePath[chargePath.Count - 2];
            
            //we need to cache and evaluate displacements here
            TargetingInfo attackerTargeting = GameModelAccessors.TargetInfo;

            TargetingInfo backTargetingInfo = gameModel.lastTargetInfo;
            
            //copy the push data, since we don't actually use any results from the automatic knockback
            attackerTargeting.pushData = backTargetingInfo.pushData;

            //Now check for dislocation and record the results
            

            for (int i = 0; i < attackerTargeting.Targets.Count; i++) {
                TargetingInfo.TargetInfo backupInfo = attackerTargeting.Targets[i];
                // Pairs each target with the entry at the same index in the last targeting info,
                // so both lists are expected to list targets in the same order.
                TargetingInfo.TargetInfo disInfo = backTargetingInfo.Targets[i];

                backupInfo.getToHit = disInfo.getToHit;
                backupInfo.success = disInfo.success;
                backupInfo.cachedToHit = disInfo.cachedToHit;

                Golem targetGolem = backupInfo.target as Golem;
                
                //World relics don't get dislocated
                if (targetGolem == null || !targetGolem.Alive || !startTargetRegion.ContainsGolem(targetGolem) || backupInfo.target is Construct) {
                    continue;
                }

                GolemClass attackClass = attacker.CurrentDisplacementOffenseClass;
                GolemClass defenseClass = targetGolem.CurrentDisplacementDefenseClass;

                log.Warn("Checking displacement for target: " + targetGolem.Name + ", offenseClass: " + attackClass + ", defenseClass: " + defenseClass);
                bool displace = Rules.CheckIfDisplacementAllowed(attacker, targetGolem, attackerTargeting.primaryDieRoll, backupInfo.cachedToHit);
                // A push needs both an allowed displacement roll and a recorded hit; a success
                // that is null counts as no hit.
                if (displace && backupInfo.success.HasValue && backupInfo.success.Value) {
                    //We need to push it a random direction, in most cases
                    Vector3 direction = Rules.GetRandomDirection(gameModel.activeMap, targetGolem, targetGolem.CurrentLocation);
                    // The push direction is random, and the destination is worked out from the
                    // attacker's stopping region.
                    Region displacedRegion = Rules.GetDisplacementRegionDirectional(attackerTargeting.ActiveAbility, PushBehavior.PushBehavior_Random, gameModel.activeMap, attacker, goalRegion, targetGolem, this.targetRegion, targetGolem, targetRegion, direction);
                    //Now that we've figured out where to push, we can finally save the result to the displacement dictionary
                    attackerTargeting.outcomeStrings.Add(targetGolem.Name + " displaced to " + displacedRegion.Name + "\n");
                    targetDisplacementActions.Add(targetGolem, displacedRegion);
                }
            }
            log.Info("Charge action complete");
            
            DoDisplacement(ai);
        }        

        void PerformCharge(ActionInvocation ai) {
            targetDisplacementActions.Clear();
            chargePath.Clear();
            chargePathReady = false;
            ai.Yield(gameModel.StartCoroutine(DelayForChargePath()));            
        }

        /// <summary>
        /// The attacker and targeting are read from GameModelAccessors here rather than from the
        /// fields, and the regions are taken from the same end of chargePath that Resume used.
        /// </summary>
        void DoDisplacement(ActionInvocation ai) {
            Golem attacker = GameModelAccessors.ActiveGolem;
            TargetingInfo attackerTargeting = GameModelAccessors.TargetInfo;

            Region startTargetRegion = chargePath[chargePath.Count - 1];
            Region goalRegion = chargePath[chargePath.Count - 2];
                        
            attacker.GameRep.ShowFloatie(Localize.Strings.T("CHARGE"), Constants.WHITE_COLOR);
            // The charged region is stored as goalRegion and the stopping region as
            // adjacentRegion.
            attackerTargeting.chargeData = new ChargeData(attackerTargeting.ActiveAbility, attacker, startTargetRegion, goalRegion);

            //Now call back into the presentation layer in order to cause all of the movement
            List<Golem> keys = new List<Golem>(targetDisplacementActions.Keys);
            for (int i = 0; i < keys.Count; i++) {
                Golem target = keys[i];
                Region displacementRegion = targetDisplacementActions[target];

                attackerTargeting.chargeData.AddTarget(target, displacementRegion);
                // The attacker can appear among the keys but gets no PUSHED floatie.
                if (target != attacker) {
                    target.GameRep.ShowFloatie(Localize.Strings.T("PUSHED"), Constants.WHITE_COLOR);
                }                        
            }
            
            ai.Return(true);
        }        

        [Serializable]
        public class ChargeData {
            public Ability ability;
            public Golem attacker;
            public Region goalRegion;
            public Region adjacentRegion;
            public Dictionary<Golem, Region> targets = new Dictionary<Golem, Region>();

            public ChargeData(Ability ability, Golem attacker, Region goalRegion, Region adjacentRegion) {
                this.ability = ability;
                this.attacker = attacker;
                this.goalRegion = goalRegion;
                this.adjacentRegion = adjacentRegion;
            }

            public void AddTarget(Golem target, Region displacementRegion) {
                // Throws on a duplicate target, in the same way as the dictionary it is copied
                // from.
                this.targets.Add(target, displacementRegion);
            }            
        }
    }
}
