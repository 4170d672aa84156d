using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GolemArcana;
using Localize;

/// <summary>
/// The scenario lobby of a new game: it holds the position, army and stylus screens, seats a
/// player in each position (keeping ServerManager.playerData for the seat), takes each seat's army
/// and stylus, and once every position is filled the host begins, which creates the armies in the
/// game model. The first-play tutorial gets its prebuilt armies without the menus; a device that
/// joins through a QR invite is taken to the invited position.
/// </summary>
public class ScenarioLobbyModuleV7 : UIModule
{
    private static readonly string prefabName = "UIPrefabs/ScenarioLobbyModuleV7";

    private GameModel gameModel;
    private Scenario scenario;
    private ScenarioLobbyPositionModuleV7 positionModule;
    private ScenarioLobbyArmyModuleV7 armyModule;
    private Account signedInAccount;
    private Dictionary<int, string> stylusNames = new Dictionary<int, string>();

    public static ScenarioLobbyModuleV7 CreateMe()
    {
        ScenarioLobbyModuleV7 module = GetModuleByType<ScenarioLobbyModuleV7>(prefabName);
        module.isFullscreen = true;
        return module;
    }

    /// <summary>
    /// Opens once the game's scenario is in and its map is built (a QR join's scenario has none).
    /// </summary>
    public void SetData(GameModel gameModel)
    {
        this.gameModel = gameModel;
        stylusNames.Clear();
        StartCoroutine(OpenWhenSceneReady());
    }

    private IEnumerator OpenWhenSceneReady()
    {
        while (gameModel.activeScenario == null || !(gameModel.activeScenario is QRJoinGameDummyScenario || gameModel.activeMap.isInitialized))
        {
            yield return null;
        }

        scenario = gameModel.activeScenario;
        // the host's own player, for the seats it takes
        ServerManager.Instance.SetPrimaryPlayerData();

        if (FirstPlayModuleV7.SkipSetupMenus && scenario.prebuiltArmies.Count >= scenario.numberOfArmies)
        {
            for (int i = 0; i < scenario.numberOfArmies; i++)
            {
                ArmyMakeup makeup = scenario.prebuiltArmies[i];
                CreateArmy(Network.player.guid, makeup, JSONSerializer_Structs.SerializeToString_ArmyMakeup(makeup), OIDManager.UNAVAILABLE_STYLUS_NAME, BannerClip.NONE);
            }
            Pool();
            yield break;
        }

        BackgroundManager.ShowMapBackground();
        positionModule = ScenarioLobbyPositionModuleV7.CreateMe();
        AddChild(positionModule);
        positionModule.SetData(scenario, ChangeArmy, ChangeStylus);

        QRJoinGameDummyScenario qrJoin = scenario as QRJoinGameDummyScenario;
        if (qrJoin != null)
        {
            positionModule.ForceSelectPlayerPosition(qrJoin.Invitation.PlayerPosition);
        }
    }

    #region Seats

    private PlayerPositionWidgetV7 Seat(int index)
    {
        PlayerPositionWidgetV7[] seats = positionModule.AllPlayerPositions;
        return index >= 0 && index < seats.Length ? seats[index] : null;
    }

    // A guest plays with the armies of the account that hosts it.
    private Account SeatAccount(PlayerPositionWidgetV7 seat)
    {
        Account account = LazySingletonBehavior<AccountManager>.Instance.GetAccountById(seat.AccountId);
        return account != null ? account : LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
    }

    private void PlayerSelected(PlayerPositionMessage message)
    {
        if (message.IsPositionInvitation)
        {
            positionModule.PlayerPositionQRInvitationSent(message.PositionInvitation, message.NetworkId);
            return;
        }

        // another account signed in on this device plays as one of its local players
        string networkId = message.NetworkId;
        Account primary = LazySingletonBehavior<AccountManager>.Instance.GetPrimaryAccount();
        if (networkId == Network.player.guid && (primary == null || primary.ID != message.AccountId))
        {
            networkId = ServerManager.GetNextLocalPlayerID();
        }

        PlayerPositionWidgetV7 seat = positionModule.PlayerPositionSelected(message.PositionIndex, message.PlayerName, message.AccountId, networkId);
        if (seat == null)
        {
            return;
        }
        ServerManager.playerData[networkId] = new PlayerData(message.PlayerName, networkId, message.AccountId);
        positionModule.SetWidgetProgress(message.PositionIndex, Progress.ACCOUNT_SELECTED);
        seat.SetInProcess();

        if (seat.HasPrebuiltArmy)
        {
            seat.SetPrebuiltArmyMakeup(scenario.prebuiltArmies[message.PositionIndex]);
        }
        else
        {
            ShowArmies(message.PositionIndex);
        }
    }

