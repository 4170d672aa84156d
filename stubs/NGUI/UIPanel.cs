// Stands in for the NGUI UI toolkit: a panel that draws the widgets under it, at its depth, within its clip region.
using UnityEngine;

public class UIPanel : MonoBehaviour {
	[SerializeField] private int mDepth = 0;
	[SerializeField] private Vector4 mClipRange = Vector4.zero;
	[SerializeField] private Vector2 mClipOffset = Vector2.zero;

	public int depth {
		get { return mDepth; }
		set { mDepth = value; }
	}

	/// <summary>
	/// Centre x, y and size z, w of the clip region; a zero size means the panel does not clip.
	/// </summary>
	public Vector4 baseClipRegion {
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	/// <summary>
	/// How far the contents have been scrolled within the clip region.
	/// </summary>
	public Vector2 clipOffset {
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	/// <summary>
	/// The clip region with the scroll offset applied, in the panel's space.
	/// </summary>
	public Vector4 finalClipRegion {
		get {
			Vector2 size = GetViewSize();
			return new Vector4( mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, size.x, size.y );
		}
	}

	/// <summary>
	/// The size of what the panel shows: its clip region, else the screen in the root's virtual pixels.
	/// </summary>
	public Vector2 GetViewSize() {
		if( mClipRange.z > 0f && mClipRange.w > 0f ) {
			return new Vector2( mClipRange.z, mClipRange.w );
		}
		Vector2 screen = new Vector2( Screen.width, Screen.height );
		UIRoot root = GetComponentInParent<UIRoot>();
		if( root != null && screen.y > 0f ) {
			float scale = root.activeHeight / screen.y;
			screen *= scale;
		}
		return screen;
	}

	/// <summary>
	/// Nothing is drawn here, so there is nothing to rebuild.
	/// </summary>
	public void Refresh() {
	}
}
