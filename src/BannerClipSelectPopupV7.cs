/*
 * Shows a popup for one banner clip, either as a confirmation with OK and Cancel or as an info
 * message with OK alone. CreateMe fetches the instance by prefab path and stores both callbacks,
 * and the caller then fills in the text and icon with SetPopupInfo. A button click runs its
 * callback and pools the popup, and OnPooled clears both callbacks. Render-update messages set the
 * panel depth as an offset from the sending module's depth.
 */
using UnityEngine;

using System;

public class BannerClipSelectPopupV7 : UIModule
{
	[SerializeField] private GameObject cancelButton;
	[SerializeField] private GameObject okButton;
	
	[SerializeField] private UILabel titleLabel;
	[SerializeField] private UILabel detailsLabel;
	[SerializeField] private UISprite bannerClipIcon;
	
	System.Action cancelClickCallback;
	System.Action confirmClickCallback;
	private static string prefabName = "UIPrefabs/BannerClipSelectPopupV7";
	
	private UIPanel basePanel;
	/// <summary>
	/// The panel's own depth, read once in Awake, so each depth update adds to this base instead of
	/// to an earlier result.
	/// </summary>
	private int basePanelDepth;
	/// <summary>
	/// Read in Awake so that confirmation mode can put the OK button back after info mode moved it
	/// to x = 0.
	/// </summary>
	private float okButtonBaseX;
	
	public static BannerClipSelectPopupV7 CreateMe(System.Action confirmCallback, System.Action cancelCallback)
	{
		BannerClipSelectPopupV7 bannerClipSelectPopupV7 = GetModuleByType<BannerClipSelectPopupV7>(prefabName);
		bannerClipSelectPopupV7.SetCallbacks(confirmCallback, cancelCallback);
		return bannerClipSelectPopupV7;
	}
	
	private void Awake()
	{
		basePanel = GetComponent<UIPanel>();
		basePanelDepth = basePanel.depth;
		okButtonBaseX = okButton.transform.localPosition.x;
	}
	
	public void SetPopupInfo(bool isConfirmation, BannerClip bannerClipNumber, string title, string details)
	{
		// In info mode the cancel button is hidden and OK moves to x = 0; confirmation mode
		// restores both on a reused instance.
		if (!isConfirmation)
		{
			cancelButton.SetActive(false);
			Vector3 newPosition = okButton.transform.localPosition;
			newPosition.x = 0;
			
			okButton.transform.localPosition = newPosition;
		}
		else
		{
			cancelButton.SetActive(true);
			Vector3 basePosition = okButton.transform.localPosition;
			basePosition.x = okButtonBaseX;
			okButton.transform.localPosition = basePosition;
		}
		titleLabel.text = title;
		detailsLabel.text = details;
		int bannerClipNumInt = (int)bannerClipNumber;
		// The icon name comes from the enum's numeric value, so a clip valued 3 uses sprite
		// "BannerClip3".
		bannerClipIcon.spriteName = "BannerClip" + bannerClipNumInt.ToString();
	}
	
	private void SetCallbacks(System.Action confirmCallback, System.Action cancelCallback)
	{
		cancelClickCallback = cancelCallback;
		confirmClickCallback = confirmCallback;
	}
	
	private void ClearCallbacks()
	{
		cancelClickCallback = null;
		confirmClickCallback = null;
	}
	
	protected override void OnPooled()
	{
		// Clearing the callbacks keeps a reused instance from running a previous caller's actions.
		ClearCallbacks();
		base.OnPooled();
	}
	
	public void CancelClicked()
	{
		if (cancelClickCallback != null)
		{
			cancelClickCallback();
		}
		// The callback runs before Pool, and the popup is pooled whether or not a callback was
		// set.
		Pool();
	}
	
	public void ConfirmClicked()
	{
		if (confirmClickCallback != null)
		{
			confirmClickCallback();
		}		
		Pool();
	}
	
	public override void HandleMessage(UIMessage coreMessage)
    {
        if(coreMessage is UIRenderUpdateMessage)
        {
            // a menu above us has sent a message that it has updated it's depth
            UIRenderUpdateMessage message = coreMessage as UIRenderUpdateMessage;
            if(message != null)
                basePanel.depth = message.GetModuleDepth()+basePanelDepth;
        }
        
        else
        {
            // unhandled message, pass to base class
            base.HandleMessage(coreMessage);
		}
    }
}
