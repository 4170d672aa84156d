// Stands in for the NGUI UI toolkit: a text field. Its label shows the value, or the default text while empty.
using UnityEngine;

public class UIInput : MonoBehaviour {
	public UILabel label;

	[SerializeField] private string mValue = "";
	[SerializeField] private string mDefaultText = "";

	/// <summary>
	/// The text entered, shown in the label.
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
}
