/*
 * Shows a modal message popup with a header, body text and up to two buttons, in a small or a
 * large layout. CreateMe gets an instance from GetModuleByType with the prefab path and calls
 * Init. Init stores the texts, adds the callbacks, picks one of the two sets of labels, buttons
 * and anchors, then calls Refresh and HandleVisibility. Clicks arrive as ButtonMessage through
 * HandleMessage, or directly through HandleOK/HandleCancel; these run the callbacks and then Pool.
 * An optional countdown in Update also pools. OnPooled undoes the re-parenting and drops the
 * texts, callbacks and timer before the instance is reused.
 */
using UnityEngine;
using Localize;

public class Popup : UIModule
{
	private static string prefabName = "UIPrefabs/GenericPopup";

	[SerializeField] private UILabel headerLabelLarge, messageLabelLarge, headerLabelSmall, messageLabelSmall; 		//Labels for header/message
	[SerializeField] private UILabel autoCloseTimerTextLarge, // UI timer indication for auto-close
	autoCloseTimerTextSmall;
	[SerializeField] private UILabel OKLabelLarge, CANCELLabelLarge;	//Ok and cancel button labels
	[SerializeField] private UILabel OKLabelSmall, CANCELLabelSmall; 

	[SerializeField] private GameObject componentsScalar;				//Used to scale everything if we have different sized popups
	[SerializeField] private Vector3 largeComponentScale, smallComponentScale;

	[SerializeField] private GameObject smallGroup;
	[SerializeField] private GameObject smallOK, smallCancel;			//Gameobjects of ok and cancel buttons -- to reattach them to anchors
	[SerializeField] private Transform smallButtonL, smallButtonR, smallButtonC;	// Anchor locations

	[SerializeField] private GameObject largeGroup;
	[SerializeField] private GameObject largeOK, largeCancel;			//Gameobjects of ok and cancel buttons -- to reattach them to anchors
	[SerializeField] private Transform largeButtonL, largeButtonR, largeButtonC;	// Anchor locations

	[SerializeField] private GameObject hideBG;
	[SerializeField] private UIPanel thisPanel;

	/// <summary>
	/// These point at whichever size set Init chose, so Refresh, SetAutoCloseTime and Update need
	/// Init to run first.
	/// </summary>
	private string header, message, okText, cancelText;	//Validation strings, and text show in buttons
	private UILabel headerLabel, messageLabel, autoCloseTimer;	//Label for header/message and for timer
	private GameObject okButton, cancelButton;							//Button GameObjects - which should be moved

	private Transform buttonAnchorL, buttonAnchorR, buttonAnchorC;		// Anchor locations

	public enum PopupSize {
		Large,
		Small
	}

	public delegate void ClickCallback();
	public delegate void UIMessageCallback(UIMessage message);
	private event ClickCallback okCallback;
	private event ClickCallback cancelCallback;
	private event UIMessageCallback messageCallback;
	
	//new property that will be added by model to any new UIRenderUpdates that come through
	public int panelLayerOverride;
	/// <summary>
	/// True from just before a button callback runs until the next Reset; while set, HandleMessage
	/// skips its own handling and only passes the message to the base class.
	/// </summary>
	private bool pooling;
	/// <summary>
	/// Seconds left before the popup closes itself; zero means no countdown.
	/// </summary>
	private float autoCloseTime;

	/// <summary>
	/// Init takes message before header, which is why the arguments appear in that order here; the
	/// layer override is 0.
	/// </summary>
	public static Popup CreateMe (string header, string message, ClickCallback ok = null, ClickCallback cancel = null, PopupSize size = PopupSize.Small, bool playSound = true )
	{
		Popup p = GetModuleByType<Popup> (prefabName);

		p.Init (message, header, size, ok, cancel, 0);
		if (playSound) {
			SoundManager.PlaySound(SoundConstants.SFX_POPUP_00);
		}
		return p;
	}

