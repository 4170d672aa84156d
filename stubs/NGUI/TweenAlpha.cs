// Stands in for the NGUI UI toolkit: tweens the alpha of the object's widget (or panel).
using UnityEngine;

public class TweenAlpha : UITweener {
	public float from = 1f;
	public float to = 1f;

	public float value {
		get {
			UIWidget w = GetComponent<UIWidget>();
			if( w != null ) {
				return w.alpha;
			}
			UIPanel p = GetComponent<UIPanel>();
			return p != null ? p.alpha : 1f;
		}
		set {
			UIWidget w = GetComponent<UIWidget>();
			if( w != null ) {
				w.alpha = value;
				return;
			}
			UIPanel p = GetComponent<UIPanel>();
			if( p != null ) {
				p.alpha = value;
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
		TweenAlpha comp = UITweener.Begin<TweenAlpha>( go, duration );
		comp.from = comp.value;
		comp.to = alpha;
		if( duration <= 0f ) {
			comp.Sample( 1f );
			comp.Stop();
		}
		return comp;
	}
}
