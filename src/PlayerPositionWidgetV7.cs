/*
 * Represents one player slot on a game setup screen. It holds the player's identity, army makeup
 * and any QR-code invitation, and shows a state through an indicator colour. Army makeup can
 * arrive as JSON in pieces: BeginSetArmyMakeup gives the expected total length, and each
 * SetArmyMakeup call appends a piece until the lengths match. The JSON is then parsed, and banner
 * colour and sigil are loaded through BannerUtils callbacks. CheckReadyState moves the slot to
 * READY once a real name is shown and the army is complete. Clicks are passed on with the slot
 * index unless the slot belongs to a remote, non-guest network player.
 */
using UnityEngine;
using System.Collections;
using System;
using GolemArcana;

public class PlayerPositionWidgetV7 : UIModuleWidget
{
    [SerializeField]
    private UIButton button;
    [SerializeField]
    private UISprite stateIndicator;
    [SerializeField]
    private Color errorColor;
    [SerializeField]
    private Color readyColor;
    [SerializeField]
    private Color inProcessColor;
    [SerializeField]
    private Color availableColor;
    [SerializeField]
    private Color unavailableColor;

    [SerializeField]
    private UILabel playerNameLabel;
    [SerializeField]
    private UILabel statusLabel;
    [SerializeField]
    private UISprite selectionBorder;
    [SerializeField]
    private GameObject banner;
    [SerializeField]
    private UITexture bannerSigil;
    [SerializeField]
    private UISprite bannerClipIcon;
    [SerializeField]
    private UISprite remotePlayerIcon;

    /// <summary>
    /// SetState sets a colour for AVAILABLE, UNAVAILABLE, IN_PROCESS and ERROR. READY and
    /// WAITING_FOR_INVITATION_RESPONSE keep the current colour, so a banner colour set before READY
    /// stays visible.
    /// </summary>
    public enum State
    {
        NOT_INITIALIZED = 0,
        AVAILABLE,
        UNAVAILABLE,
        IN_PROCESS,
        WAITING_FOR_INVITATION_RESPONSE,
        READY,
        ERROR,
    }

    /// <summary>
    /// True from SetPlayerQRInivitation until Clear removes the cached invite.
    /// </summary>
    public bool IsFromQRCodeInvite
    {
        get
        {
            return (cachedQRInvite != null);
        }
    }

    public string PlayerName
    {
        get;
        private set;
    }
    public string AccountId
    {
        get;
        private set;
    }
    public string NetworkPlayerId
    {
        get;
        private set;
    }
    public string StylusName
    {
        get;
        private set;
    }
    public string ArmyMakeupJSON
    {
        get;
        private set;
    }
    public ArmyMakeup ArmyMakeup
    {
        get;
        private set;
    }
    public bool HasPrebuiltArmy
    {
        get
        {
            // After Clear, playerIndex is -1, so a cleared slot never reports a prebuilt army.
            if (activeScenario != null && playerIndex > -1)
            {
                return activeScenario.prebuiltArmies.ContainsKey(playerIndex);
            }
            return false;
        }
    }

    public bool ArmyMakeupSet
    {
        get
        {
            // The makeup is complete only when the appended JSON length equals the announced size.
            // For example, with an announced size of 500, pieces of 300 and 200 complete it. A
            // null or empty string never counts as complete, even when the size is 0.
            return !string.IsNullOrEmpty(ArmyMakeupJSON) && ArmyMakeupJSON.Length == armyMakeupJSONSize;
        }
    }

    public bool IsReady
    {
        get
        {
            // readyPlayer comes from the name label, not the PlayerName property.
            return readyPlayer && ArmyMakeupSet;
        }
    }

    public bool WaitingForInvitationResponse
    {
        get
        {
            return state == State.WAITING_FOR_INVITATION_RESPONSE;
        }
    }
    
    private int playerIndex;
    private Scenario activeScenario;
    private Action<int> clickCallback;
    private Action scanCallback;
    private string waitingForInvitaitonResponseName;
    private string defaultPlayerName;
    private string defaultStatus;
    private State state = State.NOT_INITIALIZED;
    private bool readyPlayer;
    private QRCodeScenarioInvite cachedQRInvite = null;
    /// <summary>
    /// Expected total length of the army JSON, set by BeginSetArmyMakeup or by
    /// SetPrebuiltArmyMakeup. It is 0 when no army is pending.
    /// </summary>
    private int armyMakeupJSONSize = 0;

