/*
 * Decides, per target, whether a stat modification applies and what value it contributes. It runs
 * its inherited child actions as conditions, then an optional value-producing Action, through the
 * ActionEngine. Evaluate pushes an EvaluationState frame and points the target model's
 * TargetingInfo at this modification. It then runs itself as an ActionInvocation, and the
 * overridden Start and Continue step through the children one by one and finally fetch the value,
 * reading and writing the top frame. A static tick shared by every Modification marks all cached
 * results stale; Evaluate reuses the last result while the target is unchanged and the tick has
 * not moved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GolemArcana
{
    using ZENVORIA.Logging;

    [Serializable]
    public class Modification : StatusEffect
	{
		#region Operations called by UI to create Modification
		/// <summary>
		/// Name of the statistic this modification targets; AddPermanentModification sets it
		/// directly after using the two-argument constructor.
		/// </summary>
		public string statisticName;
		public IStatModSource modificationSource;

		public int priority;
		public int creationTick;


		/// <summary>
		/// Starts as the no-stacking category; only the full constructor overwrites it.
		/// </summary>
		public string stackingCategory = StatModCategory.STACKING_CATEGORY_NONE;
		public Operation   operation;
		/// <summary>
		/// Either a constant supplied at construction or the result of the last successful getValue
		/// run; null while a value Action is pending, and Start clears it again before each fetch.
		/// </summary>
		public object value;
		/// <summary>
		/// Keeps every fetched value even after Start clears value, so ValueString still has
		/// something to show between evaluations.
		/// </summary>
		public object lastValue;
		/// <summary>
		/// Action run at the end of an evaluation to produce value; set when the constructor
		/// receives an Action as value, or through SetGetValue.
		/// </summary>
		private ActionEngine.Action getValue;
		private ActionEngine.Action getOperation;

        /// <summary>
        /// Leaves statistic, operation and value for the caller to fill; like the other constructor
        /// it advances the shared tick, so every cached evaluation becomes stale.
        /// </summary>
        public Modification( Ability source, IStatModSource modificationSource ) : base( source )
        {
            this.source = source;
            this.modificationSource = modificationSource;
            MarkAllModificationsDirty();
        }

        public Modification( Ability source, IStatModSource modificationSource, string statistic, object value, Operation operation, string stackingCategory, int priority ) : base( source )
        {
            this.source = source;
            this.modificationSource = modificationSource;
            this.statisticName = statistic;
            this.operation = operation;
            this.stackingCategory = stackingCategory;
            this.priority = priority;

            this.value = null;

            // An Action passed as value is treated as a deferred value: it is kept in getValue and
            // run during Evaluate, while value stays null until then.
            if( value is ActionEngine.Action )
            {
                this.getValue = (ActionEngine.Action)value;
            }
            else
            {
                this.value = value;
            }
            // Built after value is sorted out, so for a deferred value ValueString is null and the
            // last slot formats as empty; source must be non-null because its StatModSourceName is
            // read.
            this.name = string.Format( "{0}: ({1} {2} {3})", 
                source.StatModSourceName,
                this.statisticName, 
                EnumHelperMethods.Name( operation ),
                ValueString
            );

            MarkAllModificationsDirty();
        }

        #endregion

        #region Dirty State Evaluation

        /// <summary>
        /// While true, Evaluate lowers the four engine loggers for every evaluation; when false,
        /// only for an outermost one.
        /// </summary>
        public static bool QUIET_LOGS = true;
        /// <summary>
        /// Enables the cached-result shortcut at the top of Evaluate.
        /// </summary>
        public static readonly bool ONLY_UPDATE_DIRTY_MODIFICATIONS = true;

		/// <summary>
		/// Global counter shared by all Modification instances; each caller of IsStatisticDirty
		/// keeps its own copy of the value it last saw.
		/// </summary>
		static uint MODIFICATION_TICK;


        /*
         * Callback registered to When statistics are modified
         */
		public static void MarkAllModificationsDirty()
		{
			// Being a uint, the counter wraps to 0 after its maximum, and IsStatisticDirty treats
			// 0 as dirty.
			MODIFICATION_TICK ++;
		}

        /*
         *  when a script asks to find out if it needs to re-evaluate
         */
		public static bool IsStatisticDirty( ref uint lastDirtyTick )
		{
            // Dirty when the caller has never checked (0), the counter is 0, or the counter moved
            // since. Example: counter 7 and caller holding 7 gives false; after one
            // MarkAllModificationsDirty the counter is 8, so true.
            bool dirty = 
                   lastDirtyTick == 0 
                || MODIFICATION_TICK == 0 
                || MODIFICATION_TICK > lastDirtyTick;

            // Updated on every call, so a second call with no change in between reports clean.
            lastDirtyTick = MODIFICATION_TICK;

			return dirty;
		}

        #endregion

        #region Evaluation Stack Data

        /// <summary>
        /// Start and Continue use this to switch between evaluation stepping and the base
        /// StatusEffect behaviour.
        /// </summary>
        private bool Evaluating
        {
            get 
            { 
                return evaluationStack.Count > 0;
            }
        }

        public ICombatParticipant CurrentTarget
        {
            get 
            { 
                if( evaluationStack.Count > 0 )
                    return evaluationStack.Peek().currentTarget;
                return null;
            }
        }

        private bool TriedGetValue
        {
            get 
            {
                if( evaluationStack.Count > 0 )
                    return evaluationStack.Peek().triedGetValue; 
                return false;
            }
            set 
            {
                if( evaluationStack.Count > 0 )
                    evaluationStack.Peek().triedGetValue = value; 
            }
        }

        /// <summary>
        /// Index of the child condition being run in the top frame; a new frame starts at 0 and it
        /// reaches ChildCount once all children passed. Outside an evaluation it reads -1 and
        /// writes are dropped.
        /// </summary>
        private int CurrentChild
        {
            get 
            { 
                if( evaluationStack.Count > 0 )
                    return evaluationStack.Peek().currentChild; 

                return -1;
            }
            set 
            {
                if( evaluationStack.Count > 0 )
                    evaluationStack.Peek().currentChild = value; 
            }
        }

        private void SetupTargeting( Ability source, Modification modification )
        {
            if( evaluationStack.Count > 0 )
                evaluationStack.Peek().SetupTargeting( source, modification );
        }

        private void ShutdownTargeting()
        {
            if( evaluationStack.Count > 0 )
                evaluationStack.Peek().ShutdownTargeting();
        }

        /// <summary>
        /// One frame per running Evaluate call, so a nested evaluation of the same instance keeps
        /// its own child index and value flag; the properties above all read the top frame.
        /// </summary>
        private Stack<EvaluationState> evaluationStack = new Stack<EvaluationState>();
        /// <summary>
        /// Cache for Evaluate: the previous result, the tick seen at that time and the target it
        /// was computed for.
        /// </summary>
        private bool lastSuccess;
        private uint lastDirtyTick;
        private ICombatParticipant lastTarget;
        #endregion

        #region self-evaluating properties

        public bool HasConditionals
		{
			get 
			{ 
				return ChildCount > 0;
			}
		}

        /// <summary>
        /// Reads the top frame, so it only means something before Evaluate pops; with no children
        /// it is always true.
        /// </summary>
        private bool PassedConditionals 
		{
			get 
			{
                return ChildCount == 0 || CurrentChild == ChildCount;
			}
		}

        private bool HasValues
		{
			get 
			{ 
				return value != null;
			}
		}

		/// <summary>
		/// False once getValue has been started in the current frame, so it runs at most once per
		/// evaluation.
		/// </summary>
		private bool ShouldTryGetValue
		{
			get 
			{
				return !TriedGetValue && getValue != null;
			}
		}

		/// <summary>
		/// Also reads CurrentChild, so outside an evaluation it is true only when there are no
		/// children and value is set.
		/// </summary>
		public bool IsValid
		{
			get 
			{ 
				return PassedConditionals && HasValues;
			}
		}

		public string ValueString
		{
			get 
			{
				if( this.value != null )
					return this.value.ToString();
				else
				if( this.lastValue != null )
					return this.lastValue.ToString();
				else
					return null;
			}
		}

		/// <summary>
		/// The evaluation outcome handed back through ai.Return is a bool.
		/// </summary>
		public override System.Type ResultType
		{
			get 
			{ 
				return typeof(bool);
			}
		}

        #endregion

        #region Code Evaluation
        /// <summary>
        /// Returns whether the modification applies to target and, as a side effect, refreshes
        /// value from getValue.
        /// </summary>
        public bool Evaluate( ICombatParticipant target )
        {
            if( target == null )
            {
                ActionEngine.Action.log.Error( string.Format( "Cannot evaluate Modification {0} vs NULL target", name ) );
                return false;
            }

            // if the modification applies to the same model and nothing has changed since last evaluation
            // then use the last evaluation
            if( target == lastTarget && ONLY_UPDATE_DIRTY_MODIFICATIONS == true && IsStatisticDirty( ref lastDirtyTick ) == false )
            {
                return lastSuccess;
            }

            // Because && short-circuits, lastDirtyTick only advances when the target matched; a
            // new target always forces a fresh run.
            lastTarget = target;
            // Reset to true so the path that needs no engine run reports success.
            lastSuccess = true;

            // Only condition children or a pending value Action need the engine; a plain constant
            // with no children skips straight to returning true.
            if( ChildCount > 0 || ShouldTryGetValue )
            {
                // reduce log spam by evaluating into temp structure
                LogLevel stack      = LogLevel.Off;
                LogLevel targeting  = LogLevel.Off;
                LogLevel query      = LogLevel.Off;
                LogLevel calculator = LogLevel.Off;

                const string LOG_ACTION     = "Action";
                const string LOG_TARGETING  = "TargetingInfo";
                const string LOG_QUERY      = "StatisticQuery";
                const string LOG_CALCULATOR = "Calculator";

                // The levels saved here are restored at the end only under this same flag, pairing
                // the lowering with the restoring.
                bool should_log = !Evaluating || QUIET_LOGS;

                if( should_log )
                {
                    // surpress any logger attempting to report from here
                    if( Logger.GetLoggerLevel( LOG_ACTION, out stack ) )
                        Logger.SetLoggerLevel( LOG_ACTION, LogLevel.Warn );

                    if( Logger.GetLoggerLevel( LOG_TARGETING, out targeting ) )
                        Logger.SetLoggerLevel( LOG_TARGETING, LogLevel.Warn );

                    if( Logger.GetLoggerLevel( LOG_QUERY, out query ) )
                        Logger.SetLoggerLevel( LOG_QUERY, LogLevel.Warn );

                    if( Logger.GetLoggerLevel( LOG_CALCULATOR, out calculator ) )
                        Logger.SetLoggerLevel( LOG_CALCULATOR, LogLevel.Warn );
                }

                // Pushed before SetupTargeting and the invocation, because both, and every
                // property Start and Continue read, go through the top of the stack.
                EvaluationState state = new EvaluationState( target );
                evaluationStack.Push( state );

                GameModel content = target.ActiveModel;

                if( content == null )
                {
                    ActionEngine.Action.log.Error( 
                        string.Format( "Evaluating Modification {0}: Target[{1}], contains a NULL Active Game Model.", name, target.Name, content ) 
                    );

                    evaluationStack.Pop();
                    return false;
                }

                // Makes the targeting info name this modification as ActiveStatMod while its
                // children run.
                SetupTargeting( source, this );

                ActionEngine.ActionInvocation ai = new ActionEngine.ActionInvocation( content.Environment, this );

                // Runs synchronously; the engine calls Start, then Continue after each invoked
                // action, until ai.Return ends the run.
                ai.RunImmediate();

                ShutdownTargeting();

                // Computed before the pop, since PassedConditionals reads CurrentChild from the
                // top frame and would see -1 afterwards.
                lastSuccess = PassedConditionals && HasValues;

                evaluationStack.Pop();

                if( should_log )
                {
                    // restore log level
                    if( stack != LogLevel.Off )
                        Logger.SetLoggerLevel( LOG_ACTION, stack );
                    if( targeting != LogLevel.Off )
                        Logger.SetLoggerLevel( LOG_TARGETING, targeting );
                    if( query != LogLevel.Off )
                        Logger.SetLoggerLevel( LOG_QUERY, query );
                    if( calculator != LogLevel.Off )
                        Logger.SetLoggerLevel( LOG_CALCULATOR, calculator );
                }

            }
            return lastSuccess;
        }

        /// <summary>
        /// Worked case with two children and a value Action: invoke child 0 here; on true Continue
        /// advances to 1 and invokes child 1; on true again CurrentChild becomes 2, getValue runs,
        /// and its result, say 5, becomes value and lastValue before returning true.
        /// </summary>
        public override void Start(ActionEngine.ActionInvocation ai)
        {
            if( Evaluating )
            {
                // Cleared so a failed or absent fetch leaves HasValues false instead of keeping a
                // stale value.
                if( ShouldTryGetValue )
                    this.value = null;

                if( ChildCount > 0 )
                    ai.Invoke( children[CurrentChild] );
                else
                if( ShouldTryGetValue )
                {
                    TriedGetValue = true;
                    ai.Invoke( getValue ) ;
                }
                else
                    ai.Return( false );
            }
            else
                base.Start( ai );
        }

        public override void Continue( ActionEngine.ActionInvocation ai, System.Object result )
        {
            if( Evaluating )
            {
                // A null or false result from a child or from getValue fails the whole evaluation,
                // so a value Action returning false also counts as failure.
                if( result == null || ( result is bool && Outcome.ToBool( result ) == false ) )
                {
                    if( ChildCount > 0 && CurrentChild < ChildCount && ai.IsTraceEnabled )
                        ai.Trace( string.Format( "Not evaluating StatMod {0} Event(s) because condition {1} failed for: ", Name, children[CurrentChild].Name ) );

                    TriedGetValue = false;
                    ai.Return( false );
                }
                else
                {
                    // Only advances while children remain; once CurrentChild equals ChildCount it
                    // stays there, which is what PassedConditionals checks.
                    if( CurrentChild < ChildCount )
                    {
                        int nextChild = ++CurrentChild;

                        if( nextChild < ChildCount )
                        {
                            ai.Invoke( children[nextChild] );
                            return;
                        }
                    }

                    // All children passed, or none exist, and the value has not been fetched yet.
                    if( ShouldTryGetValue )
                    {
                        TriedGetValue = true;
                        ai.Invoke( getValue ) ;
                        return;
                    }

                    // This result came from getValue, not from a child, so it becomes the new
                    // value.
                    if( TriedGetValue )
                    {
                        TriedGetValue = false;
                        lastValue = value = result;
                    }

                    if( ai.IsTraceEnabled )
                        ai.Trace( "StatMod Evaluation Succeeded: " + Name );

                    ai.Return( true );
                }
            }
            else
                base.Continue( ai, result );

        }

        #endregion

        #region Referencable objects

        /// <summary>
        /// Replaces the value Action without advancing the shared tick, so a cached result for the
        /// same target is kept until something calls MarkAllModificationsDirty.
        /// </summary>
        public void SetGetValue( ActionEngine.Action action )
        {
            this.getValue = action;
        }

        #endregion

        #region Evaluation State

        /// <summary>
        /// State of one evaluation: target, step counters, and how the target model's TargetingInfo
        /// was changed so ShutdownTargeting can undo it.
        /// </summary>
        [Serializable]
        private class EvaluationState
        {
            public ICombatParticipant currentTarget;
            public bool triedGetValue;
            public int currentChild;

            private GameModel model;
            private bool createdTargeting;
            private TargetingInfo targeting;
            private Modification lastMod;

            public EvaluationState( ICombatParticipant currentTarget )
            {
                this.currentTarget = currentTarget;
                this.model = currentTarget.ActiveModel;
            }

            /// <summary>
            /// Reuses the model's current TargetingInfo when there is one, otherwise creates one
            /// and pushes it onto the model; the previous ActiveStatMod is saved first so it can be
            /// put back.
            /// </summary>
            public void SetupTargeting( Ability source, Modification modification )
            {
                targeting = model.CurrentTargetInfo;

                if( targeting == null )
                {
                    createdTargeting = true;

                    targeting = new TargetingInfo( model, source );
                }

                lastMod = targeting.ActiveStatMod;

                targeting.ActiveStatMod = modification;

                if( createdTargeting )
                    model.PushTargetingInfo( targeting );

            }

            /// <summary>
            /// Must follow SetupTargeting on the same frame: restores the saved ActiveStatMod and
            /// removes only a TargetingInfo this frame created.
            /// </summary>
            public void ShutdownTargeting()
            {
                targeting.ActiveStatMod = lastMod;

                if( createdTargeting )
                    model.RemoveTargetingInfo( targeting );
            }

        }

        #endregion
    }
}
