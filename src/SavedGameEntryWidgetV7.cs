/*
 * Shows one row of the saved-game list. SetData displays the save header's file name, short
 * creation date and scenario description, and keeps the header and the owning module. A click
 * opens a load-game lobby for that header behind the parent module and then pools the parent.
 */
using UnityEngine;
using GolemArcana;

/// <summary>
/// Handles a row for the saved game list
/// </summary>
public class SavedGameEntryWidgetV7 : UIModuleWidget
{
    [SerializeField]
    private UILabel savedGameName;

    [SerializeField]
    private UILabel savedGameDate;

    [SerializeField]
    private UILabel savedGameScenarioInfo;

    private UIModule parentModule;
    private GolemSaveHeader saveData;

    public void SetData(UIModule parentModule, GolemSaveHeader saveHeader)
    {
        this.parentModule = parentModule;
        this.saveData = saveHeader;

        savedGameName.text = saveHeader.FileName;
        savedGameDate.text = saveHeader.Creation.ToShortDateString();        
        savedGameScenarioInfo.text = saveHeader.ScenarioDescription;
    }

    public void OnClicked()
    {
        // The lobby is added as a child before Initialize receives the header. The parent is
        // pooled last, after the lobby has been set up.
        MainMenuLoadGameLobbyModuleV7 loadGameLobby = MainMenuLoadGameLobbyModuleV7.CreateMe();
        this.parentModule.AddChildBehindMe(loadGameLobby);
        loadGameLobby.Initialize(this.saveData);
        this.parentModule.Pool();
    }
}
