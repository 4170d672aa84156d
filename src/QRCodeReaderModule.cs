/*
 * Shows a live camera feed for scanning QR codes. Each decoded message goes to a
 * QRCodeStreamReader, which rebuilds a transfer that may span several codes on one channel, and
 * the result comes back through a single done callback. Initialize must run before scanning: it
 * resets the labels and the stream reader and sets up the help module, then ConfirmSecurityCode
 * picks the security code and starts the camera. OnReaderStartedCallback sizes and orients the
 * camera texture. OnMessageReadCallback passes each read to a coroutine that shows errors or
 * progress and, on completion, flashes the frame and hands back the data. The shared ignoreScans
 * flag drops reads while a popup, the help page or the flash is on screen.
 */
using System;
using System.Collections;
using System.Text;
using GolemArcana;
using Localize;
using UnityEngine;

public class QRCodeReaderModule : UIModule
{
    /// <summary>
    /// Called with true and the rebuilt data when the transfer completes, or with false and an
    /// empty string when the user cancels.
    /// </summary>
    public delegate void QRCodeReaderModuleDone(bool gotData, string data);

    private const string PREFAB_NAME = "UIPrefabs/QRCodeReaderModule";

    [SerializeField] private QRCodeReader qrReader;
    [SerializeField] private UITexture qrReaderRenderTexture;
    [SerializeField] private GameObject waitingObject;
    [SerializeField] private UIButton cancelButton;
    [SerializeField] private UIWidget rootWidget;

    [SerializeField] private UIInput securityCodeInput;
    [SerializeField] private GameObject securityCodeInputObject;
    [SerializeField] private UIButton securityCodeConfirmButton;

    [SerializeField] private UILabel securityCodeUsedLabel;
    [SerializeField] private UILabel receivedLabel;
    [SerializeField] private GameObject securityCodeObject;

    [SerializeField] private GameObject debugButtonGameObject;
    [SerializeField] private UIButton debugButton;

    [SerializeField] private UILabel scanSummaryLabel;

    [SerializeField] private UISprite[] allQRFramePieces;
    [SerializeField] private UISprite[] qrFrameCrosshairPieces;

    private Transform qrReaderRenderTextureTransform;

    private Quaternion baseQRReaderRenderTextureRotation = Quaternion.identity;

    //QR Reader data
    private QRCodeReaderHelpModule helpModule;
    /// <summary>
    /// Layout size of the camera texture in the prefab. Awake captures it once, and it is the box
    /// the live camera image is fitted into when the reader starts.
    /// </summary>
    private int maxWidth;
    private int maxHeight;
    private string lastScanStatus = string.Empty;
    private float startingModuleAlpha;
    private Color startingFrameColor;
    /// <summary>
    /// Taken from the camera texture when the reader starts. While it is true, Update sets a
    /// vertically flipped UV rect every frame.
    /// </summary>
    private bool verticallyMirrored;
    private Quaternion startingRot;
    /// <summary>
    /// Frame number of the last rotation change. Update only re-rotates on a later frame, so the
    /// texture turns at most once per frame.
    /// </summary>
    private int flipFrame;
    private DeviceOrientation orientation;
    private QRCodeReaderModuleDone onDoneCallback;
    private QRCodeStreamReader qrStreamReader;
    /// <summary>
    /// While true, OnMessageReadCallback throws away decoded messages. It is set while popups, the
    /// help module or the success flash are showing.
    /// </summary>
    private bool ignoreScans;

    public static QRCodeReaderModule CreateMe()
    {
        var returnMod = GetModuleByType<QRCodeReaderModule>(PREFAB_NAME);
        returnMod.isFullscreen = true;
        return returnMod;
    }

    private void Awake()
    {
        isFullscreen = true;
        maxWidth = qrReaderRenderTexture.width;
        maxHeight = qrReaderRenderTexture.height;
        startingFrameColor = allQRFramePieces[0].color; //only need to do this once
        // Saved once so that Initialize can restore the module's alpha each time it is reused from
        // the pool.
        startingModuleAlpha = rootWidget.alpha;
    }

    // Use this for initialization
    private void Start()
    {
        qrReaderRenderTextureTransform = qrReaderRenderTexture.transform;
        baseQRReaderRenderTextureRotation = qrReaderRenderTextureTransform.rotation;
    }