    private void SeatCleared(int index)
    {
        positionModule.SetWidgetProgress(index, Progress.NO_PROGRESS);
        stylusNames.Remove(index);
        if (armyModule != null)
        {
            armyModule.HideArmyModuleSections();
        }
    }

    private void ShowArmies(int index)
    {
        PlayerPositionWidgetV7 seat = Seat(index);
        if (seat == null || seat.HasPrebuiltArmy)
        {
            return;
        }
        Account account = SeatAccount(seat);
        if (armyModule == null)
        {
            armyModule = ScenarioLobbyArmyModuleV7.CreateMe();
            AddChild(armyModule);
        }
        positionModule.SetRightPanelVisible(false);
        armyModule.SetData(account, scenario.GetArmyMakeupRule(index), makeup => ArmyChosen(index, makeup), seat.bannerClipNumber, positionModule,
            () => armyModule.HandleSelectedArmy(Progress.ACCOUNT_SELECTED, null, account, seat.bannerClipNumber));
    }

    private void ArmyChosen(int index, ArmyMakeup makeup)
    {
        if (Seat(index) == null)
        {
            return;
        }
        string json = JSONSerializer_Structs.SerializeToString_ArmyMakeup(makeup);
        positionModule.BeginArmySelected(index, json.Length);
        positionModule.ArmySelected(index, json);
        if (armyModule != null)
        {
            armyModule.HideArmyModuleSections();
        }
        if (scenario is QRJoinGameDummyScenario)
        {
            ShowPlayerCode(index, makeup);
        }
        else
        {
            ShowStylusStep(index);
        }
    }

    // A device that joined through a QR invite answers it with the player's code, which the host
    // scans into the invited position; the game itself is played on the host's device.
    private void ShowPlayerCode(int index, ArmyMakeup makeup)
    {
        Account account = SeatAccount(Seat(index));
        QRCodeGeneratorModule playerCode = QRCodeGeneratorModule.CreateMe();
        AddChild(playerCode);
        playerCode.Initialize(QRCODE_READER_MODE.SCANNING_PLAYER_CODE, QRCodeScenarioJoin.ToCompactData(index, account.ID, account.Username, makeup),
            Strings.T("PLAYER CODE"), Strings.T("Have the host scan the following PLAYER CODE for Player {0}.", index + 1), Strings.T("Host scans"),
            true, true, ((QRJoinGameDummyScenario)scenario).Invitation.SecurityCode);
        playerCode.SetDoneCallback(GameRoot.ExitGame);
    }

    private void ShowStylusStep(int index)
    {
        ScenarioLobbyStylusModuleV7 stylusModule = ScenarioLobbyStylusModuleV7.CreateMe();
        AddChild(stylusModule);
        stylusModule.SetData(stylusName =>
        {
            stylusNames[index] = stylusName;
            positionModule.StylusSelected(index, stylusName);
        }, StylusManagerV7.Mode.ArmyAssociation);
    }

    private void ChangeArmy()
    {
        ShowArmies(positionModule.SelectedPositionIndex);
    }

    private void ChangeStylus()
    {
        ShowStylusStep(positionModule.SelectedPositionIndex);
    }

    #endregion

    #region Begin

    /// <summary>
    /// The host begins once every position holds a player and an army; otherwise the first empty
    /// position is named as its seat shows it.
    /// </summary>
    public void OnBeginClicked()
    {
        PlayerPositionWidgetV7[] seats = positionModule.AllPlayerPositions;
        if (!positionModule.AllPositionsFilled)
        {
            int empty = System.Array.FindIndex(seats, s => !s.IsReady);
            string state = string.IsNullOrEmpty(seats[empty].PlayerName) ? Strings.T("AVAILABLE") : Strings.T("no army");
            Popup.ShowPopup(this, Strings.T("Can't Start Game"), Strings.T("PLAYER {0}", empty + 1) + ": " + state, null, null, Popup.PopupSize.Small, true);
            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
            return;
        }

        SoundManager.PlaySound(SoundConstants.SFX_SCENARIO_START_00);
        BackgroundManager.ShowLoadingBackground();
        for (int i = 0; i < seats.Length; i++)
        {
            string stylusName;
            if (!stylusNames.TryGetValue(i, out stylusName))
            {
                stylusName = OIDManager.UNAVAILABLE_STYLUS_NAME;
            }
            CreateArmy(seats[i].NetworkPlayerId, seats[i].ArmyMakeup, seats[i].ArmyMakeupJSON, stylusName, seats[i].bannerClipNumber);
        }
        Pool();
    }

