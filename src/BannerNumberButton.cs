/*
 * A click parses the button's own label as an integer and passes it to the deployment widget's
 * SetFlagNumber, unless the button is restricted. SetSelectable marks restriction with red label
 * text. SetBannerClipBackground picks both sprites from the clip's enum value, so value 2 gives
 * "BannerClip2_SM".
 */
using UnityEngine;

public class BannerNumberButton : MonoBehaviour 
{
	[SerializeField] GolemDeploymentWidgetV6 msgTarget= null;
	[SerializeField] UILabel buttonNumberLabel= null;
	[SerializeField] UISprite bgIcon= null;
	[SerializeField] UISprite bgHighlight= null;
	public bool isRestricted = false;
	
	public void OnClicked()
	{
		if(!isRestricted)
		{
			// The label text must be a whole number, otherwise int.Parse throws.
			msgTarget.SetFlagNumber(int.Parse(this.buttonNumberLabel.text));
		}
	}
	
	public void SetHighlight(bool state)
	{
		if(state)
			bgHighlight.enabled = true;
		else
			bgHighlight.enabled = false;
	}
	
	public void SetSelectable(bool state)
	{
		isRestricted = !state;
		if(state)
		{
			buttonNumberLabel.color = Color.black;	
			bgIcon.gameObject.collider.enabled = true;
		}
		else
		{
			buttonNumberLabel.color = Color.red;	
			this.bgIcon.gameObject.collider.enabled = true;
		}
	}
	
	public void SetBannerClipBackground(BannerClip bannerClip)
	{
		int bannerClipNumber = (int)bannerClip;
		bgIcon.spriteName = "BannerClip" + bannerClipNumber + "_SM";
		bgHighlight.spriteName = "BannerClip" + bannerClipNumber + "_SM";
	}
}