    public void Initialize(
        QRCodeReaderModuleDone onDoneCallback,
        int channel,
        string whatToScanSummary,
        bool useSecurityCode = false,
        string predeterminedSecurityKey = null
    )
    {
        // The debug button is only shown to a primary account flagged as a dev account.
        if (AccountManager.PrimaryAccount != null && AccountManager.PrimaryAccount.IsDevAccount)
        {
            debugButtonGameObject.SetActive(true);
            debugButton.isEnabled = true;
        }
        else
        {
            debugButtonGameObject.SetActive(false);
        }
        scanSummaryLabel.text = whatToScanSummary;
        cancelButton.enabled = true;
        ignoreScans = false;
        securityCodeInput.value = string.Empty;
        this.onDoneCallback = onDoneCallback;
        rootWidget.alpha = startingModuleAlpha;
        ResetAllInfoLabels();

        // The stream reader is reused across calls, but OnPooled sets it to null, so after pooling
        // a new one is built here. It must exist before ConfirmSecurityCode runs, because that
        // method calls Reset on it.
        if (qrStreamReader != null)
        {
            qrStreamReader.Reset(channel);
        }
        else
        {
            qrStreamReader = new QRCodeStreamReader(channel);
        }

        if (helpModule == null)
        {
            helpModule = QRCodeReaderHelpModule.CreateMe();
        }

        // Closing the help module re-enables scanning. With helper popups on, help is shown at
        // once and scans stay blocked until it closes. Otherwise it is parked among sleeping
        // modules so that HelpClicked can show it later.
        helpModule.Initialize(() => { ignoreScans = false; }, whatToScanSummary);
        if (Initializer.UseQRHelperPopups)
        {
            ignoreScans = true;
            AddChild(helpModule);
        }
        else
        {
            manager.AddToSleepingModules(helpModule);
        }

        // The scan view stays hidden until the camera reports that it has started.
        HideScanSection();
        ShowWaitingForCamera();
        ConfirmSecurityCode(useSecurityCode, channel, predeterminedSecurityKey);
    }

    //triggered in the editor
    public void HelpClicked()
    {
        ignoreScans = true;
        AddChild(helpModule);
    }


    public void Cancel()
    {
        // Does nothing once the transfer is complete, because the read routine disables the cancel
        // button before it flashes and reports success.
        if (cancelButton.enabled)
        {
            if (onDoneCallback != null)
            {
                onDoneCallback(false, string.Empty);
            }
            Pool();
        }
    }

    public void DebugButton()
    {
        // Collects the wait states and the stream reader's own ToString text into one string and
        // shows it in a popup on the parent.
        StringBuilder builder = new StringBuilder();
        builder.AppendLine("Waiting For Security Code: " + securityCodeInputObject.activeSelf.ToString());
        builder.AppendLine("Waiting For Camera to Start: " + waitingObject.activeSelf.ToString());;
        builder.AppendLine("QR Stream Reader Available: " + (qrStreamReader != null).ToString());

        if (qrStreamReader != null)
        {
            builder.AppendLine(qrStreamReader.ToString());
        }

        TreeParent.AddChild(DebugPopup.CreateMe(builder.ToString()));
    }

    private void ConfirmSecurityCode(bool useSecurityCode, int channel, string predeterminedSecurityKey)
    {
        string securityCode;
        // With security on and no preset key, a random code is generated and its panel is shown. A
        // preset key is used with the panel hidden. With security off, the stream reader gets an
        // empty code and the label reads N/A.
        if (useSecurityCode)
        {
            if (string.IsNullOrEmpty(predeterminedSecurityKey))
            {
                securityCode = QRCodeStream.GetRandomSecurityCode();
                securityCodeObject.SetActive(true);
            }
            else
            {
                securityCode = predeterminedSecurityKey;
                securityCodeObject.SetActive(false);
            }
            securityCodeUsedLabel.text = securityCode;
        }
        else
        {
            securityCode = string.Empty;
            securityCodeUsedLabel.text = Strings.T("N/A");
            securityCodeObject.SetActive(false);
        }

        HideSecurityCodeInput();
        ShowWaitingForCamera();
        // The stream reader is reset with the channel and code before the camera starts, so the
        // very first read is checked against them.
        qrStreamReader.Reset(channel, securityCode);
        qrReader.StartReader(OnReaderStartedCallback, OnMessageReadCallback);
    }

