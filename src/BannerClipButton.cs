/*
 * On click, it forwards its configured BannerClip value to the lobby army module's
 * TrySetBannerClip.
 */
using UnityEngine;

public class BannerClipButton : MonoBehaviour 
{
	[SerializeField] ScenarioLobbyArmyModuleV7 msgTarget= null;
	[SerializeField] BannerClip buttonNumber = default(BannerClip);
	
	public void OnClicked()
	{
		msgTarget.TrySetBannerClip(this.buttonNumber);
	}
}
