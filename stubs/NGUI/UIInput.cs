// Stands in for the NGUI UI toolkit: a text field. Its label shows the value, or the default text while empty.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour {
	/// <summary>
	/// The input whose onChange or onSubmit is being fired.
	/// </summary>
	public static UIInput current;

	public UILabel label;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	[SerializeField] private string mValue = "";
	[SerializeField] private string mDefaultText = "";

	/// <summary>
	/// The text entered; a change shows it in the label and fires onChange.
	/// </summary>
	public string value {
		get { return mValue; }
		set {
			if( value == null ) {
				value = "";
			}
			if( mValue != value ) {
				mValue = value;
				UpdateLabel();
				Fire( onChange );
			}
		}
	}

	/// <summary>
	/// The text the label shows while nothing is entered.
	/// </summary>
	public string defaultText {
		get { return mDefaultText; }
		set {
			mDefaultText = value ?? "";
			UpdateLabel();
		}
	}

	void Awake() {
		if( label == null ) {
			label = GetComponentInChildren<UILabel>();
		}
		UpdateLabel();
	}

	private void UpdateLabel() {
		if( label != null ) {
			label.text = string.IsNullOrEmpty( mValue ) ? mDefaultText : mValue;
		}
	}

	/// <summary>
	/// Ends the entry and fires onSubmit, as the return key does.
	/// </summary>
	public void Submit() {
		Fire( onSubmit );
	}

	private void Fire( List<EventDelegate> list ) {
		UIInput previous = current;
		current = this;
		try {
			EventDelegate.Execute( list );
		}
		finally {
			current = previous;
		}
	}
}
