// Stands in for the NGUI UI toolkit: a bar showing a value from 0 to 1 by the size of its foreground.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour {
	public enum FillDirection { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected FillDirection mFill = FillDirection.LeftToRight;
	[SerializeField] protected float mValue = 1f;

	public FillDirection fillDirection {
		get { return mFill; }
		set {
			if( mFill != value ) {
				mFill = value;
				ForceUpdate();
			}
		}
	}

	protected bool isHorizontal { get { return mFill == FillDirection.LeftToRight || mFill == FillDirection.RightToLeft; } }
	protected bool isInverted { get { return mFill == FillDirection.RightToLeft || mFill == FillDirection.BottomToTop; } }

	/// <summary>
	/// The value, kept within 0 and 1; a change redraws the bar and fires onChange.
	/// </summary>
	public float value {
		get { return mValue; }
		set {
			float v = Mathf.Clamp01( value );
			if( mValue != v ) {
				mValue = v;
				ForceUpdate();
				EventDelegate.Execute( onChange );
			}
		}
	}

	void Start() {
		ForceUpdate();
	}

	/// <summary>
	/// Sizes the foreground to the value's share of the background along the fill direction.
	/// </summary>
	public virtual void ForceUpdate() {
		if( foregroundWidget == null || backgroundWidget == null ) {
			return;
		}
		if( isHorizontal ) {
			foregroundWidget.width = Mathf.RoundToInt( backgroundWidget.width * mValue );
		}
		else {
			foregroundWidget.height = Mathf.RoundToInt( backgroundWidget.height * mValue );
		}
	}
}
