/*
 * Runs a status effect as an ActionEngine action. Outcomes are stored per StatusEffectEvent, and a
 * caller picks one with SetCurrentEvent and hands the returned instance to the engine. Start
 * prepares the event: it checks that the effect is alive and that a golem target is living, and it
 * pushes or borrows targeting info on the game model. Outcomes then run one at a time through
 * Start and Continue, followed by the source ability's pending damage and death actions.
 * FinishCurrentEvent handles the aftermath, such as entering each golem of a region, counting
 * duration down and destroying on expiry. It then undoes the targeting changes and restores from a
 * stack any event interrupted by a nested SetCurrentEvent before returning to the engine.
 */
using System;
using GolemArcana;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using ActionEngine;
using UnityEngine;
using ZENVORIA.Logging;

namespace GolemArcana
{
    [Serializable]
    public class StatusEffect : ActionEngine.Action
    { //an Action for triggering behaviors
        [NonSerialized]
        private static ILog log = ZENVORIA.Logging.Logger.GetLogger("StatusEffect");
        /// <summary>
        /// Sizes eventActions, so any event whose integer value is 31 or more is rejected by
        /// GetStatusEvents and HasStatusEvent; RemoveOutcome visits this many enum values.
        /// </summary>
        private static int eventCount = 31;
        /// <summary>
        /// Shared across all instances; each constructor call takes the current value and
        /// increments it, so ids start at 0 in construction order.
        /// </summary>
        private static int SE_NEXT_GUID = 0;

        public override Type ResultType
        { //get our result type
            get { return typeof(void); }
        }
        private int guid;
        
        protected Ability source;
        /// <summary>
        /// The effect that was active when this one was built, or this instance itself when none
        /// was.
        /// </summary>
        protected StatusEffect statusEffectSource;
        private ICombatParticipant target;
        /// <summary>
        /// The enum's default value means unset: AgesOnTurn reports it as OnCreatorTurn, and
        /// PrepareCurrentEvent may fill it in during OnCreate.
        /// </summary>
        private StatusEffectAges agesOnTurn;
        private StatusEffectType type;
        private int duration;
        
        /// <summary>
        /// One outcome list per event, indexed by the event's integer value; the constructor
        /// creates every list, so none is null afterwards.
        /// </summary>
        private List<Outcome>[] eventActions; //store our outcome for each event

        public StatusEffect(Ability source)
        {
            this.source = source;
            StatusEffect activeEffect = GameModelAccessors.ActiveStatusEffect;
            if (activeEffect == null)
            {
                log.Warn("Status Effect being created with no ActiveStatusEffect available. Setting self as statusEffectSource");
                activeEffect = this;
            }
            statusEffectSource = activeEffect;
            eventActions = new List<Outcome>[eventCount];
            for (int i = 0; i < eventCount; i++)
            {
                eventActions[i] = new List<Outcome>();
            }
            // Ids come from construction order alone and are not tied to the source or target.
            guid = SE_NEXT_GUID++;
        }

        public int GUID
        {
            get { return guid; }
        }

        public Ability Source
        {
            get { return source; }
        }

        public ICombatParticipant Creator
        {
            get { return source.Owner; }
        }

        public ICombatParticipant CreatorCurrentLocation
        {
            // Reads through the source ability's owner, so it needs a source that has an owner.
            get { return source.Owner.CurrentLocation; }
        }

        public StatusEffect StatusEffectSource
        {
            get { return statusEffectSource; }
        }

        public ICombatParticipant Target
        {
            get { return target; }
        }

        public string StatModSourceName
        {
            get { return name; }
        }
        public string StatModSourceNameLocalize
        {
            get { return Source.StatModSourceNameLocalize; }
        }

        public string StatModSourceDescription
        {
            get { return Source.StatModSourceDescription; }
        }
        public string StatModSourceDescriptionLocalize
        {
            get { return Source.StatModSourceDescriptionLocalize; }
        }

        public Army ActiveArmyDuringCreation { get; private set; }

        public bool IsCreated { get; private set; }

        public StatusEffectAges AgesOnTurn
        {
            // An unset value is reported as OnCreatorTurn without being stored.
            get { return agesOnTurn == default(StatusEffectAges) ? StatusEffectAges.StatusEffectAges_OnCreatorTurn : agesOnTurn; }
        }

