/*
 * Lets the player pick a stylus in the scenario lobby and reports the choice through a callback.
 * SetData resets the choice, adds a StylusManagerV7 child and labels the button for confirming
 * with no stylus. StylusSelected stores a name and relabels the button. OnFinalize either
 * finishes, or, when nothing is chosen outside Gameplay mode, asks for confirmation and then
 * reports the unavailable-stylus name. Finish invokes the callback and returns the module to the
 * pool.
 */
using ZENVORIA.FX;
using Localize;
using System;
using UnityEngine;

public class ScenarioLobbyStylusModuleV7 : UIModule
{
    //UI:
    [SerializeField]
    private UILabel buttonLabel;
    [SerializeField]
    private UIButton finalizeButton;
    [SerializeField]
    private UIPanel basePanel;
    /// <summary>
    /// Panel depth from the prefab, captured in Awake so render updates offset from it instead of
    /// adding to an already shifted depth.
    /// </summary>
    private int basePanelDepth;

    //private variables:
    private StylusManagerV7.Mode mode;
    private Action<string> selectionCallback;
    private string selectedStylus;

    private static string prefab = "UIPrefabs/ScenarioLobbyStylusModuleV7";

    public static ScenarioLobbyStylusModuleV7 CreateMe()
    {
        ScenarioLobbyStylusModuleV7 module = UIModule.GetModuleByType<ScenarioLobbyStylusModuleV7>(prefab);
        return module;
    }

    void Awake()
    {
        basePanelDepth = basePanel.depth;
    }

    void Start()
    {
    }

    public void SetData(Action<string> selectionCallback, StylusManagerV7.Mode mode)
    {
        selectedStylus = null;
        this.selectionCallback = selectionCallback;
        buttonLabel.text = Strings.T("CONFIRM NO STYLUS");
        // The second argument is true only in Gameplay mode.
        AddChild(StylusManagerV7.CreateMe(mode, mode == StylusManagerV7.Mode.Gameplay));
        this.mode = mode;
    }

    public void StylusSelected(string stylusName)
    {
        selectedStylus = stylusName;
        buttonLabel.text = Strings.T("CONFIRM {0}", stylusName);
    }

    public void OnFinalize()
    {
        Debug.Log("Stylus name is: " + selectedStylus);
        if (String.IsNullOrEmpty(selectedStylus))
        {
            // With no selection in Gameplay mode nothing happens, so the module stays open until a
            // stylus is chosen.
            if(mode != StylusManagerV7.Mode.Gameplay)
            {
                // The cancel action is empty, so declining leaves the module open with nothing
                // selected.
                Popup p = Popup.ShowPopup(this,
                                       Strings.T("Are you sure"),
                                       Strings.T("Continue without stylus association? This can be done during the game"),
                                        ConfirmBlank, () => { }, Popup.PopupSize.Small, true);

            }
        }
        else
        {
            Finish();
        }
    }

    private void ConfirmBlank()
    {
        selectedStylus = OIDManager.UNAVAILABLE_STYLUS_NAME;
        Finish();
    }

    private void Finish()
    {
        if (selectionCallback != null)
        {
            selectionCallback.Invoke(selectedStylus);
        }

        Pool();
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        UIRenderUpdateMessage render = coreMessage as UIRenderUpdateMessage;
        if (render != null)
        {
            // For example, a module depth of 10 and a prefab depth of 2 give 12. The message is
            // marked consumed but is still passed to the base handler.
            basePanel.depth = render.GetModuleDepth() + basePanelDepth;
            coreMessage.Consumed = true;
        }

        base.HandleMessage(coreMessage);
    }
}
