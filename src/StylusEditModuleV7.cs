/*
 * Edits a connected stylus's name and PIN through OIDManager, and shows the stylus's button and
 * code events as debug text. CreateMe fetches a pooled module; Init resets it, subscribes to the
 * manager's device and input events and fills the inputs from the device. OnSaveClicked works out
 * what changed. SaveRoutine then applies the rename and the re-pin in that order, waits for the
 * manager's confirming event after each, and finally reconnects the device. Pooling unsubscribes
 * every handler, including the ones added while saving, and resets the fields.
 */
using ZENVORIA.Logging;
using Localize;
using UnityEngine;
using System.Collections;

public class StylusEditModuleV7 : UIModule
{
    private static ILog log = Logger.GetLogger("StylusEditModule");
    private static string prefab = "UIPrefabs/StylusEditModuleV7";

    #region UIComponents
    [SerializeField]
    private UIPanel root;
    [SerializeField]
    private UILabel title1;
    [SerializeField]
    private UILabel title2;
    [SerializeField]
    private UIInput nameInput;
    [SerializeField]
    private UIInput pinInput;
    [SerializeField]
    private UILabel saveLabel;
    [SerializeField]
    private UIButton saveButton;
    [SerializeField]
    private GameObject debugSection;
    [SerializeField]
    private UILabel codeLabel;
    [SerializeField]
    private UILabel buttonMessageLabel;
    #endregion

    private ConnectedDevice device;
    private OIDManager oidManager;
    /// <summary>
    /// Counts presses of the debug button; the fifth press shows the debug section and resets the
    /// count.
    /// </summary>
    private int debugCount;
    /// <summary>
    /// newName and newPin are non-null while a change is pending; the matching change event clears
    /// them, which ends the wait loops in SaveRoutine.
    /// </summary>
    private string newName;
    private string newPin;

    public static StylusEditModuleV7 CreateMe(ConnectedDevice device)
    {
        StylusEditModuleV7 module = UIModule.GetModuleByType<StylusEditModuleV7>(prefab);
        module.Init(device);
        return module;
    }

    private void Init(ConnectedDevice device)
    {
        // Reset runs first because pooled modules keep their field values between uses.
        Reset();

        oidManager = OIDManager.Instance;

        // Must come after oidManager is assigned, because Listen returns early when it is null.
        Listen();
        this.device = device;
        nameInput.value = device.name;
        pinInput.value = device.pin;
        buttonMessageLabel.text = string.Empty;

        title1.text = Strings.T("EDIT STYLUS");
        title2.text = Strings.T("EDIT NAME/PIN AND PRESS SAVE");
    }

    private void Reset()
    {
        oidManager = null;
        device = null;
        newName = newPin = null;
        debugCount = 0;

        SetInputEnabled(true);
        saveLabel.text = Strings.T("SAVE");
    }

    protected override void OnPooled()
    {
        // Unlisten must run before Reset, which nulls oidManager and would make Unlisten skip.
        Unlisten();
        Reset();
        base.OnPooled();
    }

    private void Listen()
    {
        if (oidManager == null)
        {
            log.Debug("Listen::OIDManager not found");
            return;
        }

        oidManager.OnDeviceLost += HandleOnDeviceDisconnected;
        oidManager.OnDeviceDisconnected += HandleOnDeviceDisconnected;
        oidManager.OnDeviceAutoReconnecting += HandleOnDeviceAutoReconnecting;
        oidManager.OnButtonDown += HandleOnButtonDown;
        oidManager.OnButtonUp += HandleOnButtonUp;
        oidManager.OnButtonClicked += HandleOnButtonClicked;
        oidManager.OnOIDCodeRead += HandleOnCodeRead;
    }

