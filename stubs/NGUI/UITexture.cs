// Stands in for the NGUI UI toolkit: a widget showing a whole texture (or a part of it, uvRect).
using UnityEngine;

public class UITexture : UIWidget {
	[SerializeField] private Texture mTexture;
	[SerializeField] private Material mMaterial;
	[SerializeField] private Rect mRect = new Rect( 0f, 0f, 1f, 1f );

	/// <summary>
	/// The texture shown: the one set here, else the material's.
	/// </summary>
	public Texture mainTexture {
		get {
			if( mTexture != null ) {
				return mTexture;
			}
			return mMaterial != null ? mMaterial.mainTexture : null;
		}
		set { mTexture = value; }
	}

	public Material material {
		get { return mMaterial; }
		set { mMaterial = value; }
	}

	public Rect uvRect {
		get { return mRect; }
		set { mRect = value; }
	}

	/// <summary>
	/// Takes the pixel size of the shown part of the texture.
	/// </summary>
	public override void MakePixelPerfect() {
		Texture tex = mainTexture;
		if( tex != null ) {
			int w = Mathf.RoundToInt( tex.width * mRect.width );
			int h = Mathf.RoundToInt( tex.height * mRect.height );
			if( w > 0 && h > 0 ) {
				AspectRatioSource keep = keepAspectRatio;
				keepAspectRatio = AspectRatioSource.Free;
				SetDimensions( w, h );
				keepAspectRatio = keep;
			}
		}
		base.MakePixelPerfect();
	}

	public void ResizeCollider() {
		NGUITools.UpdateWidgetCollider( this );
	}
}
