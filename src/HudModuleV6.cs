/*
 * Holds two prefab-assigned anchors, one for the call-to-action widget and one for the player info
 * bar, and loads itself from a fixed prefab path.
 */
using UnityEngine;
using GolemArcana;

public class HudModuleV6 : UIModule 
{
    #region Set In prefab 

    public CallToActionWidgetAnchor callToActionAnchor = null;
    public PlayerInfoWidgetAnchorV6 playerInfoBarAnchor = null;

    #endregion


    private static readonly string prefabName = "UIPrefabs/HudModuleV6";
    public static HudModuleV6  CreateMe()
	{
        HudModuleV6  retModule = GetModuleByType<HudModuleV6>(prefabName);
        return retModule;
	}
}
