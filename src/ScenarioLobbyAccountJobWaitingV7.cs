/*
 * Shows a progress popup while an account job runs, polls each frame until the job finishes, and
 * then offers an OK button. CreateMe fetches the module by prefab and calls Init. Init picks the
 * header from the sub-state it was opened from, starts a ForgotPasswordJob for the forgot-password
 * case, and points the shared label and button fields at the small layout. Update reads either
 * that job or the AccountManager's current job, animates dots until it finishes, and attaches an
 * OK handler once. Refresh redraws the labels and places the buttons to match the callbacks that
 * exist, and OnPooled clears all of this state.
 */
using UnityEngine;

public class ScenarioLobbyAccountJobWaitingV7 : UIModule
{
    public delegate void ClickCallback();

    public enum PopupSize
    {
        Large,
        Small
    }

    [SerializeField]
    private UILabel headerLabelLarge;

    [SerializeField]
    private UILabel messageLabelLarge;

    [SerializeField]
    private UILabel headerLabelSmall;

    [SerializeField]
    private UILabel messageLabelSmall;

    [SerializeField]
    private GameObject componentsScalar;

    [SerializeField]
    private Vector3 largeComponentScale;

    [SerializeField]
    private Vector3 smallComponentScale;

    [SerializeField]
    private GameObject smallGroup;

    [SerializeField]
    private GameObject smallOK;

    [SerializeField]
    private GameObject smallCancel;

    [SerializeField]
    private Transform smallButtonL;

    [SerializeField]
    private Transform smallButtonR;

    [SerializeField]
    private Transform smallButtonC;

    [SerializeField]
    private GameObject largeGroup;

    [SerializeField]
    private GameObject largeOK;

    [SerializeField]
    private GameObject largeCancel;

    [SerializeField]
    private Transform largeButtonL;

    [SerializeField]
    private Transform largeButtonR;

    [SerializeField]
    private Transform largeButtonC;

    /// <summary>
    /// Frames of the waiting animation, from one to nine dots. GetDotDotDot cycles through them by
    /// index modulo the array length.
    /// </summary>
    private string[] dotDotDot = new string[9]
    {
        ".",
        "..",
        "...",
        "....",
        ".....",
        "......",
        ".......",
        "........",
        "........."
    };

    private string header;

    private string message;

    private UILabel headerLabel;

    private UILabel messageLabel;

    private GameObject okButton;

    private GameObject cancelButton;

    private Transform buttonAnchorL;

    private Transform buttonAnchorR;

    private Transform buttonAnchorC;

    /// <summary>
    /// The sign-in module that opened this popup. The OK handler for success pools it, so the whole
    /// sign-in flow closes.
    /// </summary>
    private ScenarioLobbyAccountSignInModuleV7 spawningModule;

    private int dotDotDotIndex;

    private float dotDotDotDelay;

    /// <summary>
    /// Set once the finished job has been turned into a header and an OK handler, so later Update
    /// frames do not attach the handler again.
    /// </summary>
    private bool jobFinishedHandled;

    /// <summary>
    /// Chooses both the header text and which job Update polls. It is NONE until Init runs.
    /// </summary>
    private ScenarioLobbyAccountSignInModuleV7.SUB_STATES comingFromSubState = ScenarioLobbyAccountSignInModuleV7.SUB_STATES.NONE;

    /// <summary>
    /// Only set for the forgot-password flow. While it is null, Update polls the AccountManager's
    /// current job instead.
    /// </summary>
    private ForgotPasswordJob forgotPasswordJob;

    private static string prefabName = "UIPrefabs/ScenarioLobbyAccountJobWaitingV7";

    private event ClickCallback okCallback;

    private event ClickCallback cancelCallback;

    /// <summary>
    /// forgotPasswordEmail is used only when comingFrom is FORGOT_PASSWORD, where Init passes it to
    /// the new job.
    /// </summary>
    public static ScenarioLobbyAccountJobWaitingV7 CreateMe(ScenarioLobbyAccountSignInModuleV7 spawningModule, ScenarioLobbyAccountSignInModuleV7.SUB_STATES comingFrom, string forgotPasswordEmail = null)
    {
        ScenarioLobbyAccountJobWaitingV7 moduleByType = UIModule.GetModuleByType<ScenarioLobbyAccountJobWaitingV7>(ScenarioLobbyAccountJobWaitingV7.prefabName);
        moduleByType.Init(spawningModule, comingFrom, forgotPasswordEmail);
        return moduleByType;
    }

    /// <summary>
    /// Advances one frame each time the accumulated smoothed delta reaches 0.25 seconds, then
    /// resets the delay to zero. The index keeps growing and wraps through the modulo, so index 10
    /// gives 10 % 9 = 1 and returns two dots.
    /// </summary>
    private string GetDotDotDot()
    {
        this.dotDotDotDelay += Time.smoothDeltaTime;
        if (this.dotDotDotDelay >= 0.25f)
        {
            this.dotDotDotDelay = 0f;
            this.dotDotDotIndex++;
        }
        return this.dotDotDot[this.dotDotDotIndex % this.dotDotDot.Length];
    }