    private void OnReaderStartedCallback(bool success)
    {
        if (success)
        {
            log.Debug("START YOUR QR CODE READING ENGINES!");
            HideWaitingForCamera();
            HideSecurityCodeInput();
            ShowScanSection();

            qrReaderRenderTexture.mainTexture = qrReader.ReaderTexture;

            // Baseline rotation that Update uses for orientation changes. It is taken before the
            // possible half turn below.
            startingRot = qrReaderRenderTexture.cachedTransform.rotation;
            verticallyMirrored = qrReader.ReaderTexture.videoVerticallyMirrored;
            orientation = LazySingletonBehavior<UIManager>.Instance.LastKnownValidOrienation;

            flipFrame = UnityEngine.Time.frameCount;
            //handle Resizing from webcam
            qrReaderRenderTexture.MakePixelPerfect();
            qrReaderRenderTexture.ResizeCollider();

            //Resize to Module size
            float ratioW = ((float)maxWidth) / qrReaderRenderTexture.width;
            float ratioH = ((float)maxHeight) / qrReaderRenderTexture.height;

            float ratio = 1f;
            // Scales by the smaller ratio when the image is too big in either dimension or smaller
            // in both. For example, with a 800x600 box and a 1280x720 feed, ratioW is 0.625 and
            // ratioH is 0.833, so the image becomes 800x450. If one ratio is above 1 and the other
            // is exactly 1, the size is kept as is.
            if (ratioW < 1f || ratioH < 1f || (ratioW > 1f && ratioH > 1f))
            {
                if (ratioW < ratioH)
                {
                    ratio = ratioW;
                }
                else 
                {
                    ratio = ratioH;
                }
            }

            qrReaderRenderTexture.width = (int)(ratio * qrReaderRenderTexture.width);
            qrReaderRenderTexture.height = (int)(ratio* qrReaderRenderTexture.height);

            // The condition is false only when the last known orientation is LandscapeLeft and the
            // accelerometer also reads LandscapeLeft. In every other case the image is turned half
            // a turn.
            if (orientation != DeviceOrientation.LandscapeLeft || orientation != GetAccelerometerOrientation())
            {
                qrReaderRenderTexture.cachedTransform.Rotate(Vector3.forward, 180f, Space.Self);
            }

        }
        else
        {
            // If the camera fails to start, a red popup pools the module when dismissed. The done
            // callback is not called on this path.
            AddChild(
                SimpleColorPopup.CreateMe(
                    () => { Pool(); },
                    SimpleColorPopup.RED_ERROR_COLOR,
                    Strings.T("Unable to Start Camera"),
                    Strings.T("Please try again.")
                )
            );
        }
    }

    private DeviceOrientation GetAccelerometerOrientation()
    {
        // Only the sign of the accelerometer's x value is used; zero or negative counts as
        // LandscapeLeft.
        if (Input.acceleration.x <= 0)
        {
            return DeviceOrientation.LandscapeLeft;
        }
        return DeviceOrientation.LandscapeRight;
    }

    private void OnMessageReadCallback(string message)
    {
        if (ignoreScans)
        {
            log.Info("Ignoring Reads");
            return;
        }

        // Handling runs as a coroutine so that popups and the frame flash can wait without
        // blocking the frame.
        StartCoroutine(OnMessageReadRoutine(message));
    }

