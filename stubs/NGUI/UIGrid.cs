// Stands in for the NGUI UI toolkit: lays its children out in order in cells of a fixed size.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UILayout {
	public float cellHeight = 200f;

	/// <summary>
	/// Puts each child in its cell: the first at the origin, the next below it.
	/// </summary>
	protected override void Place( List<Transform> children ) {
		for( int i = 0; i < children.Count; i++ ) {
			Transform t = children[i];
			t.localPosition = new Vector3( 0f, -cellHeight * i, t.localPosition.z );
		}
	}
}
