using System;

using UnityEngine;

/// <summary>
/// Call-to-action prompt that hides itself while an encounter popup is open and shows again once
/// every popup has closed.
/// </summary>
public class CallToActionWidget : UIModuleWidget
{
    /// <summary>
    /// Color modes
    /// </summary>
    public enum ActionType
    {
        ActionType_Neutral,
        ActionType_Negative
    }

    /// <summary>
    /// Icon modes
    /// </summary>
    public enum IconType
    {
        IconType_None,
        IconType_Confirm,
        IconType_Cancel,
        IconType_Tap
    }

    /// <summary>
    /// Whether the widget is being auto hidden or not.
    /// </summary>
    private enum AutoHideState
    {
        NotAutoHidden,
        AutoHidden,
        AutoHidden_TryCancel,
    }

    /// <summary>
    /// To be activated or deactivated
    /// </summary>
    [SerializeField] private GameObject representation;

    /// <summary>
    /// Call to action text (if there is some)
    /// </summary>
    [SerializeField] private UILabel text;

    /// <summary>
    /// Button do deal with pen up events
    /// </summary>
    [SerializeField] private UIButton confirmButton;

    /// <summary>
    /// Color when widget represents confirm call to action (neutral color)
    /// </summary>
    [SerializeField] private Color neutralColor;

    /// <summary>
    /// Color when widget represents cancel (negative)
    /// </summary>
    [SerializeField] private Color negativeColor;

    [SerializeField] private GameObject dumbStuff;

    [SerializeField] private UILabel moreInfo;

    [SerializeField] StatusEffectTickerWidgetAnchorV7 tickerAnchor;

    /// <summary>
    /// Queried at runtime to find out if the widget is currently active.
    /// </summary>
    public Boolean IsActive { get { return representation.activeSelf; } }

    /// <summary>
    /// NotAutoHidden means the representation follows Show and Hide directly. AutoHidden means it
    /// is hidden because of a popup. AutoHidden_TryCancel means no popup was seen on the last
    /// frame.
    /// </summary>
    private AutoHideState autoHidden = AutoHideState.NotAutoHidden;

    protected override void Awake()
    {
        base.Awake();
        this.Hide();
    }

    /// <summary>
    /// Allows callers to configure the widget and make it visible
    /// </summary>
    public void SetData(String text, ActionType actionType, IconType icon = IconType.IconType_None)
    {
        // Showing the widget effectively means: ObjectCreated == true || GameObject.active == true.
        this.gameObject.SetActive(true);
        // The button is disabled while its default colour changes and enabled again below, so the
        // new colour is applied when the button re-enables.
        this.confirmButton.isEnabled = false;

        // Set color of action
        if (actionType == ActionType.ActionType_Neutral)
        {
            this.confirmButton.defaultColor = this.neutralColor;
            this.text.color = this.neutralColor;
        }
        else if (actionType == ActionType.ActionType_Negative)
        {
            this.confirmButton.defaultColor = this.negativeColor;
            this.text.color = this.negativeColor;
        }
        else
        {
            this.confirmButton.defaultColor = this.neutralColor;
            this.text.color = this.neutralColor;
        }
        this.confirmButton.isEnabled = true;

        // An empty or null text hides the prompt instead of showing a blank one. The previous
        // label text is then kept.
        if (String.IsNullOrEmpty(text))
        {
            // Hiding the widget effectively means: GameObject.active == false.
            this.Hide();
        }
        else
        {
            this.Show();
            this.text.text = text;
        }
    }

    /// <summary>
    /// Re-shows the widget once no encounter popup is active any more
    /// </summary>
    public override void Update()
    {
        // Re-showing takes two consecutive frames with no popup: AutoHidden to TryCancel, then
        // visible. If a popup is seen on the second frame, the state falls back to AutoHidden and
        // the count starts over.
        if (autoHidden != AutoHideState.NotAutoHidden)
        {
            if (autoHidden == AutoHideState.AutoHidden)
            {
                if (!PopupActive())
                {
                    autoHidden = AutoHideState.AutoHidden_TryCancel;
                }
            }
            else
            {
                // If a popup becomes active again or becomes active for the first time, all bets are off. We will assume that
                // it is the same popup that was active before that we are trying to hide.
                if (!PopupActive())
                {
                    autoHidden = AutoHideState.NotAutoHidden;
                    this.representation.SetActive(true);
                }
                else
                {
                    autoHidden = AutoHideState.AutoHidden;
                }
            }
        }

        base.Update();
    }

    /// <summary>
    /// Instance method for hiding the widget
    /// </summary>
    public void Hide()
    {
        // Hiding during an auto-hide only cancels the pending re-show. The representation is
        // already inactive, so once the popups close it stays hidden.
        if (autoHidden != AutoHideState.NotAutoHidden)
        {
            autoHidden = AutoHideState.NotAutoHidden;
        }
        else
        {
            this.representation.SetActive(false);
        }
    }

    /// <summary>
    /// Since we are dumb widget, we want manipulation done by human interface exe
    /// </summary>
    public void Show()
    {
        // While auto-hidden, Show does nothing. Update makes the prompt visible once the popups
        // are gone.
        if (autoHidden != AutoHideState.NotAutoHidden)
            return;

        // If a popup is open, the hide is forced even though the representation may already be
        // inactive. This keeps the prompt from appearing over the popup.
        if (this.PopupActive())
            this.HideUntilNoEncounterPopups(true);
        else
            this.representation.SetActive(true);
    }

    /// <summary>
    /// Allows us to avoid duplication of active popup logic
    /// </summary>
    public void HideUntilNoEncounterPopups(bool force = false)
    {
        if (autoHidden != AutoHideState.NotAutoHidden)
            return;

        // Without force, an already hidden prompt is not marked auto-hidden, so closing the popup
        // will not make it appear.
        if (this.representation.activeSelf || force)
        {
            autoHidden = AutoHideState.AutoHidden;
            this.representation.SetActive(false);
        }
    }

    /// <summary>
    /// Returns true when either kind of encounter popup, the regular one or the fullscreen one, is
    /// a child of the UI manager.
    /// </summary>
    private bool PopupActive()
    {
        // Forbid pen up events to be sent when popup is active
        UIModule module = LazySingletonBehavior<UIManager>.Instance.GetFirstChild<EncounterPopup>();
        if (module == null)
        {
            module = LazySingletonBehavior<UIManager>.Instance.GetFirstChild<EncounterPopupFullscreen>();
            if (module == null)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Widget reacts to users pressing the CTA even if it does not look like it
    /// </summary>
    public void ConfirmOnClick()
    {
        // Clicks are turned into fake pen button messages, so this path goes through the same
        // message handling as the other pen buttons.
        ButtonMessage message = new ButtonMessage(FakePen.FAKE_PEN_DEVICE_NAME, (int)FakePen.EventID.BUTTON_PEN_UP, false);
        LazySingletonBehavior<UIManager>.Instance.DeployMessage(message);
    }

    public void CancelOnClick()
    {
        ButtonMessage message = new ButtonMessage(FakePen.FAKE_PEN_DEVICE_NAME, (int)FakePen.EventID.BUTTON_GUI_CANCEL, false);
        LazySingletonBehavior<UIManager>.Instance.DeployMessage(message);
    }

    public void DeepDiveOnClick()
    {
        ButtonMessage message = new ButtonMessage(FakePen.FAKE_PEN_DEVICE_NAME, (int)FakePen.EventID.BUTTON_DEEP_DIVE, false);
        LazySingletonBehavior<UIManager>.Instance.DeployMessage(message);
    }
}
