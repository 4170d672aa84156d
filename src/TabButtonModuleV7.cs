/*
 * Toggles a tab button between selected and unselected looks by swapping the sprite name's suffix,
 * and shows the optional icon at full alpha when selected and at half alpha otherwise.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class TabButtonModuleV7 : MonoBehaviour
{
  [SerializeField]
  private UISprite buttonSprite;
  [SerializeField]
  private UISprite buttonIconSprite;
  public bool dontUnlock;

  public void SwitchButton(bool state)
  {
    // Stripping both suffixes first stops them stacking: "Tab_Selected" becomes "Tab", then
    // "Tab_Unselected".
    string newSpriteName = buttonSprite.spriteName;
    newSpriteName = newSpriteName.Replace("_Selected", string.Empty);
    newSpriteName = newSpriteName.Replace("_Unselected", string.Empty);
    if (state)
    {
      buttonSprite.spriteName = newSpriteName + "_Selected";
      if (buttonIconSprite)
        buttonIconSprite.alpha = 1f;
    }
    else
    {
      buttonSprite.spriteName = newSpriteName + "_Unselected";
      if (buttonIconSprite)
        buttonIconSprite.alpha = 0.5f;
    }
  }
}