    // Each army is announced with the units it brings, in its own alliance, then its makeup
    // follows; the game model builds the units and goes on once all armies are in.
    private void CreateArmy(string owner, ArmyMakeup makeup, string makeupJSON, string stylusName, BannerClip bannerClip)
    {
        int knightCount = 0;
        for (int i = 0; i < makeup.selectedGolems.Length; i++)
        {
            if (makeup.selectedGolems[i].assignedKnights != null)
            {
                knightCount += makeup.selectedGolems[i].assignedKnights.Length;
            }
        }
        int ancientOneCount = makeup.selectedAncientOnes != null ? makeup.selectedAncientOnes.Length : 0;
        int armyId = ServerManager.GetNextUniqueID();
        gameModel.BeginCreateArmy(owner, armyId, (int)makeup.declaredFaction, armyId, makeup.selectedGolems.Length, knightCount, ancientOneCount,
            makeupJSON.Length, stylusName, ServerManager.hostPlayer, (int)bannerClip);
        gameModel.CreateArmy(owner, armyId, makeupJSON, ServerManager.hostPlayer);
    }

    #endregion

    #region Handle Message

    public override void HandleMessage(UIMessage coreMessage)
    {
        if (positionModule != null)
        {
            PlayerPositionMessage positionMessage = coreMessage as PlayerPositionMessage;
            if (positionMessage != null)
            {
                HandlePlayerPositionMessage(positionMessage);
            }

            ArmySelectedMessage armyMessage = coreMessage as ArmySelectedMessage;
            if (armyMessage != null)
            {
                ArmyChosen(armyMessage.ArmyIndex, armyMessage.Makeup);
            }

            AccountStateChangedMessage accountMessage = coreMessage as AccountStateChangedMessage;
            if (accountMessage != null && accountMessage.AccountState == AccountStateChangedMessage.State.SIGN_IN)
            {
                HandleSignIn(accountMessage.Account);
            }

            GenericTextMessage textMessage = coreMessage as GenericTextMessage;
            if (textMessage != null)
            {
                HandleTextMessage(textMessage.progress);
            }
        }

        base.HandleMessage(coreMessage);
    }

    private void HandlePlayerPositionMessage(PlayerPositionMessage message)
    {
        int index = message.PositionIndex;
        switch (message.SelectAction)
        {
            case PlayerPositionMessage.State.SELECT:
                PlayerSelected(message);
                break;
            case PlayerPositionMessage.State.DESELECT:
                if (Seat(index) != null)
                {
                    positionModule.PlayerPositionDeselected(index);
                    SeatCleared(index);
                }
                break;
            case PlayerPositionMessage.State.BACK:
                positionModule.PlayerPositionBack(index);
                SeatCleared(index);
                break;
            case PlayerPositionMessage.State.CHANGE:
                ShowArmies(index);
                break;
        }
    }

    // An account signed in from a seat's sign-in screen (it is seated on "show_army_left_side"), or
    // the account of an invited player whose code the host scanned, which takes the waiting seat.
    private void HandleSignIn(Account account)
    {
        signedInAccount = account;
        PlayerPositionWidgetV7 seat = positionModule.SelectedPosition;
        if (account != null && seat != null && seat.WaitingForInvitationResponse)
        {
            PlayerSelected(new PlayerPositionMessage(account.ID, seat.NetworkPlayerId, account.Username, positionModule.SelectedPositionIndex, PlayerPositionMessage.State.SELECT));
        }
    }

    private void HandleTextMessage(string text)
    {
        if (text == "show_army_left_side" && signedInAccount != null)
        {
            PlayerSelected(new PlayerPositionMessage(signedInAccount.ID, Network.player.guid, signedInAccount.Username, positionModule.SelectedPositionIndex, PlayerPositionMessage.State.SELECT));
        }
        else if ((text == "set_state_position_select" || text == "show_lobby_invites_sent") && armyModule != null)
        {
            armyModule.HideArmyModuleSections();
        }
        else if (text == "canceled_position")
        {
            // the seat's sign-in or invitation was abandoned
            PlayerPositionWidgetV7 seat = positionModule.SelectedPosition;
            if (seat != null && !seat.IsReady)
            {
                positionModule.PlayerPositionDeselected(positionModule.SelectedPositionIndex);
                SeatCleared(positionModule.SelectedPositionIndex);
            }
        }
        else if (text.StartsWith("ClipClaimed,"))
        {
            // "ClipClaimed,<clip>,<claiming position>,<position that held it>": the holder gives it up
            PlayerPositionWidgetV7 holder = Seat(int.Parse(text.Split(',')[3]));
            if (holder != null)
            {
                holder.SetBannerClipNumber("BannerClip0");
            }
        }
    }

    #endregion

    protected override void OnPooled()
    {
        positionModule = null;
        armyModule = null;
        signedInAccount = null;
        base.OnPooled();
    }
}
