/*
 * Loads a knight's portrait through the generic portrait base, setting the texture type before the
 * base Awake. The portrait is mirrored horizontally only when flipX is "-1".
 */
using UnityEngine;

public class KnightPortraitWidgetV7 : GenericPortraitWidgetV7
{
	protected override void Awake()
	{
		type = GolemArcana.TextureManager.TextureType.KnightPortrait;

		base.Awake();
	}
	
	public void SetData(GolemArcana.Knight knight)
	{
		GetTexture(knight.uiRep.icon);

		if (!string.IsNullOrEmpty(knight.uiRep.flipX) && knight.uiRep.flipX == "-1")
		{
			portrait.transform.localScale = new Vector3(-1f, 1f, 1f);
		}
		else
		{
			portrait.transform.localScale = Vector3.one;
		}
	}
}
