/*
 * Header for the events screen, showing the account's username and, when that label exists, its
 * emissary point totals. The scan button opens a QR reader. Each good scan is passed to the event
 * manager, and a popup then reports the outcome and offers another scan, so scanning can repeat
 * until the user cancels.
 */
using UnityEngine;

public class EventsHeaderWidget : UIModuleWidget {

    [SerializeField]
    private UILabel usernameLabel;
	[SerializeField]
	private UILabel emissaryPointsLabel;

    public void SetData(Account currentAccount)
    {
        usernameLabel.text = currentAccount.Username;

        // The points label is optional, so a header without it shows only the username.
        if(emissaryPointsLabel != null) {
			int emissaryPoints = currentAccount.EPWalletBalance;
			int current = 0;
			int previous = 0;
			// ActiveEPE picks which of the two stored values is shown as current and which as
			// previous. For example, with "epe0" active, EPE0 = 3 and EPE1 = 5, current is 5 and
			// previous is 3.
			if(currentAccount.ActiveEPE == "epe0")
			{
				current = currentAccount.EPE1;
				previous = currentAccount.EPE0;
			}
			else
			{
				current = currentAccount.EPE0;
				previous = currentAccount.EPE1;
			}
			
			string title = string.Empty;
			// A negative balance or total means the numbers are not yet known, and then a "not
			// synced" message is shown instead of the figures.
			if(emissaryPoints >= 0 && current >= 0 && previous >= 0)
			{
				title = Localize.Strings.T("Emissary Points Available: {0}\n( Points Available on the 15th: {1} , Recently Earned Points {2} )", new object[]{emissaryPoints, current, previous});
			}
			else
			{
				title = Localize.Strings.T("Points Not Synced Yet");
			}

			emissaryPointsLabel.text = title;
        }
    }

    public void GeneratePlayerCodeClicked()
    {
    }

    /// <summary>
    /// Start Reading the VP Record of a player
    /// </summary>
    public void ScanEventResultsClicked()
    {
        StartReadingEndGameResults();
    }

    /// <summary>
    /// Start QRCode reading module to read end game results
    /// </summary>
    private void StartReadingEndGameResults()
    {
        QRCodeReaderModule module = QRCodeReaderModule.CreateMe();
        ParentUIModule.AddChild(module);
        string message = Localize.Strings.T("You will use your device to scan the GAME RESULT CODE to record participation and outcomes.");
        // EndGameQRCodeScanDone is passed in as the callback that receives the scanned text.
        module.Initialize(EndGameQRCodeScanDone, 1, message);
    }


    /// <summary>
    /// callback method from qr code reader module.Once the code is read
    /// </summary>
    /// <param name="validMessage"> did manage to scan a valid message</param>
    /// <param name="message">message scanned</param>
    private void EndGameQRCodeScanDone(bool validMessage, string message)
    {
        // An invalid scan is ignored without any popup.
        if (validMessage)
        {
            //handle the end game qr message here;
            GolemEventManager.EventEndGameResult result = GolemEventManager.Instance.HandleEndGameQRData(message);
            // The "scan another" popup is added before the result popup. Confirming it reopens the
            // QR reader, so scans can run in a chain.
            ParentUIModule.AddChild(Popup.CreateMe(Localize.Strings.T("SCAN ANOTHER RESULT?"), Localize.Strings.T("HIT OKAY TO CONTINUE SCANNING RESULTS OR CANCEL TO STOP"), () =>
            {
                StartReadingEndGameResults();
            }, () =>
            {
                //Popup is cancelled
            }));

            // An invalid result shows the manager's own error message. A valid result shows a
            // success notice that names the matched event.
            if (!result.Valid)
                ParentUIModule.AddChild(Popup.CreateMe(Localize.Strings.T("Error Proccessing Data"), result.Message ));
            else
            {
                string notificationTitle = Localize.Strings.T("SCANNED GAME RESULT");
                string notificationMessage = Localize.Strings.T("Scanned GAME RESULT for event {0}", result.MatchingEvent.Name);
                SimpleColorPopup popup = SimpleColorPopup.CreateMe(() =>
                {
                    //Notification is closed
                }, SimpleColorPopup.SCAN_SUCCESS_NOTIFCATION_COLOR, notificationTitle, notificationMessage);
                ParentUIModule.AddChild(popup);
            }
        }
        
    }
}
