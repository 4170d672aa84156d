// Stands in for the NGUI UI toolkit: a drop-down list of items; choosing one sets the value.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour {
	public List<string> items = new List<string>();

	[SerializeField] private string mSelectedItem;

	/// <summary>
	/// The chosen item.
	/// </summary>
	public string value {
		get { return mSelectedItem; }
		set { mSelectedItem = value; }
	}
}