        public StatusEffectType EffectType
        {
            get { return type; }
        }

        public void OverrideStatusEffectType(StatusEffectType type)
        {
            this.type = type;
        }

        public int Duration
        {
            get { return duration; }
        }

        /// <summary>
        /// False for negative durations, which never count down. The alive flag turns false once
        /// OnDestroy is prepared after expiry.
        /// </summary>
        private bool ages = true;
        private bool alive = true;
        public bool Alive
        {
            get { return alive; }
        }

        /// <summary>
        /// Gates the countdown and the expiry checks in FinishCurrentEvent, so dead or non-aging
        /// effects are never destroyed by expiry there.
        /// </summary>
        private bool CanAge { get { return alive && ages; } }

        public void InitalizeWithJSON(ICombatParticipant target, int duration, Hashtable json)
        {
            // FromJSON may set name and other fields by reflection. The name is then prefixed with
            // the source's name, so source Fireball and name Burn give Fireball: (Burn).
            FromJSON(json);
            name = String.Format("{0}: ({1})", source.Name, name);
            SetTarget(target);
            SetDuration(duration);
        }

        public void Initialize(string name, ICombatParticipant target, int duration, Army currentArmy, StatusEffectAges agesOnTurn, StatusEffectType type, string description = "")
        {
            this.name = name;
            this.agesOnTurn = agesOnTurn;
            this.ActiveArmyDuringCreation = currentArmy;
            this.type = type;
            this.ShortDescription = description;

            SetTarget(target);
            SetDuration(duration);
        }

        private void SetDuration(int duration)
        {
            this.duration = duration;
            // A duration of 0 still ages, so it counts as already expired: finishing
            // OnCreateFinish then destroys the effect at once.
            ages = this.duration >= 0; //durations < 0 don't age
        }

        public void SetTarget(ICombatParticipant target)
        {
            // Registers the effect with the target's army before storing the target; Remove later
            // undoes this through the same army.
            target.Army.AddStatusEffect(this);
            this.target = target;
        }

        /// <summary>
        /// COUNT is the sentinel for no event in progress; SetCurrentEvent only saves state when
        /// this differs from it.
        /// </summary>
        private StatusEffectEvent currentEvent = StatusEffectEvent.StatusEffectEvent_COUNT;
        private List<Outcome> currentEvents;
        private ICombatParticipant currentEventTarget;
        private TargetingInfo targetInfo;

        [Serializable]
        private struct EventNode
        {
            public StatusEffectEvent eventType;
            public List<Outcome> events;
            public ICombatParticipant target;
            public TargetingInfo targetInfo;

            public EventNode(StatusEffectEvent eventType, List<Outcome> events, ICombatParticipant target, TargetingInfo targetInfo)
            {
                this.eventType = eventType;
                // Copies the remaining outcomes, so the snapshot keeps what was left when the
                // event was interrupted.
                this.events = events == null ? null : new List<Outcome>(events);
                this.target = target;
                this.targetInfo = targetInfo;
            }
        }

        /// <summary>
        /// Holds events interrupted by nested SetCurrentEvent calls. FinishCurrentEvent pops one
        /// back each time an event ends, so events resume last in, first out.
        /// </summary>
        private Stack<EventNode> processingEvents = new Stack<EventNode>();
        public StatusEffect SetCurrentEvent(StatusEffectEvent statusEvent, ICombatParticipant target = null)
        {
            // An event in progress is saved rather than overwritten, for example OnCreate while
            // its region's golems receive OnEnter.
            if (currentEvent != StatusEffectEvent.StatusEffectEvent_COUNT)
            {
                processingEvents.Push(new EventNode(currentEvent, currentEvents, currentEventTarget, targetInfo));
            }
            ResetCurrentEventData();
            currentEvent = statusEvent;
            currentEventTarget = target;
            // For these events any target argument is discarded and the effect's own target is
            // used; other events keep the given target, which may be null.
            switch (currentEvent)
            {
                case StatusEffectEvent.StatusEffectEvent_OnCreate:
                    // Cleared so the OnCreateFinish that follows this creation is not skipped by
                    // Start.
                    IsCreated = false;
                    currentEventTarget = this.target;
                    break;
                case StatusEffectEvent.StatusEffectEvent_OnTick:
                case StatusEffectEvent.StatusEffectEvent_OnDestroy:
                case StatusEffectEvent.StatusEffectEvent_OnAge:
                    currentEventTarget = this.target;
                    break;
            }
            String targetName = currentEventTarget == null ? "NULL target" : "target " + currentEventTarget.Name;
            log.Debug(name + " set current event " + currentEvent.Name() + " with " + targetName);

            // Returns this instance so callers can pass it straight to ai.Invoke.
            return this;
        }

