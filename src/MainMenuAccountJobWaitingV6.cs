/*
 * Shows a waiting popup while an account job runs for one of the sign-in sub-states, then turns it
 * into a success or failure result. CreateMe fetches the module and calls Init. Init picks the
 * header, starts a ForgotPasswordJob itself in the forgot-password case, and binds the small label
 * and button set. Update polls that job or AccountManager every frame: it animates a dot string
 * while the job is unfinished and, once it finishes, swaps the header and attaches an OK handler a
 * single time. Refresh pushes text to the labels and parents the buttons to anchors, and OnPooled
 * clears everything through Reset and Invalidate.
 */
using UnityEngine;

public class MainMenuAccountJobWaitingV6 : UIModule 
{
    [SerializeField] UILabel headerLabelLarge, messageLabelLarge;
    [SerializeField] UILabel headerLabelSmall, messageLabelSmall;
	[SerializeField] GameObject largeGroup, componentsScalar;
	[SerializeField] Vector3 largeComponentScale,smallComponentScale;
    [SerializeField] GameObject largeOK, largeCancel;
    [SerializeField] Transform largeButtonL, largeButtonR, largeButtonC;
	[SerializeField] GameObject smallGroup;
	[SerializeField] GameObject smallOK, smallCancel; // These have internal layout to handle the hide/show if missing
														//one of the buttons.
	[SerializeField] Transform smallButtonL, smallButtonR, smallButtonC;

	public enum PopupSize {  Large, Small };

    public delegate void ClickCallback();

    /// <summary>
    /// Records which account flow opened the popup; Init overwrites it, and both Init and Update
    /// branch on it to choose the header text and which job to poll.
    /// </summary>
    private AccountSignInModuleV7.SUB_STATES comingFromSubState = AccountSignInModuleV7.SUB_STATES.NONE;

    string header, message;
    UILabel headerLabel, messageLabel;
    GameObject okButton, cancelButton;
    Transform buttonAnchorL,buttonAnchorR,buttonAnchorC;

    static string prefabName = "UIPrefabs/MainMenuAccountJobWaitingV6";

    /// <summary>
    /// A null event means no handler, and Refresh then hides the matching button, so neither button
    /// shows while the job is running unless a caller added a handler.
    /// </summary>
    event ClickCallback okCallback;
    event ClickCallback cancelCallback;

    AccountSignInModuleV7 spawningModule;

    /// <summary>
    /// forgotPasswordEmail is read only when comingFrom is FORGOT_PASSWORD, where Init builds the
    /// job from it.
    /// </summary>
    public static MainMenuAccountJobWaitingV6 CreateMe(AccountSignInModuleV7 spawningModule, AccountSignInModuleV7.SUB_STATES comingFrom, string forgotPasswordEmail = null)
    {
        // The prefab needs to be in a path without Resources in it, or else it will try to get on Parse and break.
        MainMenuAccountJobWaitingV6 retModule = UIModule.GetModuleByType<MainMenuAccountJobWaitingV6>(prefabName);

        retModule.Init(spawningModule, comingFrom, forgotPasswordEmail);

        return retModule;
    }

