/*
 * Lets code that knows a statistic only as object and a Type drive it. The closed Statistic<T>
 * type is built from t, and its SetName, GetName, SetModificationSource, Mods and Current members
 * are looked up once and then called by reflection. Serialization stores the statistic and the
 * assembly-qualified name of t. The deserializing constructor resolves that name and looks the
 * members up again.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ZENVORIA.Logging;


namespace GolemArcana
{
    [Serializable]
    public class StatisticInfo : ISerializable
    {
        [NonSerialized]
        private static ILog log = ZENVORIA.Logging.Logger.GetLogger("Statistics.Info");

        #region Fields 
        public object   statistic;  
        /// <summary>
        /// Type argument T of the wrapped Statistic&lt;T&gt;; StatTracker compares it with
        /// requested types.
        /// </summary>
        public Type     t;      
        #endregion

        #region API Reference Points
        private MethodInfo     setName;
        private MethodInfo     getName;
        private MethodInfo     setTracker; 
        private PropertyInfo   getMods;
        private PropertyInfo   getCurrent;
        #endregion

        #region Constructors
        public StatisticInfo( object statistic, Type t )
        {
            this.statistic = statistic;
            this.t         = t;
            
            // A null statistic is logged but still kept, and the members are resolved anyway.
            if( statistic == null )
            {
                log.Error( string.Format("StatisticInfo can not track a NULL statistic [type: {0}]", t.Name ) );
            }

            var closedType = typeof( Statistic<> ).MakeGenericType( t );

            this.setName    = closedType.GetMethod( "SetName" );
            this.getName    = closedType.GetMethod( "GetName" );
            this.setTracker = closedType.GetMethod( "SetModificationSource" );
            this.getMods    = closedType.GetProperty( "Mods" );
            this.getCurrent = closedType.GetProperty( "Current" );
        }

        public StatisticInfo()
        {
        }

        public StatisticInfo( SerializationInfo info, StreamingContext context)
        {
            this.statistic = info.GetValue( "statistic", typeof(object) );
            // Type.GetType yields null for a name it cannot resolve, and MakeGenericType below
            // then throws.
            this.t         = Type.GetType( info.GetString( "type" ) );

            var closedType = typeof( Statistic<> ).MakeGenericType( t );

            this.setName    = closedType.GetMethod( "SetName" );
            this.getName    = closedType.GetMethod( "GetName" );
            this.setTracker = closedType.GetMethod( "SetModificationSource" );
            this.getMods    = closedType.GetProperty( "Mods" );
            this.getCurrent = closedType.GetProperty( "Current" );
        }
        #endregion

        #region Initializer
        /// <summary>
        /// Called by StatTracker right after adding the entry, naming the statistic after its
        /// member.
        /// </summary>
        public void Init( string name, StatTracker modificationSource )
        {
            SetName( name );
            SetModificationSource( modificationSource );
        }
        #endregion

        #region Method Invokers
        public void SetName( string name )
        {
            // Only SetName checks for a missing member; it logs and does nothing.
            if( setName == null )
            {
                log.Error( "Could not retrieve SetName method from statistic");
                return;
            }

            setName.Invoke( statistic, new object[] {name} );
        }

        public string GetName()
        {
            return (string)getName.Invoke( statistic, null );
        }

        public void SetModificationSource( StatTracker modificationSource )
        {
            setTracker.Invoke( statistic, new object[] { modificationSource } );
        }
        #endregion

        #region Property Readers
        public List<Modification> GetModifications()
        {
            return (List<Modification>)getMods.GetValue( statistic, null );
        }

        public object GetCurrentValue()
        {
            return getCurrent.GetValue( statistic, null );
        }
        #endregion

        #region Serialization
        public void GetObjectData(SerializationInfo info, StreamingContext context) 
        {
            info.AddValue( "statistic", statistic );
            // Assembly-qualified so Type.GetType can find the type again from any loaded assembly.
            info.AddValue( "type", t.AssemblyQualifiedName );
        }
        #endregion
    }


}