        public override void Start(ActionInvocation ai)
        {
            // A repeated OnCreateFinish after creation has finished returns at once, with no
            // outcomes and no cleanup.
            if (currentEvent == StatusEffectEvent.StatusEffectEvent_OnCreateFinish && IsCreated)
            {
                ai.Return(true);
                return;
            }


            // When preparation fails, FinishCurrentEvent still runs, so event follow-ups and the
            // restore of interrupted events still happen.
            if (!PrepareCurrentEvent())
            {
                FinishCurrentEvent(ai);
                return;
            }

            ProcessNextAction(ai);
        }

        public override void Continue(ActionInvocation ai, object result)
        {
            // Called after each invoked action returns; the result is ignored and the next action
            // is taken.
            ProcessNextAction(ai);
        }

        private void ProcessNextAction(ActionInvocation ai)
        {
            ActionEngine.Action followup = GetNextCurrentEventAction();
            if (followup != null)
            {
                ai.Invoke(followup);
            }
            else
            { //no more actions, clear this outcome
                FinishCurrentEvent(ai);
            }
        }

        /// <summary>
        /// Only tells whether outcomes are stored. Out-of-range values return false without
        /// logging, unlike GetStatusEvents.
        /// </summary>
        public bool HasStatusEvent(StatusEffectEvent statusEvent)
        {
            int valueIndex = (int)statusEvent;
            if ((valueIndex < 0) || (valueIndex >= eventActions.Length) || (eventActions[valueIndex] == null))
            {
                return false;
            }
            return eventActions[valueIndex].Count > 0;
        }

        private bool PrepareCurrentEvent()
        {
            // Expiry applies only to effects that age. An expired but still alive effect can still
            // run events, and preparing OnDestroy marks it dead, after which every event is
            // refused.
            if (ages && duration <= 0)
            {
                if (!alive)
                {
                    log.Warn(name + " has expired and cannot trigger " + currentEvent.ToString());
                    return false;
                }
                if (currentEvent == StatusEffectEvent.StatusEffectEvent_OnDestroy)
                {//this is our last event
                    alive = false;
                }
            }
            // An effect created while another status effect is active, with no age rule set, ages
            // on its target's turn instead of the creator's.
            if (agesOnTurn == default(StatusEffectAges) && currentEvent == StatusEffectEvent.StatusEffectEvent_OnCreate)
            {
                if (GameModelAccessors.ActiveStatusEffect != null)
                {
                    agesOnTurn = StatusEffectAges.StatusEffectAges_OnTargetTurn;
                }
            }

            List<Outcome> events;
            if (!GetStatusEvents(currentEvent, out events))
            {
                return false;
            }

            // With an event target, a fresh TargetingInfo is pushed on that target's model,
            // recording the previously active effect as the trigger; FinishCurrentEvent removes it
            // again.
            if (currentEventTarget != null)
            {//create a new targetting info for all events 
                // Returns before any targeting info is pushed, so FinishCurrentEvent has nothing
                // to remove.
                if (currentEventTarget is Golem && !(currentEventTarget as Golem).Alive)
                {//don't perform anything on dead golems
                    return false;
                }
                GameModel model = currentEventTarget.ActiveModel;
                this.targetInfo = new TargetingInfo(model, source, 0);
                this.targetInfo.TriggeringStatusEffect = model.CurrentTargetInfo != null ? model.CurrentTargetInfo.ActiveStatusEffect : null;
                this.targetInfo.ActiveStatusEffect = this;
                ICombatParticipant participant = ICombatParticipantHelperMethods.TargetableParticipant(currentEventTarget);
                this.targetInfo.SetTarget(participant, true);
                model.PushTargetingInfo(this.targetInfo);
            }
            else if (target.ActiveModel.CurrentTargetInfo != null)
            {
                // Without an event target, the model's current targeting info is borrowed. This
                // effect becomes active and the previous active one is kept as trigger, which
                // FinishCurrentEvent swaps back.
                target.ActiveModel.CurrentTargetInfo.TriggeringStatusEffect = target.ActiveModel.CurrentTargetInfo.ActiveStatusEffect;
                target.ActiveModel.CurrentTargetInfo.ActiveStatusEffect = this;
            }

            // Copies the stored list, because outcomes are consumed by removal as they run and the
            // stored ones must remain for later firings.
            currentEvents = new List<Outcome>(events);

            // An empty list returns false after targeting info was pushed, so FinishCurrentEvent
            // still removes it.
            if (currentEvents.Count == 0)
            {
                log.Info(String.Format("{0}: {1} has no events", name, currentEvent.Name()));
                return false;
            }
            return true;
        }