	/// <summary>
	/// Same as the other overload, but a non-zero layerOverride makes HandleMessage shift the depth
	/// of render updates.
	/// </summary>
	public static Popup CreateMe (string header, string message, int layerOverride, ClickCallback ok = null, ClickCallback cancel = null, PopupSize size = PopupSize.Small, bool playSound = true )
	{
		Popup p = GetModuleByType<Popup> (prefabName);

		p.Init (message, header, size, ok, cancel, layerOverride);
		if (playSound) {
			SoundManager.PlaySound(SoundConstants.SFX_POPUP_00);
		}
		return p;
	}

	/// <summary>
	/// The popup goes under the UI root when that root is a GameRoot; otherwise it goes under
	/// requestingModule, which must then be non-null.
	/// </summary>
	public static Popup ShowPopup(UIModule requestingModule, string header, string message, 
		ClickCallback ok = null, ClickCallback cancel = null, PopupSize size = PopupSize.Small, bool playSound = true)
	{
		var me = CreateMe(header, message, ok, cancel, size, playSound);

		var root = UIManager.Instance.Root as GameRoot;

		// If this is on the root, go for it
		if (root != null)
		{
			root.AddChild(me);
		}
		// otherwise assume we had a call from another module
		else
		{
			requestingModule.AddChild(me);
		}

		return me;
	}

	/// <summary>
	/// Callbacks are added with += rather than assigned, so a second Init on the same instance
	/// before OnPooled stacks handlers on top of the old ones.
	/// </summary>
	public void Init(string message, string header, PopupSize size, 
		ClickCallback ok, ClickCallback cancel, int layerOverride)
	{
		this.panelLayerOverride = layerOverride;
		this.message = message;
		this.header = header;
		this.isFullscreen = true;

		// Fullscreen is forced on here, so the background is hidden to match; SetIsFullscreen
		// keeps the two in step later.
		hideBG.SetActive (false);

		autoCloseTimerTextLarge.enabled = false;
		autoCloseTimerTextSmall.enabled = false;

		okText = Strings.T("OKAY");
		cancelText = Strings.T("CANCEL");

		// With no ok callback, a no-op is added so okCallback is non-null; that keeps the OK
		// button visible and lets HandleOK close the popup.
		if (ok != null){
			okCallback += ok;
		}
		else {
			okCallback += delegate(){return;}; //oddball fix here
		}

		// Cancel gets no default, so a null cancel leaves cancelCallback null and Refresh hides
		// that button.
		if (cancel != null) {
			cancelCallback += cancel;
		}

		// Any size other than Small takes the large set.
		if (size == PopupSize.Small) {
			headerLabel = headerLabelSmall;
			messageLabel = messageLabelSmall;
			autoCloseTimer = autoCloseTimerTextSmall;
			okButton = smallOK;
			cancelButton = smallCancel;
			// Anchors
			buttonAnchorL = smallButtonL;
			buttonAnchorR = smallButtonR;
			buttonAnchorC = smallButtonC;
			// Set Scale of components
			componentsScalar.transform.localScale = smallComponentScale;
		}
		else {
			headerLabel = headerLabelLarge;
			messageLabel = messageLabelLarge;
			autoCloseTimer = autoCloseTimerTextLarge;
			okButton = largeOK;
			cancelButton = largeCancel;
			// Anchors
			buttonAnchorL = largeButtonL;
			buttonAnchorR = largeButtonR;
			buttonAnchorC = largeButtonC;
			// Set Scale of components
			componentsScalar.transform.localScale = largeComponentScale;
		}

		// Only the group of the chosen size stays active.
		largeGroup.SetActive (size == PopupSize.Large);
		smallGroup.SetActive (size == PopupSize.Small);

		Refresh();
		HandleVisibility();

	}

	public void SetIsFullscreen(bool fullscreen) {
		this.isFullscreen = fullscreen;
		hideBG.SetActive (!fullscreen);
	}