    public void Init(ScenarioLobbyAccountSignInModuleV7 spawningModule, ScenarioLobbyAccountSignInModuleV7.SUB_STATES comingFromSubState, string forgotPasswordEmail = null)
    {
        this.comingFromSubState = comingFromSubState;
        this.spawningModule = spawningModule;
        message = string.Empty;
        header = string.Empty;
        // For sign-in, the caller starts the job before this module exists
        // (ConfirmSignIntoExistingClicked calls SignIn first). So only the forgot-password case
        // starts a job here, running it on the UIManager instance.
        if (comingFromSubState == ScenarioLobbyAccountSignInModuleV7.SUB_STATES.LOG_IN_OTHER_ACCOUNT)
        {
            header = "SIGNING IN";
        }
        else if (comingFromSubState == ScenarioLobbyAccountSignInModuleV7.SUB_STATES.FORGOT_PASSWORD)
        {
            header = "SENDING PASSWORD REQUEST";
            forgotPasswordJob = new ForgotPasswordJob(forgotPasswordEmail);
            forgotPasswordJob.StartJob(LazySingletonBehavior<UIManager>.Instance);
        }
        else
        {
            header = "UTOH";
        }
        // Choosing a size points the shared header, message, button and anchor fields at one of
        // the two serialized sets, so Refresh and the handlers work on one set without checking
        // the layout. The matching group is activated below and the other group is hidden.
        PopupSize popupSize = PopupSize.Small;
        if (popupSize == PopupSize.Small)
        {
            headerLabel = headerLabelSmall;
            messageLabel = messageLabelSmall;
            okButton = smallOK;
            cancelButton = smallCancel;
            buttonAnchorL = smallButtonL;
            buttonAnchorR = smallButtonR;
            buttonAnchorC = smallButtonC;
            componentsScalar.transform.localScale = smallComponentScale;
        }
        else
        {
            headerLabel = headerLabelLarge;
            messageLabel = messageLabelLarge;
            okButton = largeOK;
            cancelButton = largeCancel;
            buttonAnchorL = largeButtonL;
            buttonAnchorR = largeButtonR;
            buttonAnchorC = largeButtonC;
            componentsScalar.transform.localScale = largeComponentScale;
        }
        largeGroup.SetActive(popupSize == PopupSize.Large);
        smallGroup.SetActive(popupSize == PopupSize.Small);
        Refresh();
        HandleVisibility();
    }

    /// <summary>
    /// Polls job state every frame, reading the forgot-password job when there is one and the
    /// AccountManager's current job otherwise. Success is read only after the job reports finished,
    /// so an unfinished job always counts as not succeeded.
    /// </summary>
    private void Update()
    {
        AccountManager accountManager = LazySingletonBehavior<AccountManager>.Instance;
        string localMessage = string.Empty;
        bool isJobFinished;
        bool jobSucceeded;
        string jobStatusMessage;
        if (comingFromSubState == ScenarioLobbyAccountSignInModuleV7.SUB_STATES.FORGOT_PASSWORD && forgotPasswordJob != null)
        {
            isJobFinished = forgotPasswordJob.IsFinished;
            jobSucceeded = false;
            if (isJobFinished)
            {
                jobSucceeded = !forgotPasswordJob.Failed;
            }
            jobStatusMessage = forgotPasswordJob.Message;
        }
        else
        {
            isJobFinished = accountManager.IsCurrentJobFinished();
            jobSucceeded = false;
            if (isJobFinished)
            {
                jobSucceeded = accountManager.JobSuccess();
            }
            jobStatusMessage = accountManager.JobStatus();
        }
        // While the job runs, the message is a dots frame plus a newline above the status text.
        // Once it finishes, localMessage stays empty and only the status text shows.
        if (!isJobFinished)
        {
            localMessage = GetDotDotDot() + "\n";
        }
        else if (!jobFinishedHandled)
        {
            // Runs only on the first finished frame, guarded by jobFinishedHandled. On success,
            // the OK handler deploys show_army_left_side and pools the spawning module, and
            // HandleOK then pools this popup as well.
            if (jobSucceeded)
            {
                header = "SUCCESS!";
                this.okCallback += delegate
                {
                    LazySingletonBehavior<UIManager>.Instance.DeployMessage(new GenericTextMessage("show_army_left_side"));
                    spawningModule.Pool();
                };
            }
            else
            {
                if (comingFromSubState == ScenarioLobbyAccountSignInModuleV7.SUB_STATES.LOG_IN_OTHER_ACCOUNT)
                {
                    header = "SIGN IN FAILED";
                }
                else if (comingFromSubState == ScenarioLobbyAccountSignInModuleV7.SUB_STATES.FORGOT_PASSWORD)
                {
                    header = "FAILED TO RESET PASSWORD";
                }
                else
                {
                    log.Error("UTOH");
                }
                // On failure, OK pools only this popup, so the sign-in module stays open
                // underneath.
                this.okCallback = delegate
                {
                    Pool();
                };
            }
            jobFinishedHandled = true;
        }
        // The message and labels are rebuilt on every frame, even after completion, so changes to
        // the job's status text keep appearing.
        message = localMessage + jobStatusMessage;
        Refresh();
    }