        private ActionEngine.Action GetNextCurrentEventAction()
        {
            ActionEngine.Action followup = null;
            if ((currentEvents != null) && (currentEvents.Count > 0))
            {
                // Outcomes run in the order they were added to the event.
                followup = currentEvents[0];
                currentEvents.RemoveAt(0);
            }
            else
            {//all events finished : perform damage-dealt modifications, then death processing (order required)
                // These are asked for on every call once the outcomes run out, so the event only
                // finishes when both return null.
                followup = source.GetNextDamageAction();
                if (followup == null)
                {
                    followup = source.GetNextDeathAction();
                }
            }
            return followup;
        }

        //status effect specific functionality
        [Serializable]
        private struct RegionEffectCreationHelper
        {
            private Golem[] golems;
            private int activeIndex;
            private bool active;
            private bool hasRun;

            public bool Active { get { return active; } }
            public bool HasRun { get { return hasRun; } }

            /// <summary>
            /// Returns golems in array order and skips null slots. Once the array is exhausted it
            /// sets HasRun and clears itself, so later calls return null.
            /// </summary>
            public Golem GetNext()
            {
                if (!active) {return null;}
                if (activeIndex >= golems.Length) {hasRun = true; Clear(); return null;}
                if (golems == null) {Clear(); return null;}
                while((activeIndex >= 0) && (activeIndex < golems.Length) && golems[activeIndex] == null)
                { //incase new golems have entered
                    activeIndex++;
                }
                if (activeIndex < golems.Length)
                {
                    return golems[activeIndex++];
                }
                hasRun = true;
                Clear();
                return null;
            }

            public void Set(Golem[] golems)
            {
                this.active = true;
                // Keeps the array reference rather than a copy, so slots filled in later are seen.
                this.golems = golems;
                this.activeIndex = 0;
            }

            private void Clear()
            {
                active = false;
                golems = null;
            }
        }

