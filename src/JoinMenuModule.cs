/*
 * Join flow for a hosted game. Initialize and the move-forward button each open a QR code reader
 * as a child, and the more-info button opens a large explanatory popup. When a scan returns data
 * that decodes to an invite, a notification popup is added to the parent and this menu hides.
 * Writing the invite data and creating the server wait for that popup's callback. Undecodable data
 * shows an error popup and pools the menu, and an empty result just pools it.
 */
using UnityEngine;
using GolemArcana;

public class JoinMenuModule : UIModule
{
    private static string PREFAB = "UIPrefabs/JoinMenuModule";
    public static JoinMenuModule CreateMe()
    {
        JoinMenuModule retModule = GetModuleByType<JoinMenuModule>(PREFAB);
        return retModule;
    }

    public void Initialize()
    {
        QRPopupOK();

    }

    #region Public Button Callbacks

    public void OnMoveForwardClicked()
    {
        QRPopupOK();
    }

    public void OnMoreInfoClicked()
    {
        QRPopupTellMeMore();
    }

    public void OnCancelledClicked()
    {
        Pool();
    }

    #endregion

    /// <summary>
    /// Each call creates and attaches a new reader, so every press of move forward adds another
    /// child.
    /// </summary>
    void QRPopupOK()
    {
        QRCodeReaderModule scanCodeModule = QRCodeReaderModule.CreateMe();
        AddChild(scanCodeModule);
        string messageText = Localize.Strings.T("You will use your device to scan the GAME QR CODE to choose the offered Player Position in the hosted game.");
        scanCodeModule.Initialize(OnScanComplete, QRCODE_READER_MODE.SCANNING_GAME_CODE, messageText, false);
    }

    void QRPopupTellMeMore()
    {
        string popupTitle = Localize.Strings.T("SCANNING INVITATION CODE");
        string popupMessage = Localize.Strings.T("A GAME HOST MUST GENERATE AN INVITATION CODE FOR YOU TO SCAN WHEN SELECTING PLAYER POSTIONS. THE SCANNED CODE WILL ALLOW YOU TO THEN TRANSFER YOUR ACCOUNT AND ARMY INFORMATION TO THE HOST DEVICE WITHOUT AN INTERNET CONNECITON.");

        Popup popup = Popup.CreateMe(popupTitle, popupMessage, null, null, Popup.PopupSize.Large, true);
        AddChild(popup);
    }

    /// <summary>
    /// gotData false is treated as a cancel. Data that CreateFromCompactData cannot turn into an
    /// invite counts as an error.
    /// </summary>
    void OnScanComplete(bool gotData, string data)
    {
        if (gotData)
        {
            var qrData = QRCodeScenarioInvite.CreateFromCompactData(data);
            if (qrData != null)
            {
	            // The position is shown one-based, so a PlayerPosition of 0 displays as position
	            // 1.
	            string notificationMessage = string.Format(Localize.Strings.T("Joining hosted game for player position {0}"), qrData.PlayerPosition + 1);

                // The server calls run only inside the popup's callback, not when the scan
                // completes.
                SimpleColorPopup simpleColorPopup = SimpleColorPopup.CreateMe(()=>
                             {
                                 ServerManager.WriteQRInviteData(data);
                                 ServerManager.CreateServer(ServerManager.QR_JOIN_SERVERNAME, ServerManager.QR_JOIN_SCENARIONAME, 1, 0);
                             }, SimpleColorPopup.SCAN_SUCCESS_NOTIFCATION_COLOR, Localize.Strings.T("SCANNED GAME CODE"), notificationMessage);
                // The popup is attached to the parent rather than to this module, and this module
                // is hidden rather than pooled.
                TreeParent.AddChild(simpleColorPopup);
                Hidden = true;
                HandleVisibility();
            }
            else
            {
                log.Debug("UNABLE TO DECODE DATA");
                Popup.ShowPopup(this, Localize.Strings.T("ERROR"), Localize.Strings.T("QR Code contains an error. Have host create new code."), null, null, Popup.PopupSize.Small);
                Pool();
            }
        }
        else
        {
            log.Debug("RECEIVED NO DATA. POSSIBLE THAT THEY CANCELED");
            Pool();
        }
    }

    void OnServerInitialized()
    {
        ServerManager.LaunchGame();
        Pool();
    }


}
