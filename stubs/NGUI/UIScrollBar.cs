// Stands in for the NGUI UI toolkit: a scroll bar, whose thumb (the foreground) shows the visible share and the scroll position.
using UnityEngine;

public class UIScrollBar : UIProgressBar {
	[SerializeField] private float mSize = 1f;

	/// <summary>
	/// The share of the contents that is visible, from 0 to 1.
	/// </summary>
	public float barSize {
		get { return mSize; }
		set {
			float v = Mathf.Clamp01( value );
			if( mSize != v ) {
				mSize = v;
				ForceUpdate();
			}
		}
	}

	/// <summary>
	/// Sizes the thumb to the bar size and places it along the background by the value.
	/// </summary>
	public override void ForceUpdate() {
		if( foregroundWidget == null || backgroundWidget == null ) {
			return;
		}
		float t = isInverted ? 1f - mValue : mValue;
		if( isHorizontal ) {
			int full = backgroundWidget.width;
			int thumb = Mathf.RoundToInt( full * mSize );
			foregroundWidget.width = thumb;
			Vector3 pos = foregroundWidget.transform.localPosition;
			pos.x = backgroundWidget.transform.localPosition.x - ( full - thumb ) * 0.5f + ( full - thumb ) * t;
			foregroundWidget.transform.localPosition = pos;
		}
		else {
			int full = backgroundWidget.height;
			int thumb = Mathf.RoundToInt( full * mSize );
			foregroundWidget.height = thumb;
			Vector3 pos = foregroundWidget.transform.localPosition;
			pos.y = backgroundWidget.transform.localPosition.y + ( full - thumb ) * 0.5f - ( full - thumb ) * t;
			foregroundWidget.transform.localPosition = pos;
		}
	}
}