        /// <summary>
        /// Its HasRun flag limits the region's OnEnter pass to once per effect, even if OnCreate
        /// runs again.
        /// </summary>
        private RegionEffectCreationHelper regionCreationHelper = new RegionEffectCreationHelper();
        private void FinishCurrentEvent(ActionInvocation ai)
        {//complete the back half for the current event
            if (currentEvent == StatusEffectEvent.StatusEffectEvent_OnCreate)
            { //only require this completion the first time
                // OnCreate on a region target starts OnEnter for its golems one at a time. Each
                // OnEnter runs as a nested event, and its finish fetches the next golem until none
                // are left.
                if (currentEventTarget is Region && (target == currentEventTarget) && !regionCreationHelper.HasRun)
                {
                    Region region = target as Region;
                    if (this is Modification)
                    {
                        Modification mod = this as Modification;
                        if (mod.statisticName == "_terrainType")
                        {//when we create a region we may have to create natural effects
                            region.InitializeNaturalEffects(GameModelAccessors.Model);
                        }
                    }
                    
                    if (region.ContainsGolems())
                    {
                        regionCreationHelper.Set(region.occupyingGolems);
                        // SetCurrentEvent pushes the OnCreate state first, and the return skips
                        // cleanup, so that state survives until the nested event pops it back.
                        StatusEffect followup = SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnEnter, regionCreationHelper.GetNext());
                        ai.Invoke(followup);
                        return;
                    }
                }
            }
            else if (currentEvent == StatusEffectEvent.StatusEffectEvent_OnCreateFinish)
            {
                IsCreated = true;
                // Covers a duration of 0 at creation: the effect is destroyed right after it is
                // created.
                if (CanAge && duration <= 0)
                {
                    StatusEffect followup = SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnDestroy);
                    ai.Invoke(followup);
                    return;
                }
            }
            else if (currentEvent == StatusEffectEvent.StatusEffectEvent_OnEnter)
            {
                if (regionCreationHelper.Active)
                {
                    Golem currentGolem = regionCreationHelper.GetNext();
                    if (currentGolem != null)
                    {
                        StatusEffect followup = SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnEnter, currentGolem);
                        ai.Invoke(followup);
                        return;
                    }
                }
            }
            else if (currentEvent == StatusEffectEvent.StatusEffectEvent_OnAge)
            {
                // Negative durations never get here because CanAge is false. A duration of 2 drops
                // to 1 on the first OnAge and to 0 on the second, which chains OnDestroy.
                if (CanAge && duration >= 0)
                {
                    duration -= 1;
                    if (duration <= 0)
                    {
                        StatusEffect followup = SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnDestroy);
                        ai.Invoke(followup);
                        return;
                    }
                }
            }
            else if (currentEvent == StatusEffectEvent.StatusEffectEvent_OnDestroy)
            {
                // Deregisters from the target's army; the OnDestroy outcomes have already run by
                // this point.
                Remove();
            }

            // Undoes PrepareCurrentEvent: a pushed TargetingInfo is removed, or a borrowed one
            // gets its previous active effect back.
            if (this.targetInfo != null)
            {
                if (Model != null)
                {
                    Model.RemoveTargetingInfo(this.targetInfo);
                 }
                 else
                 {
                    log.Error(String.Format("Status Effect {0} was tracking a target, but cannot clear it due to a NULL GameModel", name));
                }
            }
            else if(currentEventTarget == null && Model != null)
            {
                TargetingInfo info = Model.CurrentTargetInfo;
                if (info != null)
                {
                    info.ActiveStatusEffect = info.TriggeringStatusEffect;
                    info.TriggeringStatusEffect = null;
                }
            }

            // Clears this event, then resumes any interrupted one with its remaining outcomes,
            // target and targeting info.
            ResetCurrentEventData();
            if (processingEvents.Count > 0)
            {
                EventNode node = processingEvents.Pop();
                currentEvent = node.eventType;
                currentEvents = node.events;
                currentEventTarget = node.target;
                targetInfo = node.targetInfo;
            }
            ai.Return(true);
            return;
        }

        private void ResetCurrentEventData()
        {
            targetInfo = null;
            currentEvents = null;
            currentEventTarget = null;
            currentEvent = StatusEffectEvent.StatusEffectEvent_COUNT;
        }

        /// <summary>
        /// Null when there is no target; the model is always taken from the effect's own target,
        /// not the event target.
        /// </summary>
        private GameModel Model { get { return target == null ? null : target.ActiveModel; } }

        public bool Remove()
        {
            return target.Army.RemoveStatusEffect(this);
        }

        //status effect outcome lists
        private bool GetStatusEvents(StatusEffectEvent statusEvent, out List<Outcome> events)
        {
            // Returns the stored list itself, so callers that add, clear or remove change the
            // effect's outcomes directly.
            events = null;
            if (eventActions == null)
            {
                log.Warn("NULL eventActions");
                return false;
            }
            int valueIndex = (int)statusEvent;
            if ((valueIndex < 0) || (valueIndex >= eventActions.Length) || (eventActions[valueIndex] == null))
            {
                log.Error("Could not find Action List for " + statusEvent);
                return false;
            }
            events = eventActions[valueIndex];
            return true;
        }
        public void AddEventOutcome(StatusEffectEvent statusEvent, Outcome action)
        {
            List<Outcome> events;
            if (!GetStatusEvents(statusEvent, out events))
            {
                return;
            }
            events.Add(action);
        }
        public void ClearEventOutcomes(StatusEffectEvent statusEvent)
        {
            List<Outcome> events;
            if (!GetStatusEvents(statusEvent, out events))
            {
                return;
            }
            events.Clear();
        }
        public void RemoveOutcome(Outcome action)
        {
            // Enum.GetValues lists values in ascending order. The first eventCount are visited,
            // and each list loses at most one occurrence of the outcome.
            StatusEffectEvent[] events = (StatusEffectEvent[])System.Enum.GetValues(typeof(StatusEffectEvent));
            for (int i = 0; i < eventCount; i++)
            {
                RemoveOutcomeFromEvent(events[i], action);
            }
        }
        public void RemoveOutcomeFromEvent(StatusEffectEvent statusEvent, Outcome action)
        {
            List<Outcome> events;
            if (!GetStatusEvents(statusEvent, out events))
            {
                return;
            }
            events.Remove(action);
        }
        public void FromJSON(Hashtable json)
        {
            Type Mtype = this.GetType();
            ActionEnvironment environment = GameModelAccessors.ActionEnvironment();

            // Conditional description fields are read from the whole table before the per-key pass
            // below.
            ConditionalDescriptionFromJSON(environment, json);
            IDictionaryEnumerator ir = json.GetEnumerator();
            while (ir.MoveNext())
            {
                String key = (String)ir.Key;
                object json_value = ir.Value;
                if (key == "eventActions")
                {
                    ParseEventActionsJSON(environment, (ArrayList)json_value);
                    continue;
                }
                // Keys other than eventActions name fields on the runtime type, so subclasses
                // receive their own fields; unknown keys are logged and skipped.
                FieldInfo fieldInfo = Utilities.GetFieldComprehensive(key, Mtype);
                if (fieldInfo == null)
                {
                    log.Warn("StatusEffect Could not find field " + key);
                    continue;
                }
                Type fieldType = fieldInfo.FieldType;
                Type valueType = json_value.GetType();
                if (fieldType.IsEnum)
                {
                    if (valueType != typeof(string))
                    {
                        log.Warn(fieldType.Name + " Enum: expected string value, recieved " + valueType.Name);
                        continue;
                    }
                    // Enum fields need the member name as a string; a name not in the enum makes
                    // Enum.Parse throw.
                    var enumValue = Enum.Parse((Type)fieldType, (String)json_value);
                    fieldInfo.SetValue(this, enumValue);
                    continue;
                }
                // All other field types are delegated, together with the logger, to the shared
                // value setter.
                JSONInterpreter_Simple.TrySetValueType(fieldInfo, this, json_value, fieldType, valueType, log);
            }
        }

        private void ParseEventActionsJSON(ActionEnvironment environment, ArrayList list)
        {
            Type statusEvents = typeof(StatusEffectEvent);
            // The foreach casts each list element to Hashtable.
            foreach (Hashtable eventActionEntry in list)
            {
                if (!eventActionEntry.ContainsKey("event"))
                {
                    log.Warn("Event Outcome entry did not contian event type");
                    continue;
                }
                String eventString = (String)eventActionEntry["event"];
                // Event names in the JSON omit the enum prefix, so OnTick is parsed as
                // StatusEffectEvent_OnTick.
                eventString = "StatusEffectEvent_" + eventString;
                StatusEffectEvent eventType = (StatusEffectEvent)Enum.Parse(statusEvents, eventString);
                Outcome outcome = new Outcome();
                outcome.FromJSON(environment, (Hashtable)eventActionEntry["outcome"]);
                // Outcomes are appended to that event's list in file order, which is also the
                // order in which they run.
                AddEventOutcome(eventType, outcome);
            }
        }

        public static void FilterListByAbilitySource(List<StatusEffect> source)
        {
            List<Ability> removed = new List<Ability>();
            // Walks backward so the last effect of each source ability is kept: [A1, B1, A2],
            // where the letter names the ability, becomes [B1, A2].
            for (int i = source.Count - 1; i >= 0; i--)
            {
                StatusEffect effect = source[i];
                if (removed.Contains(effect.Source))
                {
                    source.RemoveAt(i);
                    continue;
                }
                removed.Add(effect.Source);
            }
        }

        public override string ToString()
        {
            // Reads source.Name directly, so it needs a source; a missing target is printed as
            // NULL TARGET.
            return string.Format("Name:{0}, Source:{1}, Target:{2}, Duration:{3}, AgesOnTurn:{4}, EffectType:{5}, Description:{6}",
                name, source.Name, target == null ? "NULL TARGET" : target.Name, duration, agesOnTurn.ToString(), EffectType.ToString(), ShortDescription);
        }
    }
}
