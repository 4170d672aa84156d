// Stands in for the NGUI UI toolkit: a clickable control. A click (the OnClick message) fires onClick with UIButton.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour {
	/// <summary>
	/// The button whose onClick is being fired, null outside of a click.
	/// </summary>
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public GameObject tweenTarget;
	public Color disabledColor = Color.grey;

	[SerializeField] private Color mDefaultColor = Color.white;
	private bool mDefaultColorTaken = false;
	private bool mEnabled = true;

	/// <summary>
	/// The colour of the target widget while the button is enabled; taken from the widget on first use.
	/// </summary>
	public Color defaultColor {
		get {
			TakeDefaultColor();
			return mDefaultColor;
		}
		set {
			mDefaultColorTaken = true;
			mDefaultColor = value;
		}
	}

	/// <summary>
	/// Whether the button takes clicks; turning it off turns its collider off and greys the target widget.
	/// </summary>
	public bool isEnabled {
		get {
			if( !enabled ) {
				return false;
			}
			Collider c = GetComponent<Collider>();
			return c != null ? c.enabled : mEnabled;
		}
		set {
			mEnabled = value;
			Collider c = GetComponent<Collider>();
			if( c != null ) {
				c.enabled = value;
			}
			UpdateColor( value, false );
		}
	}

	private UIWidget TargetWidget {
		get {
			GameObject target = tweenTarget != null ? tweenTarget : gameObject;
			return target.GetComponentInChildren<UIWidget>();
		}
	}

	private void TakeDefaultColor() {
		if( mDefaultColorTaken ) {
			return;
		}
		mDefaultColorTaken = true;
		UIWidget widget = TargetWidget;
		if( widget != null ) {
			mDefaultColor = widget.color;
		}
	}

	void Awake() {
		TakeDefaultColor();
	}

	/// <summary>
	/// Gives the target widget the colour of the given state; the change is at once whether or not immediate is set,
	/// as nothing is animated here.
	/// </summary>
	public void UpdateColor( bool shouldBeEnabled, bool immediate ) {
		UIWidget widget = TargetWidget;
		if( widget != null ) {
			widget.color = shouldBeEnabled ? defaultColor : disabledColor;
		}
	}

	/// <summary>
	/// Received when the object is clicked.
	/// </summary>
	void OnClick() {
		if( !isEnabled ) {
			return;
		}
		UIButton previous = current;
		current = this;
		try {
			EventDelegate.Execute( onClick );
		}
		finally {
			current = previous;
		}
	}
}