    public Progress widgetProgress = Progress.NO_PROGRESS;
    public BannerClip bannerClipNumber;

    /// <summary>
    /// CheckReadyState compares the label text with these localized placeholders, so they must be
    /// set here, before any data arrives.
    /// </summary>
    protected override void Awake()
    {
        waitingForInvitaitonResponseName = Localize.Strings.T("TAP SCAN WHEN PLAYER IS READY");
        defaultPlayerName = Localize.Strings.T("AVAILABLE");
        defaultStatus = Localize.Strings.T("no army");

        banner.SetActive(false);

        base.Awake();
    }

    public void SetData(Scenario activeScenario, int index, Action<int> clickCallback, bool skipStylus = false)
    {
        // Clear runs first, so a reused slot starts AVAILABLE with no identity, army or invite.
        Clear();

        playerIndex = index;
        this.clickCallback = clickCallback;
        this.scanCallback = scanCallback;
        this.activeScenario = activeScenario;

        widgetProgress = Progress.NO_PROGRESS;

        remotePlayerIcon.enabled = false;
    }

    public void SetPlayerIdentity(string name, string accountId, string networkId)
    {
        PlayerName = name;
        AccountId = accountId;
        NetworkPlayerId = networkId;

        SetPlayerName(PlayerName);

        // The remote icon is shown only for a non-null network id that differs from this device's
        // Network.player.guid and is not a guest id.
        if (NetworkPlayerId != null && 
            NetworkPlayerId != Network.player.guid && 
            !ServerManager.IsGuestPlayerID(NetworkPlayerId))
        {
            remotePlayerIcon.enabled = true;
        }
        else
        {
            remotePlayerIcon.enabled = false;
        }
    }

    public void SetPlayerQRInivitation(QRCodeScenarioInvite invitation, string networkId)
    {
        cachedQRInvite = invitation;

        // The label shows the waiting text, which CheckReadyState treats as not a real name.
        playerNameLabel.text = waitingForInvitaitonResponseName;
        NetworkPlayerId = networkId;

        SetState(State.WAITING_FOR_INVITATION_RESPONSE);
    }

    public void ResetWaitingForInvitation()
    {
        // Restores the waiting state from the cached invite and drops any army received. Slots not
        // created from a QR invite are left unchanged.
        if (IsFromQRCodeInvite)
        {
            SetPlayerQRInivitation(cachedQRInvite, NetworkPlayerId);
            ClearArmyMakeup();
        }
    }

    public void BeginSetArmyMakeup(int totalArmyJSONSize)
    {
        // Starts a new accumulation; later SetArmyMakeup calls append to this empty string.
        ArmyMakeupJSON = string.Empty;
        armyMakeupJSONSize = totalArmyJSONSize;
    }

    public void SetArmyMakeup(string json)
    {
        // A slot with a prebuilt army ignores incoming pieces. activeScenario is dereferenced
        // here, so SetData must have been called with a scenario.
        if (activeScenario.prebuiltArmies.ContainsKey(playerIndex))
        {
            return;
        }

        // If the pieces add up to more than the announced size, the lengths never match and the
        // makeup is never parsed.
        ArmyMakeupJSON += json;

        if (ArmyMakeupSet)
        {
            ArmyMakeup = JSONInterpreter_Structs.InterpretArmyMakeup((Hashtable)fastJSON.JSON.Parse(ArmyMakeupJSON));
            statusLabel.text = ArmyMakeup.uiRep.name;

            // Player colour at 0.6 alpha is used only when the makeup has no banner colour entry.
            Color color = GolemUtils.playerColors[playerIndex];
            color.a = 0.6f;

            // A non-negative bannerData[2] is looked up as a banner colour. ColorDataLoaded later
            // replaces the indicator colour with it.
            int colorInfo = ArmyMakeup.bannerData[2];
            if (colorInfo >= 0)
            {
                BannerUtils.GetBannerData(colorInfo, BannerPart.BannerPart_Color, ColorDataLoaded);
            }
            else
            {
                stateIndicator.color = color;
            }

            banner.SetActive(true);
            int SigilInfo = ArmyMakeup.bannerData[3];
            if (SigilInfo >= 0)
            {
                BannerUtils.GetBannerData(SigilInfo, BannerPart.BannerPart_Sigil, SigilDataLoaded);
            }
            else if (ArmyMakeup.declaredFaction != Faction.Faction_None)
            {
                int sigilInfoFaction = (int)ArmyMakeup.declaredFaction + BannerUtils.FACTION_INDEX_OFFSET;
                BannerUtils.GetBannerData(sigilInfoFaction, BannerPart.BannerPart_Sigil, SigilDataLoaded);
            }

            CheckReadyState();
        }
    }
    private void SigilDataLoaded(Hashtable data)
    {
        // If no data is returned, the texture named "Default" is requested.
        string sigilAssetName = "Default";
        if (data != null)
        {
            sigilAssetName = (string)data["Filename"];
        }
        TextureManager.RequestBannerSigilTexture(sigilAssetName, AssignSigilTexture);
    }