	/// <summary>
	/// The texts are stored as well as shown because Reset, which runs on every Refresh, rewrites
	/// all four labels from okText and cancelText.
	/// </summary>
	public void SetOkCancelText(string okMessage, string cancelMessage) {
		this.okText = okMessage;
		this.cancelText = cancelMessage;

		OKLabelLarge.text = okMessage;
		OKLabelSmall.text = okMessage;
		CANCELLabelLarge.text = cancelMessage;
		CANCELLabelSmall.text = cancelMessage;
	}

	private void Refresh()
	{
		// This returns only when both strings are null or empty; for example header "" and message
		// "Hi" gives "Hi" and goes on. After Invalidate both are null, so nothing is updated.
		if (string.IsNullOrEmpty (this.header + this.message)) {
			return;
		}

		// just to clear out the labels handling, set the labels next
		Reset ();

		headerLabel.text = this.header;
		messageLabel.text = this.message;

		// Each button is shown only while its callback list is non-null, so clearing a handler
		// hides its button.
		okButton.SetActive(okCallback != null);
		cancelButton.SetActive(cancelCallback != null);

		// set parenting, based on what's available
		Transform t = okButton.transform;
		// Both callbacks put OK on the left anchor and Cancel on the right; a single one goes to
		// the center anchor. A zero local position snaps the button onto its anchor.
		if (okCallback != null) {
			if (cancelCallback != null) {
				t.parent = buttonAnchorL;
			} else {
				t.parent = buttonAnchorC;
			}
			t.localPosition = Vector3.zero;
		}

		t = cancelButton.transform;
		if (cancelCallback != null) {
			if (okCallback != null) {
				t.parent = buttonAnchorR;
			} else {
				t.parent = buttonAnchorC;
			}
			t.localPosition = Vector3.zero;
		}
	}

	/// <summary>
	/// Drops texts and all three callback lists; Refresh then does nothing until Init supplies new
	/// texts.
	/// </summary>
	private void Invalidate()
	{
		this.header = this.message = null;
		this.okCallback = this.cancelCallback = null;
		this.messageCallback = null;
	}

	/// <summary>
	/// Puts all four buttons back under their own group, so Refresh always starts from the same
	/// parenting, and rewrites the button labels.
	/// </summary>
	private void Reset()
	{
		// set the parenting first, because you can't mess this up
		Transform t = smallGroup.transform;
		smallOK.transform.parent = t;
		smallCancel.transform.parent = t;

		t = largeGroup.transform;
		largeOK.transform.parent = t;
		largeCancel.transform.parent = t;

		//set the text on ok and cancel
		OKLabelLarge.text = OKLabelSmall.text = okText;
		CANCELLabelLarge.text = CANCELLabelSmall.text = cancelText;
		pooling = false;
	}

	/// <summary>
	/// This also removes the default no-op, so the OK button hides and HandleOK only plays a sound.
	/// </summary>
	public void ClearOKHandler()
	{
		this.okCallback = null;
		Refresh ();
	}

	/// <summary>
	/// A null callback is ignored, but the buttons are still refreshed.
	/// </summary>
	public void AddOKHandler(ClickCallback callback)
	{
		if (callback != null) {
			okCallback += callback;
		}
		Refresh ();
	}
	public void ClearCancelHandler()
	{
		this.cancelCallback = null;
		Refresh ();
	}
	public void AddCancelHandler(ClickCallback callback)
	{
		if (callback != null) {
			cancelCallback += callback;
		}
		Refresh ();
	}

	/// <summary>
	/// These handlers see each message first in HandleMessage and can set Consumed to stop the
	/// popup's own processing.
	/// </summary>
	public void AddUIMessageHandler(UIMessageCallback callback) {
		if (callback != null) {
			messageCallback += callback;
		}
	}

