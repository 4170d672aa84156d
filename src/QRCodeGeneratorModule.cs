/*
 * Shows data as one QR code, or as a numbered run of QR codes, for another device to scan.
 * Initialize resets state, sets up the labels and the reused help module, then either waits for a
 * typed security code, handled by ConfirmSecurityCode, or goes straight to OnInitialized. In
 * stream mode OnInitialized splits the data into packets with a QRCodeStreamWriter; otherwise the
 * raw data becomes a single code. ShowCode renders each code on first display and caches its
 * texture by index, and that cache is destroyed on re-initialisation and on pooling. Scanning past
 * the last code runs the done callback and pools the module; Cancel runs the cancelled callback
 * and pools it.
 */
using CielaSpike.Unity.Barcode;
using Localize;
using UnityEngine;

using System;
using System.Text;

public class QRCodeGeneratorModule : UIModule
{
    private const string PREFAB_NAME = "UIPrefabs/QRCodeGeneratorModule";

    /// <summary>
    /// The stream channels that codes are written on (QRCODE_READER_MODE).
    /// </summary>
    public static class Type
    {
        public const int Event = QRCODE_READER_MODE.SCANNING_EVENT_CODE;
    }

    /// <summary>
    /// Used by both generator constructors in Awake; the three size fields below are passed only
    /// when useCustomParameters is set.
    /// </summary>
    [SerializeField]
    private QrCodeErrorCorrectionLevel errorCorrectionLevel = QrCodeErrorCorrectionLevel.High;

    [SerializeField]
    private int textureWidth = 1024;

    [SerializeField]
    private int textureHeight = 1024;

    [SerializeField]
    private int textureMargin = 10;

    [SerializeField]
    private UITexture qrCodeTexture;

    [SerializeField]
    private UILabel headerLabel;

    [SerializeField]
    private UILabel securityCodeLabel;

    [SerializeField]
    private UILabel currentCodeLabel;

    [SerializeField]
    private UIButton leftCodeButton;

    [SerializeField]
    private UIButton rightCodeButton;

    [SerializeField]
    private UIInput securityCodeInput;

    [SerializeField]
    private GameObject securityCodeGameObjet;

    [SerializeField]
    private UIButton securityCodeConfirmButton;

    [SerializeField]
    private GameObject debugButtonGameObject;

    [SerializeField]
    private UIButton debugButton;

    [SerializeField]
    private UILabel codeSummaryLabel;

    [SerializeField]
    private GameObject securityCodeAnchor;

    [SerializeField]
    private GameObject changeCodeAnchor;

    /// <summary>
    /// Created on the first Initialize and reused by every later one.
    /// </summary>
    private QRCodeGeneratorHelpModule helpModule;

    [SerializeField]
    private bool useCustomParameters = false;

    private string securityCode = string.Empty;

    /// <summary>
    /// Set only in stream mode and cleared on pooling; ScannedCodeClicked, LeftButton and
    /// RightButton check it to tell a run of codes from a single one.
    /// </summary>
    private QRCodePacket[] generatedPackets;

    /// <summary>
    /// One slot per code, filled by ShowCode on first display; slots still null are codes not yet
    /// shown.
    /// </summary>
    private Texture2D[] generatedTextures;

    private string rawData;

    private QRCodeGenerator generator;

    private QRCodeStreamWriter qrStreamWriter;

    private int currentIndex;

    private int channel;

    /// <summary>
    /// Highest index shown since the last Initialize; starting at int.MinValue lets the first
    /// ShowCode(0) raise it to 0.
    /// </summary>
    private int maxIndex = int.MinValue;

    private Action doneCallback;

    private Action cancelledCallback;

    public static QRCodeGeneratorModule CreateMe()
    {
        var module = GetModuleByType<QRCodeGeneratorModule>(PREFAB_NAME);

        module.isFullscreen = true;

        return module;
    }

    public void Cancel()
    {
        if (cancelledCallback != null)
        {
            cancelledCallback();
        }

        Pool();
    }

    /// <summary>
    /// Moves on to the next code, or finishes once the last one has been scanned; with a single
    /// non-stream code the first click finishes.
    /// </summary>
    public void ScannedCodeClicked()
    {
        if (generatedPackets != null)
        {
            int nextIndex = currentIndex + 1;

            if (nextIndex == generatedPackets.Length)
            {
                OnDone();
            }
            else
            {
                ShowCode(generatedPackets[nextIndex].QRData, nextIndex);

                // show help tutorial if needed
                if (Initializer.UseQRHelperPopups && currentIndex == maxIndex)
                {
                    // ShowCode has just set currentIndex, so equality with maxIndex means this
                    // code is being reached for the first time, and the popup appears once per new
                    // code. With 3 codes, moving from the first code to the second fills the
                    // message with 1, 3 and 2.
                    string warning = Strings.T("MULTIPLE QR CODES");
                    string message = Strings.T("{0} of {1} QR CODES transfered. You will need to transfer {2} more to complete the process. The next code is ready to scan.", currentIndex, generatedTextures.Length, generatedTextures.Length - currentIndex);

                    SimpleColorPopup popup = SimpleColorPopup.CreateMe(null, SimpleColorPopup.YELLOW_WARNING_COLOR, warning, message);

                    this.AddChild(popup);
                }
            }

        }
        else
        {
            OnDone();
        }
    }