    private void AssignSigilTexture(Texture2D texture)
    {
        bannerSigil.mainTexture = texture;
        bannerSigil.SetDirty();
    }

    private void ColorDataLoaded(Hashtable data)
    {
        if (data != null)
        {
            // The channels are stored as doubles from 0 to 255. For example, 255, 128, 0 becomes
            // roughly (1, 0.502, 0) with full alpha. If data is null, the colour is left
            // unchanged.
            int red = (int)(double)data["Red"];
            int green = (int)(double)data["Green"];
            int blue = (int)(double)data["Blue"];
            stateIndicator.color = new Color(red / 255f, green / 255f, blue / 255f, 1f);
        }
    }

    public void SetPrebuiltArmyMakeup(ArmyMakeup armyMakeup)
    {
        ArmyMakeup = armyMakeup;
        ArmyMakeupJSON = JSONSerializer_Structs.SerializeToString_ArmyMakeup(armyMakeup);
        // Setting the expected size to the serialized length makes ArmyMakeupSet true unless
        // serialization produced an empty string.
        armyMakeupJSONSize = ArmyMakeupJSON.Length;

        if (ArmyMakeupSet)
        {

            statusLabel.text = ArmyMakeup.uiRep.name;

            Color color = GolemUtils.playerColors[playerIndex];
            color.a = 0.6f;

            int colorInfo = ArmyMakeup.bannerData[2];
            if (colorInfo >= 0)
            {
                BannerUtils.GetBannerData(colorInfo, BannerPart.BannerPart_Color, ColorDataLoaded);
            }
            else
            {
                stateIndicator.color = color;
            }

            banner.SetActive(true);
            int SigilInfo = ArmyMakeup.bannerData[3];

            if (SigilInfo >= 0)
            {
                BannerUtils.GetBannerData(SigilInfo, BannerPart.BannerPart_Sigil, SigilDataLoaded);
            }
            else if (ArmyMakeup.declaredFaction != Faction.Faction_None)
            {
                int sigilInfoFaction = (int)ArmyMakeup.declaredFaction + BannerUtils.FACTION_INDEX_OFFSET;
                BannerUtils.GetBannerData(sigilInfoFaction, BannerPart.BannerPart_Sigil, SigilDataLoaded);
            }
            CheckReadyState();
        }
    }

    private void ClearArmyMakeup()
    {
        ArmyMakeupJSON = null;
        armyMakeupJSONSize = 0;
        ArmyMakeup = new ArmyMakeup();
    }


    public void SetInProcess()
    {
        SetState(State.IN_PROCESS);
    }

    public void SetUnavailable()
    {
        // Only an AVAILABLE or ERROR slot can become unavailable, so a slot that is in process,
        // waiting or ready keeps its state.
        if (state == State.AVAILABLE || state == State.ERROR)
        {
            SetState(State.UNAVAILABLE);
        }
    }

    public void SetAvailable()
    {
        // The reverse of SetUnavailable: only UNAVAILABLE or ERROR slots return to AVAILABLE.
        if (state == State.UNAVAILABLE || state == State.ERROR)
        {
            SetState(State.AVAILABLE);
        }
    }

