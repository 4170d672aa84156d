/*
 * Fills a lobby screen for one saved game: a title built from the save header, and one player
 * widget per player in the save, with the primary account's player marked. Initialize must run
 * first, because Play and Delete both use the header it stores. Play refuses to start while any
 * created player widget still waits for a login. Otherwise it shows the loading background and
 * starts the saved game. Delete asks for confirmation, deletes the file and pools the module.
 * Sign-in messages log in the widget whose account id matches the new account.
 */
using UnityEngine;
using Localize;
using GolemArcana;

public class MainMenuLoadGameLobbyModuleV7 : UIModule
{
    [SerializeField]
    UILabel                 title;
    [SerializeField]
    LoadGamePlayerWidgetAnchorV7[] playerWidgets;
    [SerializeField]
    UIButton                playButton;
    [SerializeField]
    UILabel                 playButtonLabel;
    [SerializeField]
    UILabel                 deleteButtonLabel;
    [SerializeField]
    UIPanel[] panels;

    /// <summary>
    /// Stored at the end of Initialize and read by PlayClicked and DeleteClicked.
    /// </summary>
    GolemSaveHeader saveHeader;

    public static MainMenuLoadGameLobbyModuleV7 CreateMe()
    {
        return GetModuleByType<MainMenuLoadGameLobbyModuleV7>("UIPrefabs/MainMenuLoadGameLobbyModuleV7");
    }

    public void Initialize(GolemSaveHeader header)
    {
        // Title has the file name on one line, then the scenario name and description on the next.
        title.text = header.FileName + "\n" + header.ScenarioName + " " + header.ScenarioDescription;

        playButtonLabel.text = Strings.T("PLAY");
        deleteButtonLabel.text = Strings.T("DELETE");

        //mark player as you to their account
        Account account = AccountManager.Instance.GetPrimaryAccount();
        // Stays -1 when no account is signed in or no player state matches, so no widget gets the
        // account.
        int yourPlayerNumber = -1;
        PlayerState[] playerStates = header.PlayerStates;

        if(account != null)
        {
            // The first player state whose accountId equals the primary account's ID is taken as
            // yours.
            for(int i=0; i< playerStates.Length; i++)
            {
                PlayerState state = playerStates[i];
                if(state.accountId == account.ID)
                {
                    yourPlayerNumber = i;
                    break;
                }
            }
        }

        // Widgets past the number of player states are destroyed; if there are more states than
        // widgets, the extra states are not shown.
        for(int i=0; i<playerWidgets.Length; i++)
        {
            if(i < playerStates.Length)
            {
                PlayerState state = playerStates[i];

                if(i == yourPlayerNumber)
                {
                    // Only your slot receives the account object; other slots get null with their
                    // state and index.
                    playerWidgets[i].Widget.SetData(account, state, i);
                }
                else
                {
                    playerWidgets[i].Widget.SetData(null, state, i);
                }
            }
            else
            {
                playerWidgets[i].DestroyCreatedObject();
            }
        }

        saveHeader = header;
    }

    void ShowPopupAncClose(string header, string body)
    {
        // A small popup whose confirm action pools this module.
        Popup.ShowPopup
        (
            this, header, body,
            () =>
            {
                Pool();
            }, null,
            Popup.PopupSize.Small, true
        );
    }

    public void PlayClicked()
    {
        foreach (LoadGamePlayerWidgetAnchorV7 anchorWidget in playerWidgets)
        {
            // Anchors whose widget was destroyed in Initialize are skipped.
            if (anchorWidget.ObjectCreated)
            {
                LoadGamePlayerWidgetV7 loadGameWidget = anchorWidget.Widget;
                if (loadGameWidget.WaitingForLogin == true)
                {
                    Popup.ShowPopup
                        (this, Strings.T("Error"), Strings.T("Please have all players log into the saved game"),
                        null, null, Popup.PopupSize.Small, true);
                    // The first widget still waiting for a login shows an error and stops the game
                    // from starting.
                    return;
                }
            }
        }
        
        BackgroundManager.ShowLoadingBackground();
        SaveSynchronizer.StartSavedGame(saveHeader);
    }

    public void DeleteClicked()
    {
        Popup.ShowPopup(
            this,
            Strings.T("Are you sure?"),
            Strings.T("Delete Save {0}", saveHeader.FileName),
            () =>
            {
                // The file is deleted before the module is pooled; the cancel action does nothing.
                SaveManager.DeleteSave(saveHeader.FileName);

                Pool();
            },
            () =>
            {

            }, Popup.PopupSize.Small, true);
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        UIRenderUpdateMessage uiMsg = coreMessage as UIRenderUpdateMessage;

        if (uiMsg != null && panels != null)
        {
            for (int i = 0; i < panels.Length; i++)
            {
                // Panels take the module depth unchanged.
                panels[i].depth = uiMsg.GetModuleDepth();
            }
        }

        AccountStateChangedMessage msg = coreMessage as AccountStateChangedMessage;
        // Only sign-in events are handled; a widget is logged in when its AccountId equals the
        // signed-in account's ID.
        if (msg != null && msg.AccountState == AccountStateChangedMessage.State.SIGN_IN)
        {
            for (int i = 0; i < playerWidgets.Length; i++)
            {
                if (playerWidgets[i].ObjectCreated)
                {
                    LoadGamePlayerWidgetV7 widget = playerWidgets[i].Widget;
                    if (widget != null && widget.AccountId == msg.Account.ID)
                    {
                        widget.LogIn(msg.Account);
                    }
                }
            }
        }

        // Every message, handled or not, also goes to the base module.
        base.HandleMessage(coreMessage);
    }
}
