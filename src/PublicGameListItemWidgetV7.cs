/*
 * Shows one public game from its HostData: player counts, APV, a colored icon, tile sets, game
 * type, scenario name and host name. SetData records the game id and then calls UpdateData.
 * UpdateData can be called again later to refresh the row.
 */
using UnityEngine;
using System;
using Localize;

public class PublicGameListItemWidgetV7 : MonoBehaviour
{
	[SerializeField] UISprite holder;
	[SerializeField] UISprite selected;

	[SerializeField] UILabel playersLabel;
	[SerializeField] UILabel hostNameLabel;
	[SerializeField] UILabel nameLabel;
	[SerializeField] UILabel apvLabel;
	[SerializeField] UILabel typeLabel;
	[SerializeField] UILabel tilesetsLabel;
	
	[SerializeField] UISprite icon;
	
	[SerializeField] UIButton button;
	
	
	/// <summary>
	/// The text before the first ':' of this id is shown as the host name.
	/// </summary>
	public string gameID;
	public HostData gameHostData;
	public string scenarioID;
	
	
	public UIButton Button {get {return button;}}
	public bool IsOn { get { return selected.enabled; } }
	
	public void SetData(HostData hostData)
	{
		gameID = hostData.gameName;
		
		UpdateData(hostData);
	}
	
	public void UpdateData(HostData hostData)
	{
		#region Players
		
		// The displayed totals are one less than playerLimit. Example: a limit of 5 with 2
		// connected shows "4 player - 2 positions open".
		int maxPlayers = hostData.playerLimit - 1;
		int playersOpen = hostData.playerLimit - hostData.connectedPlayers - 1 ;
		playersLabel.text = maxPlayers+ " "+ Localize.Strings.T("player") +" - "+ playersOpen +" "+ Localize.Strings.T("positions open");
		
		#endregion
		
		// The third '~' field holds '*'-separated values: APV, flag, tile sets, type code,
		// scenario name and scenario id. Fewer fields throw IndexOutOfRangeException.
		string[] gameTags = hostData.comment.Split('~');
		string[] gameInfo = gameTags[2].Split('*');
		
		#region APV
		
		apvLabel.text = gameInfo[0] + " " + Localize.Strings.T("APV");
		
		#endregion
		
		#region ABBA
		
		string abba = gameInfo[1];
		// A flag of "1" tints the icon blue, and any other value tints it white.
		if(abba == "1")
			icon.color = Color.blue;
		else
			icon.color = Color.white;
		
		#endregion
		
		#region Tileset...
		
		tilesetsLabel.text = "Tile sets: "+gameInfo[2];
		
		#endregion
		
		#region Type
		
		string intType = gameInfo[3];
		// Codes "0" to "6" map to fixed labels. Any other code leaves the previous text in place.
		if(intType == "0")
		{
			typeLabel.text = "BATTLE";
		}
		else if(intType == "1")
		{
			typeLabel.text = "TUTORIAL";
		}
		else if(intType == "2")
		{
			typeLabel.text = "LEAGUE";
		}
		else if(intType == "3")
		{
			typeLabel.text = "PRE_BUILT";
		}
		else if(intType == "4")
		{
			typeLabel.text = "STORYLINE";
		}
		else if(intType == "5")
		{
			typeLabel.text = "OBJECTIVE";
		}
		else if(intType == "6")
		{
			typeLabel.text = "CUSTOM";
		}
		
		#endregion
		
		#region Scenario name
		
		nameLabel.text = gameInfo[4];
		
		#endregion
		
		scenarioID = gameInfo[5];

		#region Host Name
		
		hostNameLabel.text = Localize.Strings.T("Hosted by") + " " + gameID.Split(':')[0];
		
		#endregion
		
		gameHostData = hostData;
		
		// The game counts as full once the connected players reach playerLimit minus one.
		if(hostData.connectedPlayers >= hostData.playerLimit - 1)
			SetFull(true);
		else
			SetFull(false);
	}
	
	public void SetOff()
	{
		holder.enabled = true;
		selected.enabled = false;
	}
	
	public void SetOn()
	{
		holder.enabled = false;
		selected.enabled = true;
	}
	
	private void SetFull(bool full)
	{}
}
