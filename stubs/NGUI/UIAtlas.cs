// Stands in for the NGUI UI toolkit: a sprite atlas, the named sprites a UISprite can show.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour {
	/// <summary>
	/// One sprite of the atlas: its name and size in pixels.
	/// </summary>
	public class Sprite {
		public string name;
		public int width;
		public int height;
	}

	public List<Sprite> spriteList = new List<Sprite>();

	public Sprite GetSprite( string name ) {
		if( string.IsNullOrEmpty( name ) ) {
			return null;
		}
		for( int i = 0; i < spriteList.Count; i++ ) {
			if( spriteList[i].name == name ) {
				return spriteList[i];
			}
		}
		return null;
	}
}
