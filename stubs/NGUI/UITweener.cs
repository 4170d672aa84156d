// Stands in for the NGUI UI toolkit: the base of the tweens. A tween runs its factor from 0 to 1 (or back) over its
// duration, frame by frame, samples its value at each step, and fires onFinished when it reaches its end. A tween
// moves once it is played (Play, PlayForward, PlayReverse, Begin); until then it holds still.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	private float mFactor = 0f;
	/// <summary>
	/// Signed change of the factor per second: positive plays forward, negative in reverse.
	/// </summary>
	private float mAmountPerDelta = 1f;
	private bool mPlaying = false;

	private float amountPerDelta {
		get { return duration > 0f ? 1f / duration : 1000f; }
	}

	void Update() {
		if( !mPlaying ) {
			return;
		}
		mFactor += mAmountPerDelta * Time.deltaTime;
		if( mAmountPerDelta > 0f ? mFactor >= 1f : mFactor <= 0f ) {
			mFactor = Mathf.Clamp01( mFactor );
			Sample( mFactor );
			Finish();
		}
		else {
			Sample( mFactor );
		}
	}

	/// <summary>
	/// At the end the tween stops (is disabled) and fires onFinished.
	/// </summary>
	private void Finish() {
		mPlaying = false;
		enabled = false;
		EventDelegate.Execute( onFinished );
	}

	private void Sample( float factor ) {
		OnUpdate( Mathf.Clamp01( factor ) );
	}

	public void PlayForward() {
		Play( true );
	}

	public void PlayReverse() {
		Play( false );
	}

	/// <summary>
	/// Runs the tween on from where it stands, towards 1 when forward, towards 0 otherwise.
	/// </summary>
	private void Play( bool forward ) {
		mAmountPerDelta = forward ? amountPerDelta : -amountPerDelta;
		mPlaying = true;
		enabled = true;
	}

	/// <summary>
	/// Stops the tween where it stands, without firing onFinished.
	/// </summary>
	private void Stop() {
		mPlaying = false;
		enabled = false;
	}

	/// <summary>
	/// Sets the tweened value for the factor, 0 = from, 1 = to.
	/// </summary>
	protected abstract void OnUpdate( float factor );

	/// <summary>
	/// Adds the tween to the object (or takes the one it has), lets aim set where it goes from (the value as it is
	/// now) and to, and starts it from the beginning over the duration; a duration of 0 sets the end value at once.
	/// </summary>
	protected static T Begin<T>( GameObject go, float duration, System.Action<T> aim ) where T : UITweener {
		T comp = go.GetComponent<T>();
		if( comp == null ) {
			comp = go.AddComponent<T>();
		}
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = comp.amountPerDelta;
		comp.mPlaying = true;
		comp.enabled = true;
		aim( comp );
		if( duration <= 0f ) {
			comp.Sample( 1f );
			comp.Stop();
		}
		return comp;
	}
}
