// Stands in for the NGUI UI toolkit: a drop-down list of items; choosing one sets the value and fires onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour {
	/// <summary>
	/// The list whose onChange is being fired.
	/// </summary>
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] private string mSelectedItem;

	/// <summary>
	/// The chosen item; a change fires onChange.
	/// </summary>
	public string value {
		get { return mSelectedItem; }
		set {
			if( mSelectedItem != value ) {
				mSelectedItem = value;
				UIPopupList previous = current;
				current = this;
				try {
					EventDelegate.Execute( onChange );
				}
				finally {
					current = previous;
				}
			}
		}
	}
}
