/*
 * Shows a push notification as a list row. The action has "join/" stripped from it, and pressing
 * the row deploys the action to the UI manager as a RemotePlayMessage. The play button appears
 * only when an action is present.
 */
using UnityEngine;
using System;
using Localize;

public class RemoteNotificationWidgetV7 : MonoBehaviour
{
	[SerializeField] UILabel textLabel;
	[SerializeField] UISprite background;
	[SerializeField] GameObject playButton;
	[SerializeField] GameObject deleteButton;
	
	private MainMenuModuleV7 parent;
	public int cellHeight = 0;
	private string action;
	public string gameInviteObjectID;
	 
	
	public void SetData(PushNotificationObject payload, MainMenuModuleV7 parent)
	{
		textLabel.text = payload.alertBody;
		action = payload.action;
		gameInviteObjectID = payload.gameInviteObjectID;
		
		if(!String.IsNullOrEmpty(action))
		{
			action = action.Replace("join/", String.Empty);
			playButton.SetActive(true);
		}
		else
			playButton.SetActive(false);
		
		// The row height is the label height plus 110, and the background is matched to it.
		// Example: a 60-high label gives 170.
		cellHeight = textLabel.height + 110;
		
		background.height = cellHeight;
		
		this.parent = parent;
	}
	
	public void RemoveListItem()
	{}
	
	public void NotificationPressed()
	{
		if(!String.IsNullOrEmpty(action))
		{
			RemotePlayMessage remoteMessage = new RemotePlayMessage(action);
			LazySingletonBehavior<UIManager>.Instance.DeployMessage(remoteMessage);
		}
	}
	
	public void SetDeleteButtonState(bool state)
	{
		deleteButton.SetActive(state);
	}
}
