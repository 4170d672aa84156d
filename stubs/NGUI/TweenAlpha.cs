// Stands in for the NGUI UI toolkit: tweens the alpha of the object's widget.
using UnityEngine;

public class TweenAlpha : UITweener {
	public float from = 1f;
	public float to = 1f;

	public float value {
		get {
			UIWidget w = GetComponent<UIWidget>();
			return w != null ? w.alpha : 1f;
		}
		set {
			UIWidget w = GetComponent<UIWidget>();
			if( w != null ) {
				w.alpha = value;
			}
		}
	}

	protected override void OnUpdate( float factor ) {
		value = Mathf.Lerp( from, to, factor );
	}

	/// <summary>
	/// Fades the object's alpha from what it is now to alpha over the duration; a duration of 0 sets it at once.
	/// </summary>
	public static TweenAlpha Begin( GameObject go, float duration, float alpha ) {
		return Begin<TweenAlpha>( go, duration, comp => {
			comp.from = comp.value;
			comp.to = alpha;
		} );
	}
}
