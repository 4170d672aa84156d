/*
 * Shows a pooled popup with a header, body text and a tinted header sprite. When OK is pressed it
 * runs an optional callback and then returns itself to the pool.
 */
using UnityEngine;
using System;

public class SimpleColorPopup : UIModule
{

    private const string PREFAB_NAME = "UIPrefabs/SimpleColorPopup";

    /// <summary>
    /// Each channel is a 0-255 value divided by 255, because Color takes floats from 0 to 1; for
    /// example, 196 becomes about 0.769. The three-argument constructor leaves alpha at 1.
    /// </summary>
    public static Color YELLOW_WARNING_COLOR = new Color(196.0f / 255.0f, 131.0f / 255.0f, 60.0f / 255.0f);
    public static Color SCAN_SUCCESS_NOTIFCATION_COLOR = new Color(64.0f / 255.0f, 112.0f / 255.0f, 44.0f / 255.0f);
    public static Color RED_ERROR_COLOR = new Color(130.0f / 255.0f, 16.0f / 255.0f, 28.0f / 255.0f);
    
    #region UI Components
    [SerializeField]
    private UILabel bodyLabel;
    [SerializeField]
    private UILabel headerLabel;
    [SerializeField]
    private UISprite headerSprite;
    #endregion

    private Action okCallback;

    public static SimpleColorPopup CreateMe(Action okCallback, Color headerColor, string header, string body)
    {
        // Initialize returns the module, so creation and setup chain in one expression.
        return UIModule.GetModuleByType<SimpleColorPopup>(PREFAB_NAME).Initialize( okCallback, headerColor, header, body);
    }

   
    private SimpleColorPopup Initialize(Action okCallback, Color headerColor, string header, string body)
    {
        this.okCallback = okCallback;
        headerLabel.text = header;
        bodyLabel.text = body;
        headerSprite.color = headerColor;

        return this;
    }

    public void OKClicked()
    {
        // A null callback is allowed, and the popup still closes.
        if (okCallback != null)
        {
            okCallback.Invoke();
        }

        Pool();
    }

}
