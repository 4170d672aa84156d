// Stands in for the NGUI UI toolkit: helpers for UI objects (adding children, depth, cameras, colliders, bounds).
using UnityEngine;

public static class NGUITools {
	/// <summary>
	/// Instantiates the prefab as a child of parent, at the parent's origin and in its layer.
	/// </summary>
	public static GameObject AddChild( GameObject parent, GameObject prefab ) {
		GameObject go = (GameObject)Object.Instantiate( prefab );
		if( go != null && parent != null ) {
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>
	/// Whether the behaviour is enabled and its object active in the hierarchy.
	/// </summary>
	public static bool GetActive( Behaviour mb ) {
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Raises the object's panels (or, without panels, its widgets) in front of every other one.
	/// </summary>
	public static void BringForward( GameObject go ) {
		UIPanel[] panels = go.GetComponentsInChildren<UIPanel>( true );
		if( panels.Length > 0 ) {
			int front = int.MinValue;
			foreach( UIPanel p in Object.FindObjectsOfType<UIPanel>() ) {
				if( !p.transform.IsChildOf( go.transform ) ) {
					front = Mathf.Max( front, p.depth );
				}
			}
			int low = int.MaxValue;
			foreach( UIPanel p in panels ) {
				low = Mathf.Min( low, p.depth );
			}
			if( front != int.MinValue && low <= front ) {
				foreach( UIPanel p in panels ) {
					p.depth += front + 1 - low;
				}
			}
			return;
		}
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>( true );
		int frontWidget = int.MinValue;
		foreach( UIWidget w in Object.FindObjectsOfType<UIWidget>() ) {
			if( !w.transform.IsChildOf( go.transform ) ) {
				frontWidget = Mathf.Max( frontWidget, w.depth );
			}
		}
		int lowWidget = int.MaxValue;
		foreach( UIWidget w in widgets ) {
			lowWidget = Mathf.Min( lowWidget, w.depth );
		}
		if( frontWidget != int.MinValue && widgets.Length > 0 && lowWidget <= frontWidget ) {
			foreach( UIWidget w in widgets ) {
				w.depth += frontWidget + 1 - lowWidget;
			}
		}
	}

	/// <summary>
	/// The first camera that draws the given layer, or null.
	/// </summary>
	public static Camera FindCameraForLayer( int layer ) {
		int mask = 1 << layer;
		foreach( Camera cam in Object.FindObjectsOfType<Camera>() ) {
			if( cam.enabled && ( cam.cullingMask & mask ) != 0 ) {
				return cam;
			}
		}
		return null;
	}

	/// <summary>
	/// Fits the widget's box collider to the widget.
	/// </summary>
	public static void UpdateWidgetCollider( UIWidget w ) {
		BoxCollider box = w.GetComponent<BoxCollider>();
		if( box == null ) {
			return;
		}
		Bounds b = w.CalculateBounds();
		box.center = b.center;
		box.size = new Vector3( b.size.x, b.size.y, 0f );
	}

	/// <summary>
	/// The box around the active widgets under content, in the space of relativeTo.
	/// </summary>
	public static Bounds CalculateRelativeWidgetBounds( Transform relativeTo, Transform content ) {
		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>();
		bool any = false;
		Bounds b = new Bounds( Vector3.zero, Vector3.zero );
		for( int i = 0; i < widgets.Length; i++ ) {
			if( !widgets[i].enabled ) {
				continue;
			}
			Vector3[] corners = widgets[i].worldCorners;
			for( int j = 0; j < corners.Length; j++ ) {
				Vector3 p = relativeTo.InverseTransformPoint( corners[j] );
				if( !any ) {
					b = new Bounds( p, Vector3.zero );
					any = true;
				}
				else {
					b.Encapsulate( p );
				}
			}
		}
		return b;
	}
}