	/// <summary>
	/// Writes to the label of the size Init picked; zero or a negative value turns the countdown
	/// off.
	/// </summary>
	public void SetAutoCloseTime(int time) {
		if (time > 0)
		{
			autoCloseTimer.text = time.ToString ();
			autoCloseTimer.enabled = true;
			autoCloseTime = time;
		} 
		else
		{
			autoCloseTime = 0;
			autoCloseTimer.enabled = false;
		}
	}

	/// <summary>
	/// Example: set to 3, after 0.5 s 2.5 remains and the label shows 3; once the time reaches 0
	/// the popup pools without running any callback.
	/// </summary>
	void Update() {
		if (autoCloseTime > 0)  // if auto close set
		{
			autoCloseTime -= Time.deltaTime;
			autoCloseTimer.text = Mathf.CeilToInt (autoCloseTime).ToString ();
			if (autoCloseTime <= 0) {
				autoCloseTime = 0;
				Pool ();		// close the window
			}
		}
		
	}

	/// <summary>
	/// Closes without running either callback.
	/// </summary>
	public void Close()
	{
		Pool();
	}

	/// <summary>
	/// pooling is set before the callbacks run so that messages raised inside them are not handled
	/// again; with no handler the popup stays open and only a sound plays.
	/// </summary>
	public void HandleCancel()
	{
		if (cancelCallback != null) {
			pooling = true;
			cancelCallback.Invoke();
			Pool ();
		} 
		else 
		{
			SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
		}

	}

	/// <summary>
	/// Because Init adds a no-op, OK closes the popup unless ClearOKHandler removed it.
	/// </summary>
	public void HandleOK()
	{
		if (okCallback != null) {
			pooling = true;
			okCallback.Invoke();
			Pool ();
		} 
		else 
		{
			SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
		}

	}

	/// <summary>
	/// The content is refreshed only on a change to visible, and the visibility triggers start only
	/// when the representation was switched on.
	/// </summary>
	protected override void HandleVisibility()
	{
		var changed = SetRepresentationActive(Visible);

		if (changed && Visible)
		{
			Refresh();
		}

		if (changed && representationOn) {
			StartCoroutine(HandleVisibilityTriggers ());
		}
	}

	/// <summary>
	/// Order: custom handlers, then depth override, then buttons, then marking the message
	/// consumed.
	/// </summary>
	public override void HandleMessage (UIMessage coreMessage)
	{
		if (!pooling) {
			if (messageCallback != null) {
				messageCallback.Invoke(coreMessage);
			}
			if (!coreMessage.Consumed) {
				//Panel layering
				if (coreMessage is UIRenderUpdateMessage && panelLayerOverride != 0)
				{
					var updateMessage = coreMessage as UIRenderUpdateMessage;

					if (updateMessage != null)
					{
						// Example: depth 10 with an override of 5 becomes 15.
						updateMessage.SetModuleDepth (updateMessage.GetModuleDepth () + panelLayerOverride);
					}

				}

				var buttonMessage = coreMessage as ButtonMessage;
				if (buttonMessage != null)
				{
					if (buttonMessage.CancelClicked)
					{
						HandleCancel ();
					}
					else if (buttonMessage.ConfirmClicked)
					{
						HandleOK ();
					}
				}

				// Render updates, ability-done and gesture messages stay unconsumed; every other
				// message reaching this point is marked consumed.
				coreMessage.Consumed = !((coreMessage is UIRenderUpdateMessage) || (coreMessage is AbilityDoneMessage) || (coreMessage is UIGestureMessage));
			}
		}

		// The base class gets every message, even while pooling or when consumed.
		base.HandleMessage (coreMessage);
	}

	public void SetPanelDepth(int depth) {
		thisPanel.depth = depth;
	}

	/// <summary>
	/// Reset runs before Invalidate so the buttons are back in their groups and pooling is false
	/// before texts and callbacks are dropped.
	/// </summary>
	protected override void OnPooled()
	{
		this.autoCloseTime = 0;
		Reset ();
		Invalidate();

		base.OnPooled();
	}

}