    /// <summary>
    /// Does nothing when header plus message is empty, as it is after Invalidate sets both to null.
    /// Otherwise Reset first returns all four buttons to their groups. Each button is then shown
    /// only if it has a callback. With both callbacks, OK goes to the left anchor and Cancel to the
    /// right; with one callback, that button goes to the centre anchor. Setting localPosition to
    /// zero snaps each button onto its anchor.
    /// </summary>
    private void Refresh()
    {
        if (!string.IsNullOrEmpty(header + message))
        {
            Reset();
            isFullscreen = true;
            headerLabel.text = header;
            messageLabel.text = message;
            okButton.SetActive(this.okCallback != null);
            cancelButton.SetActive(this.cancelCallback != null);
            Transform transform = okButton.transform;
            if (this.okCallback != null)
            {
                if (this.cancelCallback != null)
                {
                    transform.parent = buttonAnchorL;
                }
                else
                {
                    transform.parent = buttonAnchorC;
                }
                transform.localPosition = Vector3.zero;
            }
            transform = cancelButton.transform;
            if (this.cancelCallback != null)
            {
                if (this.okCallback != null)
                {
                    transform.parent = buttonAnchorR;
                }
                else
                {
                    transform.parent = buttonAnchorC;
                }
                transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Clears the text, callbacks, handled flag, animation state and job reference. With header and
    /// message null, Refresh shows nothing until Init sets them again.
    /// </summary>
    private void Invalidate()
    {
        header = (message = null);
        this.okCallback = (this.cancelCallback = null);
        jobFinishedHandled = false;
        dotDotDotIndex = 0;
        dotDotDotDelay = 0f;
        forgotPasswordJob = null;
    }

    /// <summary>
    /// Puts both layouts' OK and Cancel buttons back under their own group, undoing the anchor
    /// parenting that Refresh applies.
    /// </summary>
    private void Reset()
    {
        Transform parent = smallGroup.transform;
        smallOK.transform.parent = parent;
        smallCancel.transform.parent = parent;
        parent = largeGroup.transform;
        largeOK.transform.parent = parent;
        largeCancel.transform.parent = parent;
    }

    /// <summary>
    /// A null callback is ignored, but Refresh still runs, so button visibility and placement
    /// follow the current handlers.
    /// </summary>
    public void AddOKHandler(ClickCallback callback)
    {
        if (callback != null)
        {
            this.okCallback += callback;
        }
        Refresh();
    }

    public void AddCancelHandler(ClickCallback callback)
    {
        if (callback != null)
        {
            this.cancelCallback += callback;
        }
        Refresh();
    }

    public void Close()
    {
        Pool();
    }

    /// <summary>
    /// Pools only when a handler exists. With no handler, a click does nothing and the popup stays
    /// open. The handlers run before Pool.
    /// </summary>
    public void HandleCancel()
    {
        if (this.cancelCallback != null)
        {
            this.cancelCallback();
            Pool();
        }
    }

    public void HandleOK()
    {
        if (this.okCallback != null)
        {
            this.okCallback();
            Pool();
        }
    }

    /// <summary>
    /// Redraws only when the representation actually switches and is now visible. The
    /// visibility-trigger coroutine starts only when the switch leaves representationOn true.
    /// </summary>
    protected override void HandleVisibility()
    {
        bool changed = SetRepresentationActive(Visible);
        if (changed && Visible)
        {
            Refresh();
        }
        if (changed && representationOn)
        {
            StartCoroutine(HandleVisibilityTriggers());
        }
    }

    /// <summary>
    /// Cancel is checked before confirm, so a message that flags both runs only the cancel path.
    /// Every message except render updates, account-state changes and generic text messages is
    /// marked consumed before the base class handles it.
    /// </summary>
    public override void HandleMessage(UIMessage coreMessage)
    {
        ButtonMessage buttonMessage = coreMessage as ButtonMessage;
        if (buttonMessage != null)
        {
            if (buttonMessage.CancelClicked)
            {
                HandleCancel();
            }
            else if (buttonMessage.ConfirmClicked)
            {
                HandleOK();
            }
        }
        coreMessage.Consumed = !(coreMessage is UIRenderUpdateMessage) && !(coreMessage is AccountStateChangedMessage) && !(coreMessage is GenericTextMessage);
        base.HandleMessage(coreMessage);
    }

    /// <summary>
    /// Returns the buttons to their groups and clears all job and callback state, so an instance
    /// taken from the pool shows nothing until Init runs again.
    /// </summary>
    protected override void OnPooled()
    {
        Reset();
        Invalidate();
        base.OnPooled();
    }
}
