/*
 * A radio-style button view. SetData writes the label text, while SetOn and SetOff toggle only the
 * fill sprite's enabled flag and leave the background and button untouched.
 */
using ZENVORIA.Logging;
using UnityEngine;

public class UIModuleRadioButton : MonoBehaviour
{

	//instance vars
	protected ILog log = Logger.GetLogger("UIModuleRadioButton");

    #region Properties
    public UISprite background;
    public UISprite fill;
    public UILabel label;
    public UIButton button;
    #endregion

    #region Public Methods
    public void SetData(string text)
	{
        label.text = text;
    }
    public void SetOff()
    {
        fill.enabled = false;
    }
    public void SetOn()
    {
        fill.enabled = true;
    }
	#endregion
}
