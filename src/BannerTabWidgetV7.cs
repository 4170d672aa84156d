/*
 * The empty LateUpdate override drops the base per-frame update, and EnableSigil only shows the
 * sigil sprite.
 */
using UnityEngine;

public class BannerTabWidgetV7 : BannerBasicWidgetV7 
{
	public override void LateUpdate() 
	{
	}
	
	public void EnableSigil()
	{
		this.bannerSigil.enabled = true;
	}
}