    public void HelpClicked()
    {
        AddChild(helpModule);
    }

    /// <summary>
    /// codeSummary must not be null, since it is upper-cased below. Both callbacks are cleared
    /// here, so SetDoneCallback and SetCancelledCallback must be called after Initialize, not
    /// before.
    /// </summary>
    public void Initialize(int channel, string rawData, string headerText, string codeSummary, string imageText, bool useStream, bool expectsSecurityCode = false,
        string predeterminedSecurityCode = null)
    {
        if (AccountManager.PrimaryAccount != null && AccountManager.PrimaryAccount.IsDevAccount)
        {
            debugButtonGameObject.SetActive(true);
            debugButton.isEnabled = true;
        }
        else
        {
            debugButtonGameObject.SetActive(false);
        }

        // Pools the module before any screen state is set, and without running a callback.
        if (rawData == null)
        {
            log.Error("CAN'T SET WITN NULL DATA");
            Pool();
            return;
        }

        maxIndex = int.MinValue;

        cancelledCallback = null;
        doneCallback = null;

        this.rawData = rawData;
        this.channel = channel;

        this.headerLabel.text = headerText;

        this.codeSummaryLabel.text = codeSummary.ToUpper();

        securityCodeInput.value = string.Empty;

        this.qrCodeTexture.enabled = false;

        securityCodeAnchor.SetActive(false);
        changeCodeAnchor.SetActive(false);

        securityCodeLabel.text = "NONE";
        currentCodeLabel.text = "?/?";


        if (helpModule == null)
        {
            helpModule = QRCodeGeneratorHelpModule.CreateMe();
        }

        helpModule.Initialize(codeSummary, imageText);

        // show help tutorial if needed
        if (Initializer.UseQRHelperPopups)
        {
            AddChild(helpModule);
        }
        else
        {
            manager.AddToSleepingModules(helpModule);
        }

        // A security code applies only in stream mode; when useStream is false,
        // expectsSecurityCode is ignored and no code is used.
        if (expectsSecurityCode && useStream)
        {
            // With no code supplied, generation stops here until ConfirmSecurityCode is called
            // from the input panel.
            if (string.IsNullOrEmpty(predeterminedSecurityCode))
            {
                if (!securityCodeGameObjet.activeSelf)
                {
                    securityCodeGameObjet.SetActive(true);
                }

            }
            else
            {
                if (securityCodeGameObjet.activeSelf)
                {
                    securityCodeGameObjet.SetActive(false);
                }

                // skips the generation form security code input
                OnInitialized(useStream, predeterminedSecurityCode, channel, true);

            }
        }
        else
        {
            if (securityCodeGameObjet.activeSelf)
            {
                securityCodeGameObjet.SetActive(false);
            }

            OnInitialized(useStream, string.Empty, channel, false);
        }
    }

    public void SetDoneCallback(Action doneCallback)
    {
        this.doneCallback = doneCallback;
    }

    public void SetCancelledCallback(Action cancelledCallback)
    {
        this.cancelledCallback = cancelledCallback;
    }

    /// <summary>
    /// The callback runs before pooling, while the generated codes are still in place.
    /// </summary>
    private void OnDone()
    {
        if (doneCallback != null)
        {
            doneCallback();
        }

        Pool();
    }

    /// <summary>
    /// Earlier textures are destroyed first, so each call starts from an empty cache sized to the
    /// new number of codes. The writer is reused through Reset rather than rebuilt. At least one
    /// packet must be generated, because packet 0 is shown at once.
    /// </summary>
    private void OnInitialized(bool useStream, string securityCode, int channel, bool usingPrederminedSecurityCode = false)
    {
        DestroyGeneratedTextures();

        if (useStream)
        {
            if (qrStreamWriter == null)
            {
                qrStreamWriter = new QRCodeStreamWriter(channel, securityCode);
            }
            else
            {
                qrStreamWriter.Reset(channel, securityCode);
            }

            // only show keycode if it was generated
            if (!string.IsNullOrEmpty(securityCode) && !usingPrederminedSecurityCode)
            {
                securityCodeAnchor.SetActive(true);
                securityCodeLabel.text = securityCode;
            }

            qrStreamWriter.Write(rawData);

            this.generatedPackets = qrStreamWriter.GeneratePackets();

            this.generatedTextures = new Texture2D[qrStreamWriter.NumberOfPackets];

            ShowCode(this.generatedPackets[0].QRData, 0);
        }
        else
        {
            // Dropping the writer makes DebugButton report that no stream is in use.
            this.qrStreamWriter = null;

            this.generatedTextures = new Texture2D[1];

            ShowCode(rawData, 0);
        }
    }

