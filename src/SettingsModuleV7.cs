/*
 * Drives the settings screen: volume, display language, autosave, and news and invite
 * notifications. It also links to the stylus manager, the credits and an application-state panel.
 * Initialize must run first: it fills the language popup, builds the map from localized language
 * names back to SystemLanguage names, reads the notification preferences and syncs the autosave
 * toggle. OnLanguageSelected turns the popup text back into a culture through that map, saves it
 * and broadcasts a LanguageChangedMessage. OnPooled hides the state panel and clears the map so
 * the next Initialize can rebuild it.
 */
using UnityEngine;
using System.Collections.Generic;
using Localize;
using GolemArcana;

public class SettingsModuleV7 : UIModule
{
    private MainMenuModuleV7 parentModule;
    [SerializeField]
    private GameObject devStateButton;
    private ApplicationStateModuleV7 stateManager;
    [SerializeField]
    private UISlider volumeSlider;

    [SerializeField]
    private UILabel popupHeader;
    [SerializeField]
    private UIPopupList popupList;

    //Dictionary used to correspond localized names to SystemLanguage enum names
    private Dictionary<string, string> systemLanguageToLocString = new Dictionary<string, string>();

    [SerializeField]
    private UISprite systemPrefsTab;
    [SerializeField]
    private UISprite notificationsPrefsTab;
    [SerializeField]
    private GameObject systemPrefsObj;
    [SerializeField]
    private GameObject notificationsPrefsObj;
    [SerializeField]
    private UISprite newsCheckOn;
    [SerializeField]
    private UISprite invitesCheckOn;
    [SerializeField]
    private GameObject invitesCheckBox;
    [SerializeField]
    private GameObject invitesCheckBoxLabel;

    [SerializeField]
    private UISprite autoSaveCheckOn;
    [SerializeField]
    private UISprite autoSaveCheckOff;

    private static string prefabName = "UIPrefabs/SettingsModuleV7";

    public static SettingsModuleV7 CreateMe()
    {
        SettingsModuleV7 module = UIModule.GetModuleByType<SettingsModuleV7>(prefabName);

        return module;
    }

    /// <summary>
    /// The getter reads the "on" sprite. The setter shows exactly one of the two sprites and writes
    /// SaveManager.AutoSaveEnabled, so the display and the saved setting change together.
    /// </summary>
    private bool AutoSaveState
    {
        get
        {
            return autoSaveCheckOn.enabled;
        }
        set
        {
            autoSaveCheckOn.enabled = value;
            autoSaveCheckOff.enabled = !value;

            SaveManager.AutoSaveEnabled = value;
        }
    }

    public void Initialize(Account currentAccount, MainMenuModuleV7 parent)
    {
        parentModule = parent;

        HandleDataStateButton();

        volumeSlider.value = SoundManager.Instance.GlobalVolume;

        // Holds the SystemLanguage enum name for each supported culture, in the same order as the
        // popup items built from them.
        List<string> labelText;
        //get a list of all supported languages and construct a list of localized names
            labelText = new List<Localize.Strings.Culture>(ContentStrings.SupportedCultures)
                .ConvertAll<string>(x => (Localize.Strings.CultureToSystemLanguage(x)).ToString());

            // Items are the localized forms of those names, so item i pairs with labelText[i] when
            // the map is built below. "System Default" is appended after them and so never enters
            // the map.
            popupList.items = labelText.ConvertAll<string>(x => Localize.Strings.T(x));

            popupList.items.Add(Localize.Strings.T("System Default"));
            // Preselects the current culture using the same localized name the items use.
            popupList.value = Strings.T(Localize.Strings.CultureToSystemLanguage(Localize.Strings.culture).ToString());

        // The screen opens on the system tab each time.
        OnSystemPrefsPressed();

        //See if the user wants to recieve news and notifications
        if (PlayerPrefs.GetString("ReceiveNewsNotifications").Equals(string.Empty) ||
            PlayerPrefs.GetString("ReceiveNewsNotifications") == "yes")
        {
            // A missing preference reads as an empty string and counts as "yes", so notifications
            // default to on.
            newsCheckOn.enabled = true;
        }
        else
        {
            newsCheckOn.enabled = false;
        }

        // Invite options are hidden unless remote play features are shown, and the invite
        // preference is read only when they are.
        if (UIManager.ShowRemotePlayFeatures)
        {
            invitesCheckBox.SetActive(true);
            invitesCheckBoxLabel.SetActive(true);

            //See if the user wants to recieve invites
            if (PlayerPrefs.GetString("ReceiveInviteNotifications").Equals(string.Empty) ||
                PlayerPrefs.GetString("ReceiveInviteNotifications") == "yes")
            {
                invitesCheckOn.enabled = true;
            }
            else
            {
                invitesCheckOn.enabled = false;
            }
        }
        else
        {
            invitesCheckBox.SetActive(false);
            invitesCheckBoxLabel.SetActive(false);
        }
        
        //gather localized language names
        for (int i = 0; i < labelText.Count; i++)
        {
            // Keys are localized names and values are enum names. Add throws on a duplicate key,
            // which is why OnPooled clears the map before the module can be initialized again.
            systemLanguageToLocString.Add
            (
                popupList.items[i],
                labelText[i]
            );
        }

        // Assigning through the property syncs both sprites with the saved value and writes that
        // same value back.
        AutoSaveState = GolemArcana.SaveManager.AutoSaveEnabled;
    }

