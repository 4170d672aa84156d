/*
 * Action that sets an ability's IsRunning flag to the value fixed at construction and returns true
 * at once, without invoking any child.
 */
namespace GolemArcana {
    using System;
    using ActionEngine;
    using ZENVORIA.Logging;

    [Serializable]
    public class SetIsRunning : ActionEngine.Action {
        private Ability ability;
        private bool value;

        public SetIsRunning(Ability ability, bool value) {
            this.ability = ability;
            this.value = value;
        }

        private static ILog log = Logger.GetLogger("Action.SetIsRunning");
        public override Type ResultType {
            get { return typeof(void); }
        }

        public override void Start(ActionInvocation ai) {
            ability.IsRunning = value;
            ai.Return(true);
        }
    }
}