    private IEnumerator OnMessageReadRoutine(string message)
    {
        // Each failure status maps to a message for the user. The duplicate and out-of-order
        // messages show ExpectedPacketNumber plus one, so an expected number of 2 asks for code 3.
        QRCodeStreamReader.READ_STATUS result = qrStreamReader.Read(message);
        if (result == QRCodeStreamReader.READ_STATUS.BAD_HASH)
        {
            lastScanStatus = Strings.T("BAD DATA SCANNED. TRY SCANNING THE CODE AGAIN.");
        }
        else if (result == QRCodeStreamReader.READ_STATUS.BAD_SEQUENCE)
        {
            lastScanStatus = Strings.T("THE CODE SCANNED IS NOT PART OF THE CURRENT DATA TRANSFER");
        }
        else if (result == QRCodeStreamReader.READ_STATUS.DUPLICATE)
        {
            lastScanStatus = Strings.T("THAT CODE HAS ALREADY BEEN READ. PLEASE SELECT CODE {0} ON THE OTHER DEVICE.", qrStreamReader.ExpectedPacketNumber + 1);
        }
        else if (result == QRCodeStreamReader.READ_STATUS.ERROR)
        {
            lastScanStatus = Strings.T("THE CODE SCANNED WAS NOT GENERATED BY THE GOLEM ARCANA APP");
        }
        else if (result == QRCodeStreamReader.READ_STATUS.OUT_OF_ORDER)
        {
            lastScanStatus = Strings.T("EXPECTED CODE {0}. PLEASE SELECT CODE {0} ON THE OTHER DEVICE.", qrStreamReader.ExpectedPacketNumber + 1);
        }
        else if (result == QRCodeStreamReader.READ_STATUS.WRONG_CHANNEL)
        {
            lastScanStatus = Strings.T("EXPECTING {0} CODE.", QRStreamChannelHelper.GetChannelName(qrStreamReader.channel));
        }

        // Any non-OK status, including one with no message set above, shows the previous
        // lastScanStatus text in the popup.
        if (result != QRCodeStreamReader.READ_STATUS.OK)
        {
            // Scans stay blocked until the error popup is dismissed, then resume. The stream
            // reader is left in whatever state Read put it.
            ignoreScans = true;
            SoundManager.PlaySound(SoundConstants.NEGATIVE);
            string header = Strings.T("ERROR READING CODE");
            string body = lastScanStatus;
            bool waitingForPopup = true;
            SimpleColorPopup popup = SimpleColorPopup.CreateMe(
                () => { waitingForPopup = false; }, 
                SimpleColorPopup.SCAN_SUCCESS_NOTIFCATION_COLOR,
                header,
                body
            );
            AddChild(popup);
            while (waitingForPopup)
            {
                yield return null;
            }
            ignoreScans = false;
            yield break;
        }
        else if (qrStreamReader.Status == QRCodeStreamReader.READER_STATUS.COMPLETE)
        {
            // On completion, cancel is disabled and the camera is paused before the flash, so no
            // further reads arrive and Cancel cannot fire.
            cancelButton.enabled = false;
            qrReader.PauseReader();
        }

        // The progress label is filled only for transfers that need more than one code.
        if (qrStreamReader.RequiredPacketCount > 1)
        {
            receivedLabel.text = Strings.T("SCANNING CODE {0} of {1}", qrStreamReader.NumberOfPackets, qrStreamReader.RequiredPacketCount);

        }
        else
        {
            receivedLabel.text = string.Empty;
        }

        // Scans are blocked during feedback. On the complete path they are never re-enabled,
        // because the module pools itself.
        ignoreScans = true;
        //Pause, play sound, show green status color
        log.Debug("message read, starting notifcation routine");
        SoundManager.PlaySound(SoundConstants.POSITIVE);
        Color greenColor = Color.green;

        if (qrStreamReader.Status == QRCodeStreamReader.READER_STATUS.COMPLETE)
        {
            // Six loops of two 0.25-second waits flash the frame for 3 seconds before the callback
            // gets the rebuilt data and the module pools.
            float timePerColor = .25f;
            int colorChangeLoops = 6;
            SetQRFrameColor(greenColor);
            while (colorChangeLoops > 0)
            {
                yield return new WaitForSeconds(timePerColor);
                SetQRFrameColor(greenColor);
                yield return new WaitForSeconds(timePerColor);
                SetQRFrameColor(startingFrameColor);
                colorChangeLoops--;
            }

            if (onDoneCallback != null)
            {
                onDoneCallback(true, qrStreamReader.Data);
            }
            Pool();
        }
        else
        {
            // If codes remain, the user gets either a yellow popup saying how many are left or the
            // same 3-second flash. Scanning resumes afterwards in both cases, and also when
            // nothing remains but the reader is not yet complete.
            if (qrStreamReader.PacketsRequiredToComplete > 0)
            {
                if (Initializer.UseQRHelperPopups)
                {
                    string header = Strings.T("MULTIPLE QR CODES");
                    string body = Strings.T("{0} of {1} codes scanned. You will need to scan {2} more to complete the process.",
                        qrStreamReader.NumberOfPackets,
                        qrStreamReader.RequiredPacketCount,
                        qrStreamReader.PacketsRequiredToComplete
                    );
                    bool waitingForPopup = true;
                    SimpleColorPopup popup = SimpleColorPopup.CreateMe(
                        () => { waitingForPopup = false; },
                        SimpleColorPopup.YELLOW_WARNING_COLOR,
                        header,
                        body
                    );
                    AddChild(popup);
                    while (waitingForPopup)
                    {
                        yield return null;
                    }
                }
                else
                {
                    float timePerColor = .25f;
                    int colorChangeLoops = 6;
                    SetQRFrameColor(greenColor);
                    while (colorChangeLoops > 0)
                    {
                        yield return new WaitForSeconds(timePerColor);
                        SetQRFrameColor(greenColor);
                        yield return new WaitForSeconds(timePerColor);
                        SetQRFrameColor(startingFrameColor);
                        colorChangeLoops--;
                    }
                }
            }
            ignoreScans = false;
        }
    }

