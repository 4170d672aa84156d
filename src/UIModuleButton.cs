/*
 * Holds the background sprite, label and button of a module button; it has no behaviour.
 */
using ZENVORIA.Logging;
using UnityEngine;

public class UIModuleButton : MonoBehaviour
{

	protected ILog log = Logger.GetLogger("UIModuleButton");

    #region Properties
    public UISprite background;
    public UILabel label;
    public UIButton button;
    #endregion

}