    /// <summary>
    /// Nine animation frames, growing from one dot to nine.
    /// </summary>
    string[] dotDotDot = {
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
    int dotDotDotIndex = 0;
    float dotDotDotDelay = 0.0f;
    /// <summary>
    /// Reading this property advances the animation: each read adds Time.smoothDeltaTime, and every
    /// 0.25 s of accumulated time moves to the next frame, so one read per frame is expected.
    /// Example: after about one second the index is 4, which gives five dots, and the modulo wraps
    /// index 9 back to a single dot.
    /// </summary>
    string GetDotDotDot
    {
        get
        {
            dotDotDotDelay += Time.smoothDeltaTime;
            if(dotDotDotDelay >= 0.25f)
            {
                dotDotDotDelay = 0.0f;
                dotDotDotIndex += 1;
            }

            return dotDotDot[dotDotDotIndex % dotDotDot.Length];
        }
    }
    

    /// <summary>
    /// Sets the popup up for one job: it stores the sub-state and spawner, picks the starting
    /// header, binds the label and button references, then draws. The bindings must be assigned
    /// before Refresh, which writes through them.
    /// </summary>
    public void Init(AccountSignInModuleV7 spawningModule, AccountSignInModuleV7.SUB_STATES comingFromSubState, string forgotPasswordEmail = null)
    {
        this.comingFromSubState = comingFromSubState;
        this.spawningModule = spawningModule;

        this.message = string.Empty;
        this.header = string.Empty;
        if(comingFromSubState == AccountSignInModuleV7.SUB_STATES.CREATE_ACCOUNT)
        {
            this.header = Localize.Strings.T("CREATING ACCOUNT");
        }
        else if(comingFromSubState == AccountSignInModuleV7.SUB_STATES.LOG_IN_ACCOUNT)
        {
            this.header = Localize.Strings.T("SIGNING IN");
        }
        else if(comingFromSubState == AccountSignInModuleV7.SUB_STATES.FORGOT_PASSWORD)
        {
            this.header = Localize.Strings.T("SENDING PASSWORD REQUEST");
            // The forgot-password job is the only job started here; for every other sub-state,
            // Update polls AccountManager's current job instead.
            this.forgotPasswordJob = new ForgotPasswordJob(forgotPasswordEmail);
            this.forgotPasswordJob.StartJob(LazySingletonBehavior<UIManager>.Instance, null);
        }
        else if(comingFromSubState == AccountSignInModuleV7.SUB_STATES.CREATE_LOCAL_PLAYER)
        {
            this.header = Localize.Strings.T("CREATING LOCAL PLAYER");
        }
        else if(comingFromSubState == AccountSignInModuleV7.SUB_STATES.EDIT_ACCOUNT)
        {
            this.header = Localize.Strings.T("UPDATING ACCOUNT");
        }
        else
        {
            this.header = "UTOH";
        }

		// Size is fixed to Small here, so the small labels, buttons and anchors are bound and only
		// the small group stays active.
		MainMenuAccountJobWaitingV6.PopupSize size = MainMenuAccountJobWaitingV6.PopupSize.Small;

        if (size == PopupSize.Small) {
			headerLabel = headerLabelSmall;
			messageLabel = messageLabelSmall;
			okButton = smallOK;
			cancelButton = smallCancel;
			buttonAnchorL = smallButtonL;
			buttonAnchorR = smallButtonR;
			buttonAnchorC = smallButtonC;
			componentsScalar.transform.localScale = smallComponentScale;
		}else{
			headerLabel = headerLabelLarge;
			messageLabel = messageLabelLarge;
			okButton = largeOK;
			cancelButton = largeCancel;
			buttonAnchorL = largeButtonL;
			buttonAnchorR = largeButtonR;
			buttonAnchorC = largeButtonC;
			componentsScalar.transform.localScale = largeComponentScale;
        }

		largeGroup.SetActive (size == MainMenuAccountJobWaitingV6.PopupSize.Large);
		smallGroup.SetActive (size == MainMenuAccountJobWaitingV6.PopupSize.Small);

        Refresh();
        HandleVisibility();
    }

    /// <summary>
    /// Set once the finished job has been turned into a header and an OK handler, so that work runs
    /// a single time even though Update keeps polling.
    /// </summary>
    bool jobFinishedHandled = false;

    ForgotPasswordJob forgotPasswordJob = null;
    /// <summary>
    /// Polls the job every frame: the forgot-password path reads the job created in Init, and every
    /// other path reads AccountManager. While the job is unfinished, the message is the dot frame,
    /// a newline, then the status text; once it finishes, only the status text remains.
    /// </summary>
    void Update()
    {
        AccountManager accountManager = LazySingletonBehavior<AccountManager>.Instance;

        string localMessage = string.Empty;

        bool isJobFinished = false;
        bool jobSucceeded = false;
        string jobStatusMessage = string.Empty;

        if(comingFromSubState == AccountSignInModuleV7.SUB_STATES.FORGOT_PASSWORD && this.forgotPasswordJob != null)
        {
            isJobFinished = this.forgotPasswordJob.IsFinished;
            if(isJobFinished)
            {
                // Success is read only after the job reports finished; until then jobSucceeded
                // stays false.
                jobSucceeded = !this.forgotPasswordJob.Failed;
            }

            jobStatusMessage = this.forgotPasswordJob.Message;
        }
        else
        {
            isJobFinished = accountManager.IsCurrentJobFinished();

            if(isJobFinished)
            {
                jobSucceeded = accountManager.JobSuccess();
            }

            jobStatusMessage = accountManager.JobStatus();
        }
        
        
        if(!isJobFinished)
        {
            localMessage = GetDotDotDot + "\n";
        }
        else
        {
            // We won't do anything more once we've found the job has finished
            if(!jobFinishedHandled)
            {
                if(jobSucceeded)
                {
                    this.header = Localize.Strings.T("SUCCESS!");
                    // On success the handler is appended, so OK handlers added earlier through
                    // AddOKHandler still run before the spawning module is pooled; HandleOK then
                    // pools this popup as well.
                    okCallback += () =>{
                        // Pseudo gets around the fact that the object we're calling this on won't exist when we go to call it
                        spawningModule.Pool();
                    };
                }
                else
                {
                    if(comingFromSubState == AccountSignInModuleV7.SUB_STATES.CREATE_ACCOUNT)
                    {
                       this.header = Localize.Strings.T("ACCOUNT CREATION FAILED");
                    }
                    else if(comingFromSubState == AccountSignInModuleV7.SUB_STATES.LOG_IN_ACCOUNT)
                    {
                        this.header = Localize.Strings.T("SIGN IN FAILED");
                    }
                    else if(comingFromSubState == AccountSignInModuleV7.SUB_STATES.FORGOT_PASSWORD)
                    {
                        this.header = Localize.Strings.T("FAILED TO RESET PASSWORD");
                    }
                    else if(comingFromSubState == AccountSignInModuleV7.SUB_STATES.EDIT_ACCOUNT)
                    {
                        this.header = Localize.Strings.T("UNABLE TO UPDATE ACCOUNT");
                    }
                    else
                    {
                        log.Error("UTOH");
                    }
                    // On failure the OK event is replaced rather than appended, which drops any
                    // earlier handlers, so OK only closes this popup and leaves the spawning
                    // module in place.
                    okCallback = () => {
						Pool();// Back to wherever we came from
                    };
                }

                jobFinishedHandled = true;
            }
        }
        
        message = localMessage + jobStatusMessage;

        Refresh();
    }
    /// <summary>
    /// Copies header and message to the bound labels and lays out the buttons. It returns early
    /// when both strings are null or empty, which is the state Invalidate leaves, so a pooled
    /// instance does not draw until Init sets a header. Reset runs first so that every call starts
    /// from buttons parented to their groups. With both callbacks set, OK goes to the left anchor
    /// and Cancel to the right; with one callback, that button goes to the centre anchor, and
    /// zeroing localPosition snaps it onto the anchor.
    /// </summary>
    void Refresh()
    {
        if(string.IsNullOrEmpty(header + message))
        {
            return;
        }

        Reset();
        
        this.isFullscreen = true;

        this.headerLabel.text = header;
        this.messageLabel.text = message;

        this.okButton.SetActive(this.okCallback != null);
        this.cancelButton.SetActive(this.cancelCallback != null);

        Transform currentTransform = okButton.transform;

        if(this.okCallback != null)
        {
            if(this.cancelCallback != null)
            {
                currentTransform.parent = buttonAnchorL;
            }
            else
            {
                currentTransform.parent = buttonAnchorC;
            }
            currentTransform.localPosition = Vector3.zero;
        }

        currentTransform = cancelButton.transform;

        if(this.cancelCallback != null)
        {
            if(this.okCallback != null)
            {
                currentTransform.parent = buttonAnchorR;
            }
            else
            {
                currentTransform.parent = buttonAnchorC;
            }
            currentTransform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Clears per-use state so the next Init starts with no callbacks, no finished flag, a
    /// restarted dot animation and no forgot-password job.
    /// </summary>
    void Invalidate()
    {
        this.header = this.message = null;
        this.okCallback = this.cancelCallback = null;
        jobFinishedHandled = false;
        dotDotDotIndex = 0;
        dotDotDotDelay = 0.0f;
        forgotPasswordJob = null;
    }

    /// <summary>
    /// Returns all four buttons, large and small, to their group transforms, undoing the anchor
    /// parenting that Refresh does.
    /// </summary>
    void Reset()
    {
        Transform transform = smallGroup.transform;
        smallOK.transform.parent = transform;
        smallCancel.transform.parent = transform;

        transform = largeGroup.transform;
        largeOK.transform.parent = transform;
        largeCancel.transform.parent = transform;
    }

    /// <summary>
    /// Null callbacks are ignored, but Refresh still runs; adding the first handler makes the
    /// matching button appear.
    /// </summary>
    public void AddOKHandler(ClickCallback callback)
    {
        if(callback != null)
        {
            this.okCallback += callback;
        }
        Refresh();
    }

    public void AddCancelHandler(ClickCallback callback)
    {
        if(callback != null)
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
    /// Does nothing when no cancel handler is set; otherwise it runs the handlers and then pools
    /// this popup.
    /// </summary>
    public void HandleCancel()
    {
        if(this.cancelCallback != null)
        {
            this.cancelCallback();
            // THIS LINE NEEDED TO MAKE SURE WE POOL BEFOR EIT's removed by the invalide and reset calls
            Pool();
        }
    }
    public void HandleOK()
    {
        if(this.okCallback != null)
        {
            this.okCallback();
            
            // THIS LINE NEEDED TO MAKE SURE WE POOL BEFOR EIT's removed by the invalide and reset calls
            Pool();
        }
    }

    protected override void HandleVisibility()
    {
        // Must do this first to see if we're changing visibility
        bool wasSet = SetRepresentationActive(Visible);
        
        // Must do this second to get visibility on the components we add
        if(wasSet && Visible)
        {
            this.Refresh();
        }
        
        if(wasSet && representationOn)
        {
            StartCoroutine(HandleVisibilityTriggers());
        }
    }

    /// <summary>
    /// Routes button clicks to HandleCancel or HandleOK, with cancel checked first if a message
    /// reports both.
    /// </summary>
    public override void HandleMessage(UIMessage coreMessage)
    {
        ButtonMessage message = coreMessage as ButtonMessage;
        if (message != null)
        {
            if(message.CancelClicked)
            {
                HandleCancel();
            }
            else if(message.ConfirmClicked)
            {
                HandleOK();
            }
        }

        // Every message is marked consumed except render updates and account state changes, which
        // stay unconsumed when the base class handles them.
        coreMessage.Consumed = !((coreMessage is UIRenderUpdateMessage) || (coreMessage is AccountStateChangedMessage));

        base.HandleMessage(coreMessage);
    }

    /// <summary>
    /// Puts the buttons back in their groups and clears all per-use state before the base pooling
    /// logic runs, so a reused instance starts clean.
    /// </summary>
    protected override void OnPooled()
    {
        Reset();
        this.Invalidate();
        base.OnPooled();
    }
}