    private void EnableQRFrame(bool enabeld)
    {
        foreach (var piece in allQRFramePieces)
        {
            // Writes enabled only when the value differs from the one wanted.
            if (piece.enabled != enabeld)
            {
                piece.enabled = enabeld;
            }
        }
    }

    private void SetQRFrameColor(Color color)
    {
        foreach (var piece in allQRFramePieces)
        {
            piece.color = color;
        }
    }

    private void ShowSecurityCodeInput()
    {
        if (!securityCodeInputObject.activeSelf)
        {
            securityCodeInputObject.SetActive(true);
        }

        securityCodeConfirmButton.isEnabled = true;
        securityCodeInput.value = string.Empty;
    }

    private void HideSecurityCodeInput()
    {
        if (securityCodeInputObject.activeSelf)
        {
            securityCodeInputObject.SetActive(false);
        }
    }

    private void ShowWaitingForCamera()
    {
        if (!waitingObject.activeSelf)
        {
            waitingObject.SetActive(true);
        }
    }

    private void HideWaitingForCamera()
    {
        if (waitingObject.activeSelf)
        {
            waitingObject.SetActive(false);
        }
    }

    private void ShowScanSection()
    {
        qrReaderRenderTexture.enabled = true;
        EnableQRFrame(true);
        SetQRFrameColor(startingFrameColor);
    }

    private void HideScanSection()
    {
        EnableQRFrame(false);
        qrReaderRenderTexture.enabled = false;
    }

    private void ResetAllInfoLabels()
    {
        securityCodeUsedLabel.text = Strings.T("N/A");
        receivedLabel.text = string.Empty;
    }

    // Update is called once per frame
    private void Update()
    {
        // Forces the typed security code to upper case every frame.
        securityCodeInput.value = securityCodeInput.value.ToUpper();

        if (qrReaderRenderTexture.enabled)
        {
            DeviceOrientation currentOrientation = LazySingletonBehavior<UIManager>.Instance.LastKnownValidOrienation;
            // When the orientation changes, at least one frame after the last change, the rotation
            // is reset to the baseline combined with the camera's reported rotation angle.
            if (orientation != currentOrientation && UnityEngine.Time.frameCount > flipFrame)
            {
                qrReaderRenderTexture.cachedTransform.rotation = startingRot * Quaternion.AngleAxis(qrReader.ReaderTexture.videoRotationAngle, Vector3.forward);
                orientation = currentOrientation;
                flipFrame = UnityEngine.Time.frameCount;
            }

            if (verticallyMirrored)
            {
                qrReaderRenderTexture.uvRect = new Rect(0, 1, 1, -1); // flip vertically
            }
        }
    }

    protected override void OnPooled()
    {
        // The help module is pooled only while it sits on a sleeping branch. The texture is then
        // cleared, the camera stopped and the stream reader dropped, so the next Initialize builds
        // a fresh one.
        if (helpModule != null && helpModule.IsOnSleepingBranch())
        {
            helpModule.Pool();
        }
        qrReaderRenderTexture.mainTexture = null;
        qrReaderRenderTexture.enabled = false;
        qrReader.StopReader();
        qrStreamReader = null;
        base.OnPooled();
    }

    private void OnDestroy()
    {
    }
}
