using System;
using System.Collections;
using ActionEngine;

namespace GolemArcana
{
    /// <summary>
    /// Action to create a Status Effect
    /// </summary>
    [Serializable]
    [ActionEngine.ActionCapture(Note = "This applies a status effect (Event driven Outcomes with time limits). Note name all Status Effects with the \"SE\" designation", Category = "Verb")]
    [ActionEngine.ActionExposed]
    public class CreateStatusEffect : global::ActionEngine.Action
    {
        protected ActionEngine.Action getTarget;
        protected ActionEngine.Action getDuration;
        protected int? duration;
        protected Hashtable effectJSON;
        protected bool running;
        protected ICombatParticipant target;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateStatusEffect"/> class.
        /// </summary>
        public CreateStatusEffect()
        {
        }

        /// <summary>
        /// Dummy function to generate action param docs
        /// </summary>
        public void CreateStatusEffectParamData(ICombatParticipant target, Hashtable json, int duration)
        {
        }

        /// <summary>
        /// Gets the type of the result of invoking this action.
        /// </summary>
        /// <value>the type of the result.</value>
        public override Type ResultType
        {
            get { return typeof(void); }       
        }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        public int Duration
        {
            // -2 means the duration has not been resolved yet, either because getDuration has not
            // returned or because none was parsed.
            get { return duration == null ? -2 : (int)duration; }
            set { duration = value; }
        }

        /// <summary>
        /// Intiialize this instance of the action from JSON
        /// </summary>
        /// <param name="environment">the ActionEnvironment.</param>
        /// <param name="json">the JSON to parse to fill in parameters of this action.</param>
        override public void FromJSON(ActionEngine.ActionEnvironment environment, Hashtable json)
        {            
            // Reads the conditional description from the outer object before json is narrowed to
            // "params".
            ConditionalDescriptionFromJSON(environment, json);
            json = (Hashtable)json["params"];
            getTarget = environment.CreateActionFromJson((Hashtable)json["target"]);
            getTarget.Name = "CreateStatusEffect.GetTarget";
            effectJSON = (Hashtable)json["json"];
            name = "CreateStatusEffect: " + (string)json["name"];
            GetDuration(environment, json);
        }

        /// <summary>
        /// Gets the duration.
        /// </summary>
        protected void GetDuration(ActionEngine.ActionEnvironment environment, Hashtable json)
        {
            object durationObj = json["duration"];
            // A plain JSON number is parsed as a double and truncated to a fixed int duration, so
            // 2.7 becomes 2. Any other value is treated as a nested action that produces the
            // duration at run time.
            if (durationObj.GetType() == typeof(double))
            {
                duration = (int)(double)durationObj;
            }
            else
            {
                getDuration = environment.CreateActionFromJson((Hashtable)durationObj);
                getDuration.Name = "CreateStatusEffect.GetDuration";
            }
        }

        /// <summary>
        /// Start this instance of the action.
        /// </summary>
        /// <param name="ai">the ActionInvocation.</param>
        override public void Start(ActionEngine.ActionInvocation ai)
        {
            running = false;
            target = null;
            // Only a computed duration is cleared; a fixed duration from JSON has to survive
            // between runs.
            if (getDuration != null)
            {
                duration = null;
            }
            ai.Invoke(getTarget);
        }

        /// <summary>
        /// Invoked when a sub action completes.
        /// </summary>
        /// <param name="ai">the ActionInvocation.</param>
        /// <param name="result">the result of the completed action</param>
        override public void Continue(ActionEngine.ActionInvocation ai, object result)
        {
            if (target == null)
            {
                target = result as ICombatParticipant;
                // If the duration is still null here, getDuration must exist, because GetDuration
                // always sets one or the other.
                if (duration == null && target != null)
                {
                    ai.Invoke(getDuration);
                    return;
                }
            }
            else if (duration == null)
            {
                duration = (int)result;
            }

            // running separates the first pass, which builds and invokes the effect, from the
            // return of the StatusEffect action, which ends this action with true.
            if (!running)
            {
                string errors = string.Empty;
                if (target == null)
                {
                    errors += " NULL target";
                }
                if (effectJSON == null)
                {
                    errors += " NULL JSON";
                }
                if (duration == null)
                {
                    errors += " invalid duration";
                }
                if (string.IsNullOrEmpty(errors))
                {
                    Ability sourceAbility = ActionInvocationHelperMethods.GetParentAbility(ai);
                    // Falls back to the triggering ability when this action is not running under
                    // an ability.
                    if (sourceAbility == null)
                    {
                        sourceAbility = GameModelAccessors.TriggeringAbility;
                        log.Debug(string.Format("Could not determine source ability, using TriggeringAbility {0}", sourceAbility.Name));
                    }
                    StatusEffect statusEffect = new StatusEffect(sourceAbility);
                    statusEffect.InitalizeWithJSON(target, (int)duration, effectJSON);
                    // OnCreate is set before the effect is invoked, so its creation outcomes run
                    // as soon as it is invoked.
                    statusEffect.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnCreate, null);
                    statusEffect.Floatie = Floatie;
                    GameModelAccessors.AutoCreateBlessingCurseEffect();
                    GameModelAccessors.FlagNewStatusEffectCreated(statusEffect);
                    running = true;
                    ai.Invoke(statusEffect);
                }
                else
                {
                    // Any missing input is logged and the action returns false; no effect is
                    // created.
                    log.Error(string.Format("CreateStatusEffect called with{0}", errors));
                    ai.Return(false);
                }
            }
            else
            {
                ai.Return(true);
            }
        }
    }
}
