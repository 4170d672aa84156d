/*
 * Action that pushes or pops one TargetingInfo on the game model, in both its preview and its
 * committed form, chosen by the TargetAction given at construction. The action's name joins the
 * mode and the info's active golem, for example PushTargeting followed by that golem's text.
 */
namespace GolemArcana {
    using System;
    using ActionEngine;
    using ZENVORIA.Logging;

    [Serializable]
    public class TargetGolem : ActionEngine.Action {
        [NonSerialized]
        private GameModel model;
        private TargetAction targetingAction;
        private TargetingInfo targeting;

        public TargetGolem(GameModel model, TargetingInfo targeting, TargetAction action) {
            this.model = model;
            this.targeting = targeting;
            this.targetingAction = action;
            name = targetingAction.ToString() + " " + targeting.ActiveGolem;
        }

        private static ILog log = Logger.GetLogger("Action.TargetGolem");
        public override Type ResultType {
            get {
                return typeof(void);
            }
        }

        public override void Start(ActionInvocation ai) {
            // Both modes make the preview call before the committed call, for push and for pop
            // alike.
            if (targetingAction == TargetAction.PushTargeting) {
                model.PushTargetingInfoPreview(targeting);
                model.PushTargetingInfo(targeting);
            } else if (targetingAction == TargetAction.PopTargeting) {
                model.RemoveTargetingInfoPreview(targeting);
                model.RemoveTargetingInfo(targeting);
            } else {
                log.Error("Targeting Action set to unknown state " + targetingAction.ToString());
                ai.Return(false);
            }

            ai.Return(true);
        }

        public enum TargetAction {
            PushTargeting,
            PopTargeting
        }
    }
}
