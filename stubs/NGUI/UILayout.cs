// Stands in for the NGUI UI toolkit: what UIGrid and UITable share. Each lays its active children out in child order,
// on Start and on the next update after repositionNow is set, and then calls onReposition.
using System.Collections.Generic;
using UnityEngine;

public abstract class UILayout : MonoBehaviour {
	public delegate void OnReposition();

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
	/// Places the active children, in child order, then calls onReposition.
	/// </summary>
	public void Reposition() {
		repositionNow = false;
		List<Transform> children = new List<Transform>();
		for( int i = 0; i < transform.childCount; i++ ) {
			Transform t = transform.GetChild( i );
			if( t.gameObject.activeSelf ) {
				children.Add( t );
			}
		}
		Place( children );
		if( onReposition != null ) {
			onReposition();
		}
	}

	protected abstract void Place( List<Transform> children );
}
