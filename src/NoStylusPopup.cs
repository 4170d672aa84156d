/*
 * A pooled popup with cancel, no-stylus and stylus-manager buttons. Each button pools the popup,
 * and only the stylus-manager button first invokes the callback given to CreateMe. Its panel depth
 * follows render-update messages, offset by the panel's own starting depth.
 */
using UnityEngine;

public class NoStylusPopup : UIModule
{
	private UIPanel basePanel;
	private int basePanelDepth;
	private static string prefabName = "UIPrefabs/NoStylusPopup";	
	
	public static NoStylusPopup CreateMe(System.Action stylusManagerCallback)
	{
		NoStylusPopup me  = GetModuleByType<NoStylusPopup>(prefabName);
		me.SetCallbacks(stylusManagerCallback);
		return me;
	}
	
	private System.Action stylusManagerClickCallback;

	/// <summary>
	/// Reading the depth once here means later updates add to the prefab's base depth rather than
	/// to an already shifted value.
	/// </summary>
	private void Awake()
	{
		basePanel = GetComponent<UIPanel>();
		basePanelDepth = basePanel.depth;
	}

	private void SetCallbacks(System.Action stylusManagerCallback)
	{
		stylusManagerClickCallback = stylusManagerCallback;
	}
	
	private void ClearCallbacks()
	{
		stylusManagerClickCallback = null;
	}
	
	protected override void OnPooled()
	{
		// Dropping the callback keeps a reused popup from calling an earlier caller's action.
		ClearCallbacks();
		
		base.OnPooled();
	}
	
	public void CancelClicked()
	{
		Pool ();
	}
	
	public void NoStylusClicked()
	{
		Pool ();
	}	
	
	public void StylusManagerClicked()
	{
		if (stylusManagerClickCallback != null)
		{
			stylusManagerClickCallback();
		}
		Pool ();
	}
	
	public override void HandleMessage(UIMessage coreMessage)
	{
		if (coreMessage is UIRenderUpdateMessage)
		{
			UIRenderUpdateMessage m = coreMessage as UIRenderUpdateMessage;		
			if (m != null)
			{
				// For example, module depth 10 with base depth 3 gives panel depth 13.
				basePanel.depth = m.GetModuleDepth() + basePanelDepth;
			}
		}
		else
		{
			base.HandleMessage(coreMessage);
		}
	}
}