    /// <summary>
    /// clipNumber must be "BannerClip" followed by an integer. "BannerClip0" hides the icon.
    /// "BannerClip3" shows sprite "BannerClip3" and stores enum value 3. int.Parse throws if the
    /// suffix is not a number.
    /// </summary>
    public void SetBannerClipNumber(string clipNumber)
    {
        if (clipNumber == "BannerClip0")
        {
            bannerClipIcon.enabled = false;
        }
        else
        {
            bannerClipIcon.enabled = true;
            bannerClipIcon.spriteName = clipNumber;
        }

        clipNumber = clipNumber.Replace("BannerClip", string.Empty);
        bannerClipNumber = (BannerClip)(int.Parse(clipNumber));
    }

    /// <summary>
    /// Unlike Reset, Clear also drops the slot index, click callback, QR invite and PlayerName. It
    /// leaves the remote icon and the banner clip unchanged.
    /// </summary>
    public void Clear()
    {
        playerIndex = -1;
        clickCallback = null;

        PlayerName = null;
        AccountId = null;
        StylusName = null;
        NetworkPlayerId = null;
        ArmyMakeupJSON = null;
        armyMakeupJSONSize = 0;
        ArmyMakeup = new ArmyMakeup();
        cachedQRInvite = null;

        playerNameLabel.text = defaultPlayerName;
        statusLabel.text = defaultStatus;

        banner.SetActive(false);

        // The state is set to AVAILABLE before the readiness check, so a cleared slot is never
        // promoted to READY.
        SetState(State.AVAILABLE);
        CheckReadyState();
    }

    /// <summary>
    /// Reset keeps the slot index, callback, cached invite and PlayerName property. It restores the
    /// labels, hides the banner clip and remote icon, and returns to AVAILABLE.
    /// </summary>
    public void Reset()
    {
        SetPlayerName(defaultPlayerName);
        SetBannerClipNumber("BannerClip0");

        statusLabel.text = defaultStatus;

        AccountId = null;
        NetworkPlayerId = null;
        ArmyMakeupJSON = null;
        armyMakeupJSONSize = 0;
        ArmyMakeup = new ArmyMakeup();
        StylusName = null;

        banner.SetActive(false);
        remotePlayerIcon.enabled = false;
        
        SetState(State.AVAILABLE);
    }

    private void SetPlayerName(string name)
    {
        playerNameLabel.text = name;
        CheckReadyState();
    }

    public void SetSelectedState(bool state)
    {
        selectionBorder.enabled = state;
    }

    private void CheckReadyState()
    {
        // Readiness is judged from the visible label, so a placeholder name or the invitation text
        // means not ready.
        readyPlayer = playerNameLabel.text != defaultPlayerName && playerNameLabel.text != waitingForInvitaitonResponseName;

        // Only IN_PROCESS or WAITING_FOR_INVITATION_RESPONSE can become READY. An AVAILABLE slot
        // stays AVAILABLE even when it is complete.
        if ((state == State.IN_PROCESS || state == State.WAITING_FOR_INVITATION_RESPONSE) && IsReady)
        {
            SetState(State.READY);
        }
    }

    private void SetState(State newState)
    {
        // Returning early on the same state avoids resetting the indicator colour, for example
        // over a banner colour that has been loaded.
        if (state == newState)
        {
            return;
        }

        state = newState;

        switch (state)
        {
            case State.AVAILABLE:
                stateIndicator.color = availableColor;
                break;
            case State.UNAVAILABLE:
                stateIndicator.color = unavailableColor;
                break;
            case State.IN_PROCESS:
                stateIndicator.color = inProcessColor;
                break;
            case State.READY:
                break;
            case State.ERROR:
                stateIndicator.color = errorColor;
                break;
        }
    }

    public void OnClicked()
    {
        // Slots held by another networked, non-guest player ignore clicks on this device.
        if( NetworkPlayerId != null && 
            NetworkPlayerId != Network.player.guid && 
            !ServerManager.IsGuestPlayerID(NetworkPlayerId))
        {
            return;
        }

        if (clickCallback != null)
        {
            clickCallback(playerIndex);
        }
    }
}
