// Stands in for the NGUI UI toolkit: lays its children out in order in rows and columns sized by their contents.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour {
	public delegate void OnReposition();

	/// <summary>
	/// Cells per row before a new row starts; 0 keeps them all in one row.
	/// </summary>
	public int columns = 0;
	public Vector2 padding = Vector2.zero;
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
	/// Places the children left to right and rows top to bottom. Each column is as wide as its widest child and
	/// each row as tall as its tallest, plus padding; children are placed by the top-left of their widgets' bounds.
	/// Then onReposition is called.
	/// </summary>
	public void Reposition() {
		repositionNow = false;
		List<Transform> children = GetChildList();
		int cols = columns > 0 ? columns : Mathf.Max( 1, children.Count );
		int rows = children.Count == 0 ? 0 : ( children.Count + cols - 1 ) / cols;
		Bounds[] bounds = new Bounds[children.Count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[rows];
		for( int i = 0; i < children.Count; i++ ) {
			bounds[i] = NGUITools.CalculateRelativeWidgetBounds( children[i], children[i] );
			colWidth[i % cols] = Mathf.Max( colWidth[i % cols], bounds[i].size.x );
			rowHeight[i / cols] = Mathf.Max( rowHeight[i / cols], bounds[i].size.y );
		}
		float y = 0f;
		for( int r = 0; r < rows; r++ ) {
			float x = 0f;
			for( int c = 0; c < cols; c++ ) {
				int i = r * cols + c;
				if( i >= children.Count ) {
					break;
				}
				Bounds b = bounds[i];
				Vector3 pos = children[i].localPosition;
				pos.x = x + padding.x - b.min.x;
				pos.y = -y - padding.y - b.max.y;
				children[i].localPosition = pos;
				x += colWidth[c] + padding.x * 2f;
			}
			y += rowHeight[r] + padding.y * 2f;
		}
		if( onReposition != null ) {
			onReposition();
		}
	}
}
