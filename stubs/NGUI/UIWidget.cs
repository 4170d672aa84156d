// Stands in for the NGUI UI toolkit: the base of everything drawn (colour, alpha, depth, size).
using UnityEngine;

public class UIWidget : MonoBehaviour {
	public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

	/// <summary>
	/// One side's anchor: the offset in pixels from the side it is attached to.
	/// </summary>
	public class AnchorPoint {
		public int absolute;
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
	public float aspectRatio = 1f;
	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();

	public Color color {
		get { return mColor; }
		set { mColor = value; }
	}

	public float alpha {
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int depth {
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int width {
		get { return mWidth; }
		set { SetDimensions( value, keepAspectRatio == AspectRatioSource.BasedOnWidth ? Mathf.RoundToInt( value / aspectRatio ) : mHeight ); }
	}

	public int height {
		get { return mHeight; }
		set { SetDimensions( keepAspectRatio == AspectRatioSource.BasedOnHeight ? Mathf.RoundToInt( value * aspectRatio ) : mWidth, value ); }
	}

	public Transform cachedTransform { get { return transform; } }

	/// <summary>
	/// Corners around the widget's centre in world space: bottom-left, top-left, top-right, bottom-right.
	/// </summary>
	public virtual Vector3[] worldCorners {
		get {
			float x0 = -mWidth * 0.5f;
			float y0 = -mHeight * 0.5f;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			Vector3[] corners = new Vector3[] { new Vector3( x0, y0, 0f ), new Vector3( x0, y1, 0f ), new Vector3( x1, y1, 0f ), new Vector3( x1, y0, 0f ) };
			for( int i = 0; i < corners.Length; i++ ) {
				corners[i] = transform.TransformPoint( corners[i] );
			}
			return corners;
		}
	}

	protected virtual void Awake() {
		if( keepAspectRatio == AspectRatioSource.Free && mHeight > 0 ) {
			aspectRatio = (float)mWidth / mHeight;
		}
	}

	/// <summary>
	/// Keeps the size in line with the aspect ratio rule; runs every frame and when called.
	/// </summary>
	public void Update() {
		if( keepAspectRatio == AspectRatioSource.BasedOnWidth ) {
			SetDimensions( mWidth, Mathf.RoundToInt( mWidth / aspectRatio ) );
		}
		else if( keepAspectRatio == AspectRatioSource.BasedOnHeight ) {
			SetDimensions( Mathf.RoundToInt( mHeight * aspectRatio ), mHeight );
		}
	}

	/// <summary>
	/// A negative value keeps that side as it is.
	/// </summary>
	public void SetDimensions( int w, int h ) {
		if( w < 0 ) {
			w = mWidth;
		}
		if( h < 0 ) {
			h = mHeight;
		}
		if( w != mWidth || h != mHeight ) {
			mWidth = w;
			mHeight = h;
			if( keepAspectRatio == AspectRatioSource.Free && mHeight > 0 ) {
				aspectRatio = (float)mWidth / mHeight;
			}
		}
	}

	/// <summary>
	/// Snaps the widget to whole pixels at unit scale.
	/// </summary>
	public virtual void MakePixelPerfect() {
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3( Mathf.Round( pos.x ), Mathf.Round( pos.y ), pos.z );
		Vector3 scale = transform.localScale;
		transform.localScale = new Vector3( Mathf.Sign( scale.x ), Mathf.Sign( scale.y ), 1f );
	}

	/// <summary>
	/// The widget's box in its own space, around its centre.
	/// </summary>
	public virtual Bounds CalculateBounds() {
		return new Bounds( Vector3.zero, new Vector3( mWidth, mHeight, 0f ) );
	}

	/// <summary>
	/// Nothing is drawn here, so a change has nothing to redo.
	/// </summary>
	public void MarkAsChanged() {
	}

	public void SetDirty() {
		MarkAsChanged();
	}
}
