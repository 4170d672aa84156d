/*
 * Title bar of the Map Builder. It shows the scenario name input, a modified marker and a fading
 * status line, and it routes the New, Load and Exit buttons. It owns a child load-scenario tab
 * that is created lazily by Start, LoadClicked or RefreshScenarioList and released when the bar is
 * pooled; while that tab does not exist, SetLoadModuleVisible does nothing. New asks for
 * confirmation in a popup before opening the new-scenario popup.
 */
using Localize;
using UnityEngine;
using GolemArcana;

/// <summary>
/// Map Builder title bar 
/// </summary>
public class MapBuilderTitleBarModuleV7 : UIModule 
{
    [SerializeField]
    public UIInput scenarioNameInput;

    [SerializeField]
    private UILabel modifiedLabel;

    [SerializeField]
    private UILabel statusLabel;

    [SerializeField]
    private TweenColor statusTween;

    [SerializeField]
    private UILabel newLabel;

    [SerializeField]
    private UILabel scenarioCreatorLabel;

    [SerializeField]
    private UILabel loadLabel;

    [SerializeField]
    private UILabel exitLabel;

    private MapBuilderLoadScenarioTabModuleV7 loadModule;

    private static readonly string prefabName = "UIPrefabs/MapBuilderTitleBarModuleV7";

    public string ScenarioTitle
    {
        // The title is read live from the input field, so user edits show up here without a call
        // to SetTitle.
        get { return scenarioNameInput.value; }
    }

    public static MapBuilderTitleBarModuleV7 CreateMe()
    {
        MapBuilderTitleBarModuleV7 module = GetModuleByType<MapBuilderTitleBarModuleV7>(prefabName);

        return module;
    }

    private void Start()
    {
        if (loadModule == null)
        {
            loadModule = MapBuilderLoadScenarioTabModuleV7.CreateMe();
            AddChild(loadModule);
        }
        // SetData runs even when EnsureLoadModule already created and filled the tab, so Start
        // reloads the list in that case.
        loadModule.SetData();
    }


    public void NewClicked()
    {
        // Confirming calls CreateNewScenario; cancelling closes the popup with no other effect.
        Popup newPopup = Popup.CreateMe(Strings.T("New Scenario"), Strings.T("Are you sure you want to create a new Scenario? Unsaved changes will be lost."), 
            () =>
            {
                CreateNewScenario();
            }, 
            () =>
            {
                //Do Nothing
            }, Popup.PopupSize.Small, true);

        newPopup.SetIsFullscreen(false);

        AddChild(newPopup);

        // The depth is set after the popup is added as a child.
        newPopup.SetPanelDepth(100);
    }
    
    public void LoadClicked()
    {
        EnsureLoadModule();
        loadModule.ToggleExpanded();
    }

    private void EnsureLoadModule()
    {
        // The tab is created and filled once and then kept until OnPooled.
        if (loadModule == null)
        {
            loadModule = MapBuilderLoadScenarioTabModuleV7.CreateMe();
            AddChild(loadModule);
            loadModule.SetData();
        }
    }

    public void ExitClicked()
    {
        // Exit goes through the options tray's menu tab, which discards changes and leaves.
        MapBuilderModuleV7.MapBuilder.OptionsTray.menuTab.DiscardAndExitClicked();
    }

    public void CreateNewScenario()
    {
        MapBuilderNewScenarioPopupModuleV7 newPopup = MapBuilderNewScenarioPopupModuleV7.CreateMe();
        AddChild(newPopup);
    }

    public void SetTitle(string title)
    {
        scenarioNameInput.value = title;
        RefreshTitle();
    }

    public void RefreshTitle()
    {
        // The marker follows the static modified flag; SetTitle calls this after setting the name.
        modifiedLabel.enabled = MapBuilderModuleV7.IsModified;
    }

    public void SetStatusText(string text)
    {
        statusLabel.text = text;
        // Fades the label from white to transparent over 1.5 seconds. Setting from after Begin
        // makes each new message start fully visible, even if the last fade ended at alpha 0.
        statusTween = TweenColor.Begin(statusLabel.gameObject, 1.5f, new Color(1.0f,1.0f,1.0f,0.0f));
        statusTween.from = Color.white;
    }

    public void SetSectionTitle(string text)
    {
    }

    public void SetLoadModuleVisible(bool isVisible)
    {
        if (loadModule != null)
        {
            // This calls SetOnscreen directly, so no swipe sound plays, unlike ToggleExpanded.
            loadModule.SetOnscreen(isVisible);
        }
    }

    public void RefreshScenarioList()
    {
        EnsureLoadModule();
        loadModule.SetData();
    }

    protected override void OnPooled()
    {
        // The load tray is pooled with the bar and created again when it is next needed.
        if (loadModule != null)
        {
            loadModule.Pool();
            loadModule = null;
        }
        base.OnPooled();
    }

}
