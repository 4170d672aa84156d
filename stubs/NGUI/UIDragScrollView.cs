// Stands in for the NGUI UI toolkit: lets a press and drag on this object scroll the given scroll view.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour {
	public UIScrollView scrollView;

	void Start() {
		if( scrollView == null ) {
			scrollView = GetComponentInParent<UIScrollView>();
		}
	}

	/// <summary>
	/// Received when the object is pressed or released.
	/// </summary>
	void OnPress( bool pressed ) {
		if( enabled && scrollView != null ) {
			scrollView.Press( pressed );
		}
	}

	/// <summary>
	/// Received while the object is dragged.
	/// </summary>
	void OnDrag( Vector2 delta ) {
		if( enabled && scrollView != null ) {
			scrollView.Drag( delta );
		}
	}
}
