// Stands in for the NGUI UI toolkit: scrolls the contents of a clipping panel by moving them under the panel's clip region.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour {
	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

	public delegate void OnDragNotification();

	public Movement movement = Movement.Vertical;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;
	public OnDragNotification onDragFinished;

	private UIPanel mPanel;
	private bool mPressed = false;
	private bool mDragging = false;
	private Vector3 mMomentum = Vector3.zero;

	public UIPanel panel {
		get {
			if( mPanel == null ) {
				mPanel = GetComponent<UIPanel>();
			}
			return mPanel;
		}
	}

	/// <summary>
	/// How the contents are still moving after a drag, per frame.
	/// </summary>
	public Vector3 currentMomentum {
		get { return mMomentum; }
		set { mMomentum = value; }
	}

	public bool isDragging() {
		return mPressed && mDragging;
	}

	private bool canMoveHorizontally { get { return movement != Movement.Vertical; } }
	private bool canMoveVertically { get { return movement != Movement.Horizontal; } }

	/// <summary>
	/// The box around the widgets of the contents, in the scroll view's space.
	/// </summary>
	public Bounds bounds {
		get { return NGUITools.CalculateRelativeWidgetBounds( transform, transform ); }
	}

	/// <summary>
	/// The visible window in the scroll view's space: centre x, y and size z, w.
	/// </summary>
	private Vector4 Window {
		get {
			UIPanel p = panel;
			if( p != null ) {
				return p.finalClipRegion;
			}
			return new Vector4( 0f, 0f, Screen.width, Screen.height );
		}
	}

	/// <summary>
	/// Moves the contents by the given amount: the scroll view moves, and the clip region moves back by as much,
	/// so the window stays where it is on screen.
	/// </summary>
	public void MoveRelative( Vector3 relative ) {
		transform.localPosition += relative;
		UIPanel p = panel;
		if( p != null ) {
			Vector2 co = p.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			p.clipOffset = co;
		}
		UpdateScrollbars( false );
	}

	/// <summary>
	/// Scrolls the contents by delta along the direction of movement.
	/// </summary>
	public void Scroll( float delta ) {
		if( delta == 0f ) {
			return;
		}
		if( canMoveVertically && !canMoveHorizontally ) {
			MoveRelative( new Vector3( 0f, delta, 0f ) );
		}
		else {
			MoveRelative( new Vector3( -delta, 0f, 0f ) );
		}
	}

	/// <summary>
	/// Where the window lies over the contents, 0 at the start (left, top) and 1 at the end, per axis.
	/// </summary>
	private Vector2 GetDragAmount( Bounds b, Vector4 window ) {
		float x = 0f;
		float y = 0f;
		float overX = b.size.x - window.z;
		float overY = b.size.y - window.w;
		if( overX > 0f ) {
			x = ( ( window.x - window.z * 0.5f ) - b.min.x ) / overX;
		}
		if( overY > 0f ) {
			y = ( b.max.y - ( window.y + window.w * 0.5f ) ) / overY;
		}
		return new Vector2( x, y );
	}

	/// <summary>
	/// Moves the contents so the window lies at the given drag amounts (0 = start, 1 = end).
	/// </summary>
	private void SetDragAmount( float x, float y ) {
		Bounds b = bounds;
		Vector4 window = Window;
		Vector3 move = Vector3.zero;
		if( canMoveHorizontally ) {
			float left = b.min.x + Mathf.Max( 0f, b.size.x - window.z ) * x;
			move.x = ( window.x - window.z * 0.5f ) - left;
		}
		if( canMoveVertically ) {
			float top = b.max.y - Mathf.Max( 0f, b.size.y - window.w ) * y;
			move.y = ( window.y + window.w * 0.5f ) - top;
		}
		if( move.x != 0f || move.y != 0f ) {
			MoveRelative( move );
		}
		else {
			UpdateScrollbars( false );
		}
	}

	/// <summary>
	/// Brings the contents back to their start: the top (and left) at the window's edge.
	/// </summary>
	public void ResetPosition() {
		SetDragAmount( 0f, 0f );
	}

	/// <summary>
	/// Moves the contents to where the scroll bars say.
	/// </summary>
	public void UpdatePosition() {
		float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
		float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
		SetDragAmount( x, y );
	}

	/// <summary>
	/// Sets the scroll bars to the visible share of the contents and to where the window lies over them.
	/// </summary>
	public void UpdateScrollbars( bool recalculateBounds ) {
		if( horizontalScrollBar == null && verticalScrollBar == null ) {
			return;
		}
		Bounds b = bounds;
		Vector4 window = Window;
		Vector2 drag = GetDragAmount( b, window );
		UpdateScrollbar( horizontalScrollBar, b.size.x > 0f ? window.z / b.size.x : 1f, drag.x );
		UpdateScrollbar( verticalScrollBar, b.size.y > 0f ? window.w / b.size.y : 1f, drag.y );
	}

	private static void UpdateScrollbar( UIProgressBar bar, float size, float value ) {
		if( bar == null ) {
			return;
		}
		UIScrollBar sb = bar as UIScrollBar;
		if( sb != null ) {
			sb.barSize = Mathf.Clamp01( size );
		}
		bar.value = Mathf.Clamp01( value );
	}

	/// <summary>
	/// Pulls the contents back when the window lies beyond them; true when they were moved.
	/// </summary>
	public bool RestrictWithinBounds( bool instant ) {
		Bounds b = bounds;
		Vector4 window = Window;
		Vector2 drag = GetDragAmount( b, window );
		float x = Mathf.Clamp01( drag.x );
		float y = Mathf.Clamp01( drag.y );
		bool outX = canMoveHorizontally && ( x != drag.x || b.size.x <= window.z && ( window.x - window.z * 0.5f ) != b.min.x );
		bool outY = canMoveVertically && ( y != drag.y || b.size.y <= window.w && ( window.y + window.w * 0.5f ) != b.max.y );
		if( !outX && !outY ) {
			return false;
		}
		mMomentum = Vector3.zero;
		SetDragAmount( x, y );
		return true;
	}

	/// <summary>
	/// A press on the contents (from UIDragScrollView) starts a drag; its release ends it, pulls the contents back
	/// within bounds and calls onDragFinished.
	/// </summary>
	public void Press( bool pressed ) {
		if( pressed ) {
			mPressed = true;
			mDragging = false;
			mMomentum = Vector3.zero;
			return;
		}
		bool wasDragging = mDragging;
		mPressed = false;
		mDragging = false;
		RestrictWithinBounds( false );
		if( wasDragging && onDragFinished != null ) {
			onDragFinished();
		}
	}

	/// <summary>
	/// Moves the contents with a drag of delta, along the direction of movement.
	/// </summary>
	public void Drag( Vector2 delta ) {
		if( !mPressed ) {
			return;
		}
		mDragging = true;
		Vector3 move = new Vector3( canMoveHorizontally ? delta.x : 0f, canMoveVertically ? delta.y : 0f, 0f );
		mMomentum = Vector3.Lerp( mMomentum, move * 0.35f, 0.67f );
		MoveRelative( move );
	}

	/// <summary>
	/// After a release the contents glide on with the momentum, which dies down, and stay within bounds.
	/// </summary>
	void LateUpdate() {
		if( mPressed || mMomentum == Vector3.zero ) {
			return;
		}
		mMomentum *= 0.9f;
		if( mMomentum.magnitude < 0.01f ) {
			mMomentum = Vector3.zero;
			return;
		}
		MoveRelative( mMomentum );
		if( RestrictWithinBounds( true ) ) {
			mMomentum = Vector3.zero;
		}
	}
}