    private void Unlisten()
    {
        if (oidManager == null)
        {
            return;
        }

        oidManager.OnDeviceLost -= HandleOnDeviceDisconnected;
        oidManager.OnDeviceDisconnected -= HandleOnDeviceDisconnected;
        oidManager.OnDeviceAutoReconnecting -= HandleOnDeviceAutoReconnecting;
        oidManager.OnButtonDown -= HandleOnButtonDown;
        oidManager.OnButtonUp -= HandleOnButtonUp;
        oidManager.OnButtonClicked -= HandleOnButtonClicked;
        oidManager.OnOIDCodeRead -= HandleOnCodeRead;
        // These two handlers are only added during SaveRoutine. Removing a handler that was never
        // added does nothing, so this also works when no save ran.
        oidManager.OnNameChanged -= NameChanged;
        oidManager.OnPinChanged -= PinChanged;
    }

    /// <summary>
    /// Handles both lost and disconnected events. It reacts only when the name matches the edited
    /// device, and confirming the popup closes the module.
    /// </summary>
    private void HandleOnDeviceDisconnected(string device)
    {
        //check if we're this device
        if (this.device.name == device)
        {
            Popup.ShowPopup(this, Strings.T("Disconnected"), Strings.T("{0} has disconnected",this.device.name),
                () =>
                {
                    Pool();
                },
                null, Popup.PopupSize.Small);
        }
    }

    /// <summary>
    /// Shows the same close-on-confirm popup, with a reconnecting message.
    /// </summary>
    private void HandleOnDeviceAutoReconnecting(string device)
    {
        //check if we're this device
        if (this.device.name == device)
        {
            Popup.ShowPopup(this, Strings.T("Disconnected"), Strings.T("{0} is reconnecting", this.device.name),
                () =>
                {
                    Pool();
                },
                null, Popup.PopupSize.Small);
        }
    }

    #region Events
    private void HandleOnButtonDown(string device, int button)
    {
        if (this.device.name == device)
        {
            SetButtonDebugString(string.Format("Button {0} down", button));
        }
    }

    private void HandleOnButtonUp(string device, int button)
    {
        if (this.device.name == device)
        {
            SetButtonDebugString(string.Format("Button {0} Up", button));
            // Up and clicked messages clear after two seconds; a down message stays until it is
            // replaced.
            StartCoroutine("ClearButtonString");
        }
    }

    private void HandleOnButtonClicked(string device, int button)
    {
        if (this.device.name == device)
        {
            SetButtonDebugString(string.Format("Button {0} Clicked", button));
            StartCoroutine("ClearButtonString");
        }
    }

    private void HandleOnCodeRead(string device, int code)
    {
        if (this.device.name == device)
        {
            codeLabel.text = code.ToString();
        }
    }
    #endregion

    #region Button String
    private void SetButtonDebugString(string text)
    {
        // Stops any pending clear so each new message gets a full two seconds; this stop by name
        // matches the starts by name.
        StopCoroutine("ClearButtonString");
        buttonMessageLabel.text = text;
    }

    private IEnumerator ClearButtonString()
    {
        yield return new WaitForSeconds(2);
        buttonMessageLabel.text = string.Empty;
    }
    #endregion

    #region UI Messages
    public void OnSaveClicked()
    {
        if (oidManager == null)
        {
            log.Warn("Save::OIDManager not found");
            return;
        }

        newName = newPin = null;

        // Only fields that differ from the device are sent; if neither changed, the module simply
        // closes.
        if (nameInput.value != device.name)
        {
            newName = nameInput.value;
        }

        if (pinInput.value != device.pin)
        {
            newPin = pinInput.value;
        }

        if (!string.IsNullOrEmpty(newName) || !string.IsNullOrEmpty(newPin))
        {
            // Inputs stay disabled until the module is pooled, so the values cannot change during
            // the save.
            SetInputEnabled(false);
            saveLabel.text = Strings.T("SAVING");
            StartCoroutine(SaveRoutine());
        }
        else
        {
            Pool();
        }
    }

