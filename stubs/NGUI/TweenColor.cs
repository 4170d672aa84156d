// Stands in for the NGUI UI toolkit: tweens the colour of the object's widget.
using UnityEngine;

public class TweenColor : UITweener {
	public Color from = Color.white;
	public Color to = Color.white;

	public Color value {
		get {
			UIWidget w = GetComponent<UIWidget>();
			return w != null ? w.color : Color.white;
		}
		set {
			UIWidget w = GetComponent<UIWidget>();
			if( w != null ) {
				w.color = value;
			}
		}
	}

	protected override void OnUpdate( float factor ) {
		value = Color.Lerp( from, to, factor );
	}

	/// <summary>
	/// Turns the object's colour from what it is now to color over the duration; a duration of 0 sets it at once.
	/// </summary>
	public static TweenColor Begin( GameObject go, float duration, Color color ) {
		return Begin<TweenColor>( go, duration, comp => {
			comp.from = comp.value;
			comp.to = color;
		} );
	}
}
