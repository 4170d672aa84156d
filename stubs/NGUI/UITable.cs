// Stands in for the NGUI UI toolkit: lays its children out in order in rows and columns sized by their contents.
using System.Collections.Generic;
using UnityEngine;

public class UITable : UILayout {
	/// <summary>
	/// Cells per row before a new row starts; 0 keeps them all in one row.
	/// </summary>
	public int columns = 0;

	/// <summary>
	/// Places the children left to right and rows top to bottom. Each column is as wide as its widest child and
	/// each row as tall as its tallest; children are placed by the top-left of their widgets' bounds.
	/// </summary>
	protected override void Place( List<Transform> children ) {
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
				pos.x = x - b.min.x;
				pos.y = -y - b.max.y;
				children[i].localPosition = pos;
				x += colWidth[c];
			}
			y += rowHeight[r];
		}
	}
}
