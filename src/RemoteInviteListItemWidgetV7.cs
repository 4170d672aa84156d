/*
 * A lobby row for a remote invitee. Removing it is handed to the lobby module set in SetData.
 * SetChecked marks the row invited by showing the check icon, coloring the name green and hiding
 * the remove button.
 */
using UnityEngine;

public class RemoteInviteListItemWidgetV7 : MonoBehaviour
{
	[SerializeField] UILabel nameLabel;
	[SerializeField] GameObject removeButton;
	[SerializeField] UISprite checkIcon;
	
	public bool isInvited;
	
	private ScenarioLobbyPositionModuleV7 parent;
	
	
	public void SetData(string name, ScenarioLobbyPositionModuleV7 parent)
	{
		nameLabel.text = name;
		this.parent = parent;
	}
	
	public void RemoveListItem()
	{
		parent.RemoveInviteItem(this);
	}
	
	public void SetChecked(bool state)
	{
		isInvited = state;
		
		if(state)
		{
			removeButton.SetActive(false);
			checkIcon.enabled = true;
			nameLabel.color = Color.green;
		}
		else
		{
			removeButton.SetActive(true);
			checkIcon.enabled = false;
			nameLabel.color = Color.white;
		}
	}
}
