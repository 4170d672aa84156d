// Stands in for the NGUI UI toolkit: a callback that a control fires (onClick, onChange, onSubmit, onFinished).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate {
	public delegate void Callback();

	[System.NonSerialized] private Callback callback;
	[SerializeField] private MonoBehaviour target;
	[SerializeField] private string methodName;

	// A delegate set up on a prefab is stored with it (target and method name) and is cloned with it.
	public EventDelegate() {
	}

	public EventDelegate( Callback call ) {
		callback = call;
	}

	/// <summary>
	/// Calls the named method (no parameters, any visibility) on the target when fired.
	/// </summary>
	public EventDelegate( MonoBehaviour target, string methodName ) {
		this.target = target;
		this.methodName = methodName;
	}

	private bool Execute() {
		if( callback != null ) {
			callback();
			return true;
		}
		if( target == null || string.IsNullOrEmpty( methodName ) ) {
			return false;
		}
		MethodInfo method = null;
		for( System.Type type = target.GetType(); type != null && method == null; type = type.BaseType ) {
			method = type.GetMethod( methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null );
		}
		if( method == null ) {
			Debug.LogError( "EventDelegate: " + target.GetType().Name + " has no method " + methodName + "()" );
			return false;
		}
		try {
			method.Invoke( target, null );
		}
		catch( TargetInvocationException e ) {
			// the handler's own exception goes on as if it had been called directly
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture( e.InnerException ).Throw();
		}
		return true;
	}

	/// <summary>
	/// Fires every delegate of the list in order; a copy is walked, so a callback may change the list.
	/// </summary>
	public static void Execute( List<EventDelegate> list ) {
		if( list == null ) {
			return;
		}
		List<EventDelegate> copy = new List<EventDelegate>( list );
		for( int i = 0; i < copy.Count; i++ ) {
			if( copy[i] != null ) {
				copy[i].Execute();
			}
		}
	}
}
