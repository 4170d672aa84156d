using System;
using System.Collections;

namespace ActionEngine {

    /// <summary>
    /// This is a dictionary specific to Actions.  It is completely keyed on
    /// a human language summary and consists of conditional actions that
    /// must pass for the key to be used.  There may be any number of conditionals.
    /// The first pass is used and is returned by a call to ShortDescription.
    /// If none pass, the first is returned.
    /// </summary>
    [Serializable]
    public class ConditionalDescription : Action {
        private int currentChild;

        /// <summary>
        /// Empty constructor for FromJSON use
        /// </summary>
        public ConditionalDescription() : base()
        {
        }

        public string Description { get; private set; }

        public bool PassedConditionals { get; private set; }

        public override Type ResultType {
            get {
                return typeof(bool);
            }
        }

        public override void FromJSON(ActionEnvironment environment, Hashtable json) {
            if (json == null)
                return;

            if (json.ContainsKey("name"))
                name = (string)json["name"];

            // Load all other children
            if (json.ContainsKey("conditions"))
                AddChildren(environment.CreateActionsFromJson((ArrayList)json["conditions"]));

            // Load short description
            if (json.ContainsKey("description"))
                Description = (string)json["description"];
        }

        public override void Start (ActionInvocation ai)
        {
            // With no conditions the description always counts as passed.
            if(ChildCount==0) { 
				PassedConditionals = true;
                ai.Return(true);
                return;
			}

            PassedConditionals = false;
            // Reset on every Start so the same instance can be evaluated again, unlike
            // CompositeAction.
            currentChild = 0;
            InvokeAndAdvance(ai);
        }

        public override void Continue (ActionInvocation ai, object result)
        {
            // Any result that is not a boolean true, including null or an int, counts as a failed
            // condition.
            PassedConditionals = ToBool(result);
            if (!PassedConditionals) {
                // The invocation returns true even when a condition fails; the outcome is only
                // visible through PassedConditionals.
                ai.Return(true);
                return;
            }

            // Conditions are ANDed with short-circuit: evaluation stops at the first failing one.
            if (InvokeAndAdvance(ai)) {
                ai.Return(true);
            }
        }

        private bool InvokeAndAdvance(ActionInvocation ai) {
            if (currentChild < ChildCount) {
                ai.Invoke(children[currentChild++]);
				return false;
            }
			return true;
		}

        private bool ToBool(object result) {
            if (result == null)
                return false;
            else if(result is bool)
                return (bool)result;

            return false;
        }
    }
}