    private void HandleDataStateButton()
    {
        Account account = AccountManager.Instance.GetPrimaryAccount();
        // The state button is shown only when the primary account is a dev, beta or alpha account;
        // with no primary account it is hidden. The state module is looked up once and then
        // cached.
        if (account != null && (account.IsDevAccount ||
                                account.IsBetaAccount ||
                                account.IsAlphaAccount))
        {
            devStateButton.SetActive(true);
            if (stateManager == null)
            {
                stateManager = UIManager.Instance.GetFirstChild<ApplicationStateModuleV7>().GetComponent<ApplicationStateModuleV7>();
            }
        }
        else
        {
            devStateButton.SetActive(false);
        }
    }

    public void CloseClicked()
    {
        Pool();
    }

    public void OnStylusManagerPress()
    {
        if (parentModule != null)
        {
            parentModule.OnStylusManagerPress();
        }
    }

    public void OnApplicationStatePress()
    {
        // While content verification is running, the state panel is not opened and a notice popup
        // is added instead.
        if (ContentManager.Instance.CanDoContentUpdate(false))
        {
            if (stateManager != null)
            {
                stateManager.ShowOptions(true);
            }
        }
        else
        {
            this.AddChild(Popup.CreateMe(Strings.T("Content Verification in Progress"),
                                        Strings.T("Please wait for the content verification to finish."),
                                        null, null, Popup.PopupSize.Small, true));
        }
    }

    protected override void OnPooled()
    {
        // Hides the state panel that OnApplicationStatePress may have opened.
        if (stateManager != null)
        {
            stateManager.ShowOptions(false);
        }

        systemLanguageToLocString.Clear();
    }

    public void OnVolumeChanged()
    {
        float vol = volumeSlider.value;
        SoundManager.Instance.GlobalVolume = vol;
    }

    /// <summary>
    /// Invoked when the popup list is changed
    /// systemLanguageToLocString is used to determine which system Language was selected
    /// Deploys a LanguageChanged message that will require that all labels redraw themselves
    /// </summary>
    public void OnLanguageSelected()
    {
        try
        {
            SystemLanguage selectedSystemLanguage;
            // Compares with the localized "System Default" text, matching the item appended in
            // Initialize.
            if (popupList.value != Strings.T("System Default"))
            {
                // Maps the localized popup text back to an enum name and parses it. A text that is
                // not in the map throws KeyNotFoundException, which the catch below logs.
                selectedSystemLanguage = (SystemLanguage)System.Enum.Parse(typeof(SystemLanguage), systemLanguageToLocString[popupList.value]);
            }
            else
            {
                selectedSystemLanguage = Application.systemLanguage;
                // The popup then shows the device language's enum name rather than a localized
                // one.
                popupList.value = selectedSystemLanguage.ToString();
            }

            //What culture would this language correspond to?
            Strings.Culture selectedCulture = Strings.CultureFromSystemLanguage(selectedSystemLanguage);

            //don't do anything if we selected the same language that's already selected
            if (selectedCulture == Strings.culture)
            { 
                return; 
            }

            //SetCulture will trigger the translations to load
            Strings.culture = selectedCulture;

            //Once we have selected our culture, we need to actually load translationas.  
            //Normally this happens when localization component reads preferences
            Strings.culture = selectedCulture;

            //Save settings manually since playerprefs may not be handled
            Settings.SaveCulture(selectedCulture);

            // Sent only when the culture actually changed, so that labels redraw in the new
            // language.
            UIManager.Instance.DeployMessage(new LanguageChangedMessage(selectedSystemLanguage));
        }
        catch (System.Exception e)
        {
            // A failed lookup or parse lands here before the culture has been changed.
            log.Error(e.Message);
            log.Error("Could not determine selected language type " + popupList.value);
        }
    }

    public void OnCreditsClicked()
    {
        AddChild(CreditsModuleV7.CreateMe());
    }

    public void OnSystemPrefsPressed()
    {
        // The selected tab uses box_overlay and the other uses btn_Generic;
        // OnNotificationsPrefsPressed swaps them.
        systemPrefsTab.spriteName = "box_overlay";
        notificationsPrefsTab.spriteName = "btn_Generic";

        systemPrefsObj.SetActive(true);
        notificationsPrefsObj.SetActive(false);
    }

    public void OnNotificationsPrefsPressed()
    {
        systemPrefsTab.spriteName = "btn_Generic";
        notificationsPrefsTab.spriteName = "box_overlay";

        systemPrefsObj.SetActive(false);
        notificationsPrefsObj.SetActive(true);
    }

    public void OnAutoSaveGamePressed()
    {
        // Toggles through the property, which also saves the new value.
        AutoSaveState = !AutoSaveState;
    }

    public void OnNewsChecked()
    {
    }

    public void OnInvitesChecked()
    {
    }
}
