// Stands in for the NGUI UI toolkit: a widget showing a named sprite of an atlas.
using UnityEngine;

public class UISprite : UIWidget {
	[SerializeField] private UIAtlas mAtlas;
	[SerializeField] private string mSpriteName = "";

	public UIAtlas atlas {
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName {
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	/// <summary>
	/// Takes the size of the sprite in the atlas, when the atlas holds it.
	/// </summary>
	public override void MakePixelPerfect() {
		UIAtlas.Sprite sprite = mAtlas != null ? mAtlas.GetSprite( mSpriteName ) : null;
		if( sprite != null && sprite.width > 0 && sprite.height > 0 ) {
			SetDimensions( sprite.width, sprite.height );
		}
		base.MakePixelPerfect();
	}

	public void ResizeCollider() {
		NGUITools.UpdateWidgetCollider( this );
	}
}