    /// <summary>
    /// Generating a texture needs the generator created in Awake. If the generator returns null,
    /// the error is logged and the slot stays empty, so showing that index again retries
    /// generation.
    /// </summary>
    private void ShowCode(string data, int index)
    {
        currentIndex = index;

        if (currentIndex > maxIndex)
        {
            maxIndex = currentIndex;
        }

        if (generatedTextures[index] == null)
        {
            Texture2D texture = generator.GetTexture(data);

            if (texture != null)
            {
                generatedTextures[index] = texture;

                EnableTexture(texture);
            }
            else
            {
                log.Error("unable to get texture from generator plugin");
            }
        }
        else
        {
            EnableTexture(generatedTextures[index]);
        }

        // Shown one-based: index 0 of 3 codes reads "1/3".
        currentCodeLabel.text = (currentIndex + 1) + "/" + (generatedTextures.Length);


        // Once shown, the arrows stay visible until the next Initialize hides them.
        if (generatedTextures.Length > 1 && !changeCodeAnchor.activeSelf &&  maxIndex >= 1)         //  changed here so that the ">" and "<" buttons only show up if you have already "read" two codes
        {
            changeCodeAnchor.SetActive(true);
        }

        if (currentIndex == 0)
        {
            leftCodeButton.isEnabled = false;
        }
        else
        {
            leftCodeButton.isEnabled = true;
        }
    }

    /// <summary>
    /// Has no lower-bound check of its own; it depends on ShowCode disabling the left button while
    /// index 0 is shown.
    /// </summary>
    public void LeftButton()
    {
        if (generatedPackets != null)
        {
            int prevIndex = currentIndex - 1;

            ShowCode(generatedPackets[prevIndex].QRData, prevIndex);
        }
    }

    /// <summary>
    /// Unlike ScannedCodeClicked, it stops at the last code instead of finishing, and it never
    /// shows the help popup.
    /// </summary>
    public void RightButton()
    {
        if (generatedPackets != null && currentIndex + 1 < generatedPackets.Length)
        {
            int nextIndex = currentIndex + 1;

            ShowCode(generatedPackets[nextIndex].QRData, nextIndex);
        }
    }

    /// <summary>
    /// A typed code always uses stream mode and the channel stored by Initialize, and because the
    /// predetermined flag is left false, a non-empty code is shown on screen.
    /// </summary>
    public void ConfirmSecurityCode()
    {
        string securityCode = securityCodeInput.value.ToUpper();

        securityCodeGameObjet.SetActive(false);

        OnInitialized(true, securityCode, channel);
    }

    public void DebugButton()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("Waiting For Security Code: " + securityCodeGameObjet.activeSelf);
        sb.AppendLine("Error Correction Level: " + errorCorrectionLevel);
        sb.AppendLine("RawData: " + rawData);
        // Reads rawData.Length, so it relies on Initialize having stored non-null data.
        sb.AppendLine("RawData Length: " + rawData.Length);
        sb.AppendLine("Using QR Stream: " + (qrStreamWriter != null));

        if (qrStreamWriter != null)
        {
            sb.AppendLine(qrStreamWriter.ToString());

            sb.AppendLine("Current Packet: " + generatedPackets[currentIndex]);
        }

        AddChild(DebugPopup.CreateMe(sb.ToString()));
    }

    private void EnableTexture(Texture2D texture)
    {
        // Point filtering without anisotropy keeps the code's module edges hard when the texture
        // is scaled up.
        texture.anisoLevel = 0;
        texture.filterMode = FilterMode.Point;

        qrCodeTexture.enabled = true;
        qrCodeTexture.mainTexture = texture;

        // The display size is fixed, whatever texture size the generator produced.
        qrCodeTexture.width = qrCodeTexture.height = 1280;
    }

    private void Update()
    {
        if (securityCodeGameObjet.activeSelf)
        {
            // Upper-cases the typed text every frame while the input panel is active, in line with
            // the ToUpper in ConfirmSecurityCode.
            securityCodeInput.value = securityCodeInput.value.ToUpper();
        }
    }

    private void Awake()
    {
        if (useCustomParameters)
        {
            generator = new QRCodeGenerator(errorCorrectionLevel, textureWidth, textureHeight, textureMargin);
        }
        else
        {
            generator = new QRCodeGenerator(errorCorrectionLevel);
        }
    }

    protected override void OnPooled()
    {
        // Releases the writer, textures and packets before base pooling runs, so a reused module
        // starts with no cached codes.
        qrStreamWriter = null;
        DestroyGeneratedTextures();
        generatedPackets = null;

        base.OnPooled();
    }

    private void DestroyGeneratedTextures()
    {
        if (generatedTextures == null)
        {
            return;
        }

        // The UITexture reference is cleared before the textures it may be showing are destroyed.
        qrCodeTexture.mainTexture = null;

        foreach (Texture2D texture in generatedTextures)
        {
            if (texture != null)
            {
                UnityEngine.Object.Destroy(texture);
            }
        }

        generatedTextures = null;
    }
}