    private IEnumerator SaveRoutine()
    {
        // Adds up frame time, and a wait gives up once the total passes five seconds; at 60 frames
        // per second that is about 300 frames.
        float timeout = 0;

        if (!string.IsNullOrEmpty(newName))
        {
            log.Debug("Renaming " + device.name + " to " + newName);

            // Renamed waits until NameChanged nulls newName. After more than 5 seconds of frame
            // time it unsubscribes the handler, shows a timeout popup and stops.
            oidManager.OnNameChanged += NameChanged;
            oidManager.ChangeName(device.name, newName);

            while (!string.IsNullOrEmpty(newName))
            {
                timeout += Time.deltaTime;
                if (timeout > 5)
                {
                    Popup.ShowPopup(this, Strings.T("Timeout Error"), Strings.T("Operation timed out, please try again"),
                            () => { Pool(); },
                            null, Popup.PopupSize.Small);

                    oidManager.OnNameChanged -= NameChanged;
                    yield break;
                }

                yield return null;
            }
            oidManager.OnNameChanged -= NameChanged;
            // Waits two seconds after a confirmed rename before any re-pin starts.
            yield return new WaitForSeconds(2);
        }

        // The PIN step gets its own five-second budget.
        timeout = 0;

        if (!string.IsNullOrEmpty(newPin))
        {
            log.Debug("Repinning " + device.name);

            // Uses the same wait pattern as the rename; PinChanged clears newPin when the change
            // is confirmed.
            oidManager.OnPinChanged += PinChanged;
            oidManager.ChangePIN(device.name, newPin);

            while (!string.IsNullOrEmpty(newPin))
            {
                timeout += Time.deltaTime;
                if (timeout > 5)
                {
                    Popup.ShowPopup(this, Strings.T("Timeout Error"), Strings.T("Operation timed out, please try again"),
                            () => { Pool(); },
                            null, Popup.PopupSize.Small);

                    oidManager.OnPinChanged -= PinChanged;
                    yield break;
                }
                yield return null;
            }
            oidManager.OnPinChanged -= PinChanged;
        }

        // Reached only when every requested change was confirmed; a timeout leaves the routine
        // earlier, without reconnecting.
        oidManager.ReconnectToDevice(device.name);
        Popup.ShowPopup(this, Strings.T("Success"), Strings.T("Data Updated"),
                    () => { Pool(); },
                    null, Popup.PopupSize.Small);
    }

    private void SetInputEnabled(bool enabled)
    {
        log.Debug("Edit Module Input " + (enabled ? "ENABLED" : "DISABLED"));
        // Disables the colliders rather than the widgets, so the inputs and the save button stay
        // visible but stop receiving clicks.
        pinInput.collider.enabled = enabled;
        nameInput.collider.enabled = enabled;
        saveButton.collider.enabled = enabled;
    }

    private void NameChanged(string oldName, string newName)
    {
        // Matches only on the expected new name; the old name is not compared. On a mismatch the
        // pending name stays set and the wait continues.
        if (this.newName != newName)
        {
            log.Warn(string.Format("{0} recieved name change for other device. {1} changed to {2}. I was expecting {3}", device.name, oldName, newName, this.newName));
            return;
        }

        this.newName = null;
    }

    private void PinChanged(string deviceName, string pin)
    {
        // Both the device name and the PIN must match before the pending PIN is cleared.
        if (device.name != deviceName)
        {
            log.Warn(device.name + " ignoring device re-pin for" + deviceName);
            return;
        }

        if (pin != newPin)
        {
            log.Error(device.name + " recieved invalid new pin");
            return;
        }

        newPin = null;
    }

    public void OnDebugClicked()
    {
        // Presses 1 to 4 keep the section hidden. Press 5 shows it and the count resets to 0, and
        // press 6 hides it again.
        debugSection.SetActive(++debugCount == 5);
        debugCount = debugCount >= 5 ? 0 : debugCount;
    }

    public void OnCloseClicked()
    {
        Pool();
    }
    #endregion

    public override void HandleMessage(UIMessage coreMessage)
    {
        //if we want to handle the message, do it here
        UIRenderUpdateMessage render = coreMessage as UIRenderUpdateMessage;
        if (render != null)
        {
            // The panel takes the module depth directly, with no stored offset, and the message is
            // not marked consumed.
            root.depth = render.GetModuleDepth();
        }

        //be sure to call the base class function to make sure messages are handled polymorphically
        base.HandleMessage(coreMessage);
    }
}
