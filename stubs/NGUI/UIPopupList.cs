// Stands in for the NGUI UI toolkit: a drop-down list of items; choosing one sets the value, which its label shows and onChange is told of.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour {
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public UILabel textLabel;

	[SerializeField] private string mSelectedItem;
	private bool mExecuting;

	/// <summary>
	/// The chosen item. Each value set is shown on the label and fires onChange, whether or not it differs.
	/// </summary>
	public string value {
		get { return mSelectedItem; }
		set {
			mSelectedItem = value;
			if( mSelectedItem == null ) {
				return;
			}
			if( textLabel != null ) {
				textLabel.text = mSelectedItem;
			}
			// a change made by a handler of this change is not told again
			if( mExecuting ) {
				return;
			}
			mExecuting = true;
			try {
				EventDelegate.Execute( onChange );
			}
			finally {
				mExecuting = false;
			}
		}
	}

	/// <summary>
	/// The list starts on its stored item, or on its first item when none is stored.
	/// </summary>
	void Start() {
		if( string.IsNullOrEmpty( mSelectedItem ) ) {
			if( items.Count > 0 ) {
				value = items[0];
			}
		}
		else {
			value = mSelectedItem;
		}
	}
}
