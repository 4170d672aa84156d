/*
 * Action that queues a teleport rather than moving anything itself. It reads a target-getting
 * action and a RegionCover from JSON, invokes that action, and when the result is a live Golem
 * records a TeleportData with the current ability, the active golem as attacker, the target and
 * the cover on the target model's current TargetingInfo. A missing or dead target makes the action
 * return false without recording anything.
 */
namespace GolemArcana {
    using System;
    using System.Collections;
    using ActionEngine;
    using ZENVORIA.Logging;

    [Serializable]
    [ActionExposed]
    [ActionCapture(
         Note="Teleport the target golem N region(s) according to teleport valid tiles",
         Category="Verb"
        )]
    public class Teleport : ActionEngine.Action {
        private Golem target;
        [NonSerialized]
        private GameModel model;
        private ActionEngine.Action getTarget;
        private RegionCover regionCover;

        public Teleport() { }

        public void TeleportParamData(Golem target, RegionCover regionCover) {
        }

        public override Type ResultType { 
            get {
                return typeof(void);
            } 
        }
        
        public override void FromJSON(ActionEnvironment environment, Hashtable json) {
            ConditionalDescriptionFromJSON(environment, json);
            // Everything after the conditional description is read from the nested params table;
            // regionCover must be the exact name of a RegionCover member, or Enum.Parse throws.
            json = (Hashtable) json["params"];
            getTarget = environment.CreateActionFromJson((Hashtable)json["target"]);
            string coverEnum = (string)json["regionCover"];
            regionCover = (RegionCover) Enum.Parse(typeof(RegionCover), coverEnum);
            name = "Teleport";
        }
        
        public override void Start(ActionInvocation ai) {
            // Reset on every Start so Continue treats the first result it receives as the target
            // of this run.
            target = null;
            model = null;
            ai.Invoke(getTarget);
        }

        public override void Continue(ActionInvocation ai, object result) {
            if (target == null) {
                target = result as Golem;
                // A result that is not a Golem becomes null through the as cast, so it fails the
                // same way as a dead target.
                if (target == null || !target.Alive) {
                    log.Info("Teleport failed, target is dead!");
                    ai.Return(false);
                    return;
                }
            }
            DoTeleport(ai);
            ai.Return(true);
        }

        public override void Resume(ActionInvocation ai) {
            ai.Return(true);
        }

        public class TeleportData {
            public Ability ability;
            public Golem attacker;
            public Golem target;
            public RegionCover regionCover;

            public TeleportData(Ability ability, Golem attacker, Golem target, RegionCover regionCover) {
                this.ability = ability;
                this.attacker = attacker;
                this.target = target;
                this.regionCover = regionCover;
            }
        }

        private void DoTeleport(ActionInvocation ai) {
            // Both the model and its current TargetingInfo are taken from the target golem, while
            // the attacker is whichever golem is active globally.
            model = target.ActiveModel;
            TargetingInfo info = model.CurrentTargetInfo;
            Golem attacker = GameModelAccessors.ActiveGolem;

            info.teleportData.Add(new TeleportData(info.ActiveAbility, attacker, target, regionCover));
        }
    }
}
