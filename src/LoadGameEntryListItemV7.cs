/*
 * One entry in the saved-games list. It shows the save's name, date, scenario and player count,
 * and works out whether the current account may load it. SetData fills the labels and calls
 * UpdateCanLoadCurrentScenario. That method sets canLoad, the failure texts and the colour of the
 * load button. LoadClicked then either starts the save or reports the stored failure.
 */
using GolemArcana;
using System;
using UnityEngine;

public class LoadGameEntryListItemV7 : MonoBehaviour {

    [SerializeField]
    private UILabel saveName;
    [SerializeField]
    private UILabel saveDate;
    [SerializeField]
    private UILabel scenarioName;
    [SerializeField]
    private UILabel playerCount;
    
    [SerializeField]
    private UIButton loadButton;
    [SerializeField]
    private Color defaultLoadColor;
    [SerializeField]
    private UILabel loadText;

    private Action<LoadGameEntryListItemV7> fileDeleteRequest;
    /// <summary>
    /// Gets the failure header, the message, and whether logging in could fix it.
    /// </summary>
    private Action<string, string, bool> loadFailed;
    private bool isLoginFailure = false;
    private string failedHeader;
    private string failedMessage;
    private bool canLoad = false;

    public GolemSaveHeader SaveHeader { get; private set; }

    public void SetData(GolemSaveHeader saveHeader, Action<LoadGameEntryListItemV7> fileDeleteRequest, Action<string, string, bool> loadFailed)
    {
        Reset();
        SaveHeader = saveHeader;
        this.fileDeleteRequest = fileDeleteRequest;
        this.loadFailed = loadFailed;

        saveName.text = saveHeader.FileName;
        saveDate.text = saveHeader.Creation.ToShortDateString();
        scenarioName.text = saveHeader.ScenarioName;
        // The player count is the number of player states in the header, shown as "{0}p". For
        // example, four states give "4p".
        playerCount.text = Localize.Strings.T("{0}p", saveHeader.PlayerStates.Length.ToString());

        UpdateCanLoadCurrentScenario(AccountManager.PrimaryAccount);
    }

    public void LoadClicked()
    {
        if(canLoad)
        {
            BackgroundManager.ShowLoadingBackground();
            SaveSynchronizer.StartSavedGame(SaveHeader);
        }
        else
        {
            if(loadFailed != null)
            {
                // Passes on the reason recorded by the last UpdateCanLoadCurrentScenario call.
                loadFailed(failedHeader, failedMessage, isLoginFailure);
            }
        }
    }

    public void DeleteClicked()
    {
        if (fileDeleteRequest != null)
        {
            fileDeleteRequest(this);
        }
    }

    public void FileDeleted()
    {
        gameObject.SetActive(false);
        transform.parent = null;
        GameObject.Destroy(this);
    }

    /// <summary>
    /// It can be called again with a different account to refresh the entry. Each call clears the
    /// earlier failure state first. Loading is allowed only when the scenario itself can be loaded
    /// and also either every player is a guest or one player's accountId matches the account's ID.
    /// </summary>
    public void UpdateCanLoadCurrentScenario(Account account)
    {
        isLoginFailure = false;
        failedHeader = null;
        failedMessage = null;
        canLoad = CanLoadCurrentScenario(account);
        if (canLoad)
        {
            //check for all guest game to allow load
            canLoad = SaveHeader.AllGuestGame;
            if (!canLoad)
            {
                foreach (PlayerState player in SaveHeader.PlayerStates)
                {
                    // A null account never matches, so a game with non-guest players needs a
                    // login.
                    if (account != null && account.ID == player.accountId)
                    {
                        canLoad = true;
                        break;
                    }
                }
                if (!canLoad && string.IsNullOrEmpty(failedHeader))
                {
                    isLoginFailure = true;
                    failedHeader = Localize.Strings.T("Primary account not found is save file");
                    // The message lists the non-guest player names, so the user knows which
                    // accounts would work.
                    failedMessage = Localize.Strings.T("Please log into one of the following accounts: {0}", GetValidUsernames());
                }
            }
        }

        if (canLoad)
        {
            // A disabled-looking grey shows when loading is not allowed, and the configured colour
            // shows otherwise. The button stays clickable, so a click can explain the failure.
            loadButton.defaultColor = defaultLoadColor;
        }
        else
        {
            loadButton.defaultColor = Color.grey;
        }

        loadButton.UpdateColor(true, true);
    }

    /// <summary>
    /// Returns false and sets failedHeader and failedMessage for a missing save file or an empty
    /// scenario ID. Scenarios not found in the content data are handed to UserMadeScenario.
    /// </summary>
    private bool CanLoadCurrentScenario(Account account)
    {
        string scenarioId = SaveHeader.ScenarioId;
        if (!SaveHeader.HasScenarioId)
        {
            // Older headers without a scenario ID cause a full load of the save file. The ID found
            // there is written back into the header and the file is resaved, so later checks can
            // read it straight from the header.
            GolemSaveFile saveFile = SaveManager.LoadGame(SaveHeader.FileName);
            if (saveFile == null)
            {
                failedHeader = Localize.Strings.T("Save File Error");
                failedMessage = Localize.Strings.T("Save File could not be found");
                 return false; //save file could not be loaded
            }
            scenarioId = saveFile.ActiveScenarioID;
            SaveHeader.SetScenarioId(scenarioId);
            SaveManager.ResaveGame(SaveHeader, saveFile);
            saveFile = null;
        }

        if (string.IsNullOrEmpty(scenarioId))
        {
            failedHeader = Localize.Strings.T("Scenario load error");
            failedMessage = Localize.Strings.T("Scenario is invalid");
            return false;   //invalid scenario json
        }

        // A scenario ID with no matching content JSON is treated as user-made, so the account must
        // own it.
        if (string.IsNullOrEmpty(ContentManager.Instance.GetJSONDataFileByName(scenarioId)))
        {
            //user made scenario
            return UserMadeScenario(account, scenarioId);
        }
        return true;
    }

    private bool UserMadeScenario(Account account, string scenarioId)
    {
        //user is logged on
        bool value = account != null && account.OwnsCustomScenario(scenarioId);
        // A null account always fails here, since ownership cannot be checked without a login.
        if(!value)
        {
            failedHeader = Localize.Strings.T("Scenario cannot be loaded");
            failedMessage = Localize.Strings.T("For custom scenarios, log in as the creator. For Beta scenarios, log in as a Beta User");
            
        }
        return value;
    }

    /// <summary>
    /// Joins the names of all non-guest players with commas. For example, A, Guest and B give "A,
    /// B, ", and TrimEnd turns that into "A, B".
    /// </summary>
    public string GetValidUsernames()
    {
        string usernames = string.Empty;
        foreach (PlayerState player in SaveHeader.PlayerStates)
        {
            if (player.accountId != "Guest")
            {
                usernames = usernames + player.playerName + ", ";
            }
        }
        return usernames.TrimEnd(',', ' ');
    }

    /// <summary>
    /// Clears the previous header and restores the button text, so a reused entry starts fresh.
    /// </summary>
    private void Reset()
    {
        loadText.text = Localize.Strings.T("LOAD");
        SaveHeader = null;
    }
}
