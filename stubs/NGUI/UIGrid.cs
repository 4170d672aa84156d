// Stands in for the NGUI UI toolkit: lays its children out in order in cells of a fixed size.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour {
	public delegate void OnReposition();

	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Vertical;
	/// <summary>
	/// Cells per row (or column, when vertical) before a new one starts; 0 keeps them all in one line.
	/// </summary>
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	/// <summary>
	/// Set to lay the children out on the next update.
	/// </summary>
	public bool repositionNow = false;
	public OnReposition onReposition;

	void Start() {
		Reposition();
	}

	void Update() {
		if( repositionNow ) {
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>
	/// The children laid out, in child order; inactive ones are left out when hideInactive is set.
	/// </summary>
	public List<Transform> GetChildList() {
		List<Transform> list = new List<Transform>();
		for( int i = 0; i < transform.childCount; i++ ) {
			Transform t = transform.GetChild( i );
			if( !hideInactive || t.gameObject.activeSelf ) {
				list.Add( t );
			}
		}
		return list;
	}

	/// <summary>
	/// Puts each child in its cell: the first at the origin, the next below it (or to its right when horizontal),
	/// wrapping after maxPerLine. Then onReposition is called.
	/// </summary>
	public void Reposition() {
		repositionNow = false;
		List<Transform> children = GetChildList();
		int x = 0;
		int y = 0;
		for( int i = 0; i < children.Count; i++ ) {
			Transform t = children[i];
			float z = t.localPosition.z;
			if( arrangement == Arrangement.Horizontal ) {
				t.localPosition = new Vector3( cellWidth * x, -cellHeight * y, z );
			}
			else {
				t.localPosition = new Vector3( cellWidth * y, -cellHeight * x, z );
			}
			if( ++x >= maxPerLine && maxPerLine > 0 ) {
				x = 0;
				y++;
			}
		}
		if( onReposition != null ) {
			onReposition();
		}
	}
}
