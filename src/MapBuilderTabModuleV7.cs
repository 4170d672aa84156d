/*
 * Base class for a Map Builder tray tab that slides on and off screen. A TweenPosition moves the
 * tab, and the contents and background are shown while it is out or moving. SetOnscreen sets
 * isOnScreen to the target state before the tween plays, so the flag already holds the new state
 * during the animation. TweenFinished then stores the widget's screen rectangle, and after a slide
 * back it returns the handle state to the parent tray and hides the contents. HandleMessage tests
 * gesture positions against that rectangle and consumes gestures that start inside an open tab.
 */
using Localize;
using UnityEngine;

/// <summary>
/// Map Builder tray module that slides on / off
/// </summary>
public class MapBuilderTabModuleV7 : UIModule
{
    [SerializeField]
    protected MapBuilderOptionsTrayV7 parentTray;
    [SerializeField]
    private UIWidget rootWidget;
    [SerializeField]
    protected GameObject tabHandle;
    [SerializeField]
    protected GameObject ContentsObj;
    [SerializeField]
    protected UISprite backgroundBox;
    [SerializeField]
    protected UISprite backgroundFrame;
    [SerializeField]
    private UIPanel[] panels;

    private bool initialized = false;

    [SerializeField]
    private TweenPosition positioning;

    private bool isOnScreen = false;

    public bool Initialzied
    {
        get { return initialized; }
    }
    public bool IsOnScreen
    {
        get { return isOnScreen; }
    }
    
    /// <summary>
    /// Screen-space gesture data and bounds. bottomLeft and topRight are set only in TweenFinished,
    /// so they stay zero until the first tween ends, and before that no touch counts as inside.
    /// </summary>
    public Vector3 touchDelta;
    public Vector3 initialTouchPos;
    public Vector3 currentTouchPos;
    public Vector3 bottomLeft;
    public Vector3 topRight;
    public bool touchIsWithinBounds = false;
    public bool touchOriginatedHere = false;
    
    private void Awake()
    {
        // Clearing first means TweenFinished is the only finish callback, whatever the prefab's
        // tween had registered.
        positioning.onFinished.Clear();
        positioning.onFinished.Add(new EventDelegate(TweenFinished));

        // The tab starts collapsed, with the contents object and both background sprites hidden.
        SetContentsState(false);

        backgroundBox.enabled = false;
        backgroundFrame.enabled = false;
    }

    public void ToggleExpanded()
    {
        SetOnscreen(!isOnScreen);
        // isOnScreen already holds the new state here, so opening plays the _BACK_01 sound and
        // closing plays the _00 sound.
        SoundManager.PlaySound(isOnScreen ? SoundConstants.SFX_STYLUS_SWIPE_BACK_01 : SoundConstants.SFX_STYLUS_SWIPE_00);
    }

    public virtual void SetOnscreen(bool value)
    {
        // Asking for the current state does nothing, so the tween does not restart or replay.
        if (value == isOnScreen)
        {
            return;
        }

        // Contents are shown in both directions so they stay visible while sliding back;
        // TweenFinished hides them once a close completes.
        SetContentsState(true);

        positioning.enabled = true;

        // The old state picks the direction: a tab that was open plays in reverse, and a closed
        // one plays forward.
        bool cached = isOnScreen;

        isOnScreen = value;

        //animate my position
        if (cached == true)
        {
            positioning.PlayReverse();
        }
        else
        {
            // Opening makes this the tray's active tab and hides the title bar's load tab, which
            // is itself a tab of this kind.
            parentTray.activeTab = this;
            positioning.PlayForward();
            MapBuilderModuleV7.MapBuilder.TitleBar.SetLoadModuleVisible(false);
        }

        // The parent tray updates the other tabs' handles, with this tab passed as the one acting.
        parentTray.HideAllHandles(this);
    }

    private void TweenFinished()
    {
        // NGUI worldCorners are ordered bottom-left, top-left, top-right, bottom-right, so indices
        // 0 and 2 are opposite corners.
        Vector3[] wCorners = rootWidget.worldCorners;
        Vector3 bottomLeft = wCorners[0];
        Vector3 topRight = wCorners[2];
        this.bottomLeft = UICamera.currentCamera.WorldToScreenPoint(bottomLeft);
        this.topRight = UICamera.currentCamera.WorldToScreenPoint(topRight);

        if (isOnScreen == false)
        {
            parentTray.ResetHandleState(this);
            SetContentsState(false);
        }
    }

    /// <summary>
    /// Gesture handling runs first, and the base class sees the message only if nothing consumed
    /// it.
    /// </summary>
    public override void HandleMessage(UIMessage coreMessage)
    {
        if (!coreMessage.Consumed)
        {
            HandleGestureMessage(coreMessage);
        }

        if (!coreMessage.Consumed)
        {
            base.HandleMessage(coreMessage);
        }
    }

    protected virtual void HandleGestureMessage(UIMessage message)
    {
        UIGestureMessage msg = message as UIGestureMessage;

        if (msg == null)
        {
            return;
        }

        touchDelta = msg.Delta;
        initialTouchPos = msg.StartingPosition;
        currentTouchPos = msg.CurrentPosition;
        // The comparisons are strict, so a point exactly on an edge is outside. For example, with
        // bounds x 100..300, a start at x 100 gives false.
        touchOriginatedHere = (initialTouchPos.x > bottomLeft.x &&
                                initialTouchPos.x < topRight.x &&
                                initialTouchPos.y > bottomLeft.y &&
                                initialTouchPos.y < topRight.y);
        touchIsWithinBounds = (currentTouchPos.x > bottomLeft.x &&
                                currentTouchPos.x < topRight.x &&
                                currentTouchPos.y > bottomLeft.y &&
                                currentTouchPos.y < topRight.y);

        // While the tab is closed, during multi-touch or while the map is being dragged, gestures
        // pass through even if they started inside.
        if (!IsOnScreen || Input.touchCount > 1 || MapBuilderModuleV7.MapBuilder.MapModule.isDragging)
            return;

        if (!touchOriginatedHere)
            return;

        // Consuming the gesture stops base.HandleMessage and later handlers from acting on it.
        message.Consumed = true;
    }

    public void SetHandleState(bool showTab)
    {
        tabHandle.SetActive(showTab);
    }

    protected void SetContentsState(bool showContents)
    {
        ContentsObj.SetActive(showContents);
        backgroundBox.enabled = showContents;
        backgroundFrame.enabled = showContents;
    }

    protected override void OnPooled()
    {
        base.OnPooled();
    }
}
