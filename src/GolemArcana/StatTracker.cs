/*
 * Gathers every Statistic<T> field and property of a combat participant by reflection into a
 * dictionary keyed by member name. Each entry is wrapped in a StatisticInfo that is named and
 * pointed back at this tracker as its modification source. Lookups by name return the raw
 * statistic, a typed Statistic<T>, its type or its current value, and permanent modifications
 * added here are merged with the target's own in Mods. Custom serialization writes the dictionary
 * as two parallel lists, which the serialization constructor stashes and OnDeserialization puts
 * back into the dictionary. The target is written only when it is not a GameModel, and otherwise
 * restored from the global model's participant.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

using UnityEngine;
using ZENVORIA.Logging;

namespace GolemArcana
{

    [Serializable]
    public class StatTracker : ISerializable, IDeserializationCallback, IStatModSource
    {
        [NonSerialized]
        private static ILog log = ZENVORIA.Logging.Logger.GetLogger("Statistics.Tracker");

        /// <summary>
        /// Keys are member names; the first object registering a name keeps it, since
        /// AddTrackedObject skips names already present.
        /// </summary>
        private Dictionary<string, StatisticInfo> statistics = new Dictionary<string, StatisticInfo>();
        /// <summary>
        /// Modifications created by AddPermanentModification, serialized alongside the statistics.
        /// </summary>
        private List<Modification> permanentMods = new List<Modification>();

        private ICombatParticipant target;

        #region Accessors

     
        /// <summary>
        /// Builds a new list on each call, in dictionary enumeration order; changing it does not
        /// affect the tracker.
        /// </summary>
        public List<StatisticInfo> AllStatistics
        {
            get { 
                List<StatisticInfo> all = new List<StatisticInfo>();

                foreach( var item in statistics )
                    all.Add( item.Value );

                return all;
            }
        }

        #endregion

        #region Serialization Ctor
        /// <summary>
        /// Leaves target null; StatModSourceName and GetObjectData read it, so it must be set, for
        /// example through UpdateTarget, before they are used.
        /// </summary>
        public StatTracker()
        {
        }

        public StatTracker( SerializationInfo info, StreamingContext context)
        {
            // restore statistics
            List<string> statKeys       = (List<string>)info.GetValue( "statKeys",    typeof(List<string>) );
            List<StatisticInfo> statVals= (List<StatisticInfo>)info.GetValue( "statValues",  typeof(List<StatisticInfo>) );

            // Keys and values pair by index, so unequal counts throw before anything is kept.
            if( statKeys.Count != statVals.Count )
                throw( new IndexOutOfRangeException( string.Format( "StatTracker key/value count mismatch {0} vs {1}", statKeys.Count, statVals.Count ) ) );

            statistics = new Dictionary<string, StatisticInfo>();

            // The saved statistics are read in whole only once the save has been read through,
            // so the dictionary is filled then (OnDeserialization).
            pendingKeys = statKeys;
            pendingValues = statVals;

            // restore mod list
            this.permanentMods           = (List<Modification>)info.GetValue( "permanentMods",    typeof(List<Modification>) );

            // Falls back to the participant of the global GameModel when the target was skipped on
            // save.
            bool hasTarget = info.GetBoolean( "serializeTarget" );

            if( hasTarget )
            {
                this.target  = (ICombatParticipant)info.GetValue( "target", typeof(ICombatParticipant) );
            }
            else
            {
                this.target = GameModelAccessors.Model.participant;
            }

        }

        #endregion

        /// <summary>
        /// Scans the target for statistics right away.
        /// </summary>
        public StatTracker( ICombatParticipant target )
        {
            this.target = target;
            AddTrackedObject( target );
        }



        #region Serialization

        [NonSerialized]
        private List<string> pendingKeys;
        [NonSerialized]
        private List<StatisticInfo> pendingValues;

        /// <summary>
        /// Pairs pendingKeys[i] with pendingValues[i]; both lists are set only by the serialization
        /// constructor, so this works only on an instance built by it.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            for( int i = 0; i < pendingKeys.Count; i++ )
            {
                statistics.Add( pendingKeys[i], pendingValues[i] );
            }
        }

        /// <summary>
        /// Keys and values are copied in the same dictionary enumeration order so index i of each
        /// list still belongs together on load.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) 
        {
            List<string> statKeys       = new List<string>( statistics.Keys );
            List<StatisticInfo> statVals= new List<StatisticInfo>( statistics.Values );

            info.AddValue( "statKeys", statKeys );
            info.AddValue( "statValues", statVals );
            info.AddValue( "permanentMods", permanentMods );

            Type targetType       = target.GetType();
            // IsAssignableFrom is true when the runtime type is GameModel or one of its base
            // types, so only those targets are skipped; a subclass of GameModel is still written.
            // A null target throws at GetType above.
            bool serializeTarget  = !targetType.IsAssignableFrom( typeof(GameModel) );  
            info.AddValue( "serializeTarget", serializeTarget );

            if( serializeTarget )
            {
                info.AddValue( "target", target );
            }
            else
            {
                Debug.Log( "Skipping serialization of StatTracker::Target " + target.Name + ". It is of type GameModel" );
            }
        }
        #endregion

        #region IStatModSource Implementation
            #region Accessors
            public string StatModSourceName
            {
                get { return target.Name; }

            }

            /// <summary>
            /// Returns the name unchanged, with no localisation step.
            /// </summary>
            public string StatModSourceNameLocalize
            {
                get { return StatModSourceName; }
            }

            public string StatModSourceDescription
            {
                get { return target.StatModSourceDescription; }
            }

            public string StatModSourceDescriptionLocalize
            {
                get { return StatModSourceDescription; }
            }

            public IStatModSource ParentScope
            {
                get { return target.ParentScope; }
            }

            /// <summary>
            /// New list each call: permanent mods first, then the target's, with repeats removed by
            /// Union's default equality.
            /// </summary>
            public List<Modification> Mods
            { 
                get { return permanentMods.Union( target.Mods ).ToList(); }
            }

            public ICombatParticipant ModificationTarget
            {
                get { return target; }
            }

            #endregion

            /// <summary>
            /// Only swaps the target; tracked statistics are not rescanned, so they remain the
            /// objects taken from the earlier target.
            /// </summary>
            public void UpdateTarget( ICombatParticipant target )
            {
                this.target = target;
            }
        #endregion

        #region Statistic Management

        #region Adding Tracked Objects

        /*
         *  AddTrackedObject( object target )
         *      searches fields, properties of the target
         *      - if item is any type of Statistic<T>
         *          add to tracker
         */
        public void AddTrackedObject( object target )
        {
            // Private fields and properties declared on base classes are not returned with these
            // flags, so statistics held that way are not tracked.
            Type type = target.GetType();

            var fInfos = type.GetFields( 
                    BindingFlags.NonPublic 
                |   BindingFlags.Public 
                |   BindingFlags.Instance
            );

            // A member counts only when its type is a closed Statistic<T>; its value is read once
            // here, so assigning a new Statistic to the member later is not seen.
            foreach( FieldInfo fInfo in fInfos )
            {
                if( fInfo.FieldType.IsGenericType == false )
                    continue;
                
                if( fInfo.FieldType.GetGenericTypeDefinition() == typeof( Statistic<> ) )
                {
                    Type generic = null;

                    Type[] typeArgs = fInfo.FieldType.GetGenericArguments();
                    if( typeArgs.Length == 0 )
                        log.Error( string.Format( "Statistic {0} has no generic arguments", fInfo.Name ) );
                    else
                    {
                        generic = typeArgs[0];

                        if( generic == null )
                        {
                            log.Error( string.Format( "Attempting to track statistic {0} but cannot determine type", fInfo.Name ) );
                        }
                        else
                        if( !statistics.ContainsKey( fInfo.Name ) )
                        {
                            // A null member value is still added, with StatisticInfo logging an
                            // error.
                            StatisticInfo statInfo = new StatisticInfo( fInfo.GetValue( target ), generic );
                            statistics.Add( fInfo.Name, statInfo );

                            // Names the statistic after the member and makes this tracker its
                            // modification source.
                            statInfo.Init( fInfo.Name, this );
                        }
                    }
                }

            }

            // Same handling as fields; each property getter is called once at scan time.
            var pInfos = type.GetProperties( 
                    BindingFlags.NonPublic 
                |   BindingFlags.Public 
                |   BindingFlags.Instance
            );

            foreach( PropertyInfo pInfo in pInfos )
            {
                if( pInfo.PropertyType.IsGenericType == false )
                    continue;

                if( pInfo.PropertyType.GetGenericTypeDefinition() == typeof( Statistic<> ) )
                {
                    Type generic = null;

                    Type[] typeArgs = pInfo.PropertyType.GetGenericArguments();
                    if( typeArgs.Length == 0 )
                        log.Error( string.Format( "Statistic {0} has no generic arguments", pInfo.Name ) );
                    else
                    {
                        generic = typeArgs[0];

                        if( generic == null )
                        {
                            log.Error( string.Format( "Attempting to track statistic {0} but cannot determine type", pInfo.Name ) );
                        }
                        else
                        if( !statistics.ContainsKey( pInfo.Name ) )
                        {
                            StatisticInfo statInfo = new StatisticInfo( pInfo.GetValue( target, null ), generic );
                            statistics.Add( pInfo.Name, statInfo );

                            statInfo.Init( pInfo.Name, this );
                        }
                    }
                }

            }
        }
        #endregion

        #region Retrieving Tracked Objects
        public bool ContainsStatistic( string name )
        {
            return statistics.ContainsKey( name );
        }

        public object GetStatisticCurrentValue( string name )
        {
            StatisticInfo info;
            if( statistics.TryGetValue( name, out info ) )
            {
                return info.GetCurrentValue();
            }

            log.Warn( "Could not find statistic " + name );

            return null;

        }

        /// <summary>
        /// Requires an exact type match: a statistic tracked as Statistic&lt;int&gt; asked for with
        /// T = float logs "Type mismatch" and returns null.
        /// </summary>
        public Statistic<T> GetStatistic<T>( string name )
        {
            StatisticInfo info;
            if( statistics.TryGetValue( name, out info ) )
            {
                if( info.t != typeof(T) )
                {
                    log.Error( "Type mismatch" );
                    return null;
                }

                return (Statistic<T>)info.statistic;
            }

            log.Warn( "Could not find statistic " + name );

            return null;

        }

        public object GetStatistic( string name )
        {
            StatisticInfo info;
            if( statistics.TryGetValue( name, out info ) )
            {
                return info.statistic;
            }

            log.Warn( "Could not find statistic " + name );

            return null;
        }

        /// <summary>
        /// Returns null without a warning, unlike the other lookups.
        /// </summary>
        public Type GetStatisticType( string name )
        {
            StatisticInfo info;
            if( statistics.TryGetValue( name, out info ) )
            {
                return info.t;
            }

            return null;

        }

        /// <summary>
        /// Reverse lookup by reference equality over all entries; returns String.Empty when the
        /// object is not tracked.
        /// </summary>
        public string GetStatisticName( object statistic )
        {
            foreach( KeyValuePair<string, StatisticInfo> item in statistics )
            {
                if( item.Value.statistic == statistic )
                {
                    return item.Key;
                }
            }

            return String.Empty;
        }
        #endregion

        #endregion

        #region General Modification
        /// <summary>
        /// Uses the short constructor with no Ability, which advances the shared modification tick;
        /// value is stored directly, without the Action check the full constructor does, and no
        /// display name is built.
        /// </summary>
        public void AddPermanentModification( IStatModSource modificationSource, string statName, Operation operation, System.Object value, int priority = 0 )
        {
            Modification mod = new Modification( null, modificationSource);
            mod.statisticName = statName;
            mod.operation     = operation;
            mod.value         = value;
            mod.priority      = priority;

            permanentMods.Add( mod );
        }
        #endregion
    }
}
