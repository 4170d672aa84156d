/*
 * Shows a detailed panel for one region: its title, info widget, cover widget and status ticker,
 * all filled by SetData. Any ButtonMessage closes the panel by pooling it. The close buttons
 * create such a message by sending a far-button press under the fake pen's device name. Gesture
 * messages are consumed so they do not reach the screens underneath.
 */
using System;
using GolemArcana;
using Localize;
using UnityEngine;

public class RegionDeepDiveInfoModuleV7 : UIModule
{
    [SerializeField] private UILabel titleLabel;
    [SerializeField] private UILabel descriptionLabel;
    [SerializeField] private UILabel regionSectionLabel;
    [SerializeField] private RegionInfoWidgetAnchorV7 infoAnchor;
    [SerializeField] private UILabel coverSectionLabel;
    [SerializeField] private RegionCoverInfoWidgetAnchorV7 coverAnchor;
    [SerializeField] private UILabel statusSectionLabel;
    [SerializeField] private GameObject closeButtonObject;
    [SerializeField] private GameObject closeButtonObject_X;
    [SerializeField] private UISprite background;
    [SerializeField] private StatusEffectTickerWidgetAnchorV7 tickerAnchor;

    [NonSerialized] private Region region;
    [NonSerialized] private Golem golem;
    [NonSerialized] private GolemMovement movement;

    private static readonly string prefabName = "UIPrefabs/RegionDeepDiveInfoModuleV7";

    //POOLING
    public static RegionDeepDiveInfoModuleV7 CreateMe()
    {
        var returnMod = GetModuleByType<RegionDeepDiveInfoModuleV7>(prefabName);
        // Runs on every CreateMe because the module comes from a pool. Both close buttons start
        // hidden and are shown only when a game root, a game model and an active scenario that
        // allows screen taps are all present.
        returnMod.UpdateCloseButtonState();
        if (!returnMod.tickerAnchor.ObjectCreated)
        {
            // The ticker widget is created once; later reuse keeps the existing widget.
            returnMod.tickerAnchor.CreateObject();
        }
        return returnMod;
    }

    public void SetData(Region region, Golem golem, GolemMovement movement)
    {
        this.region = region;
        this.golem = golem;
        this.movement = movement;
        // The title is built from RegionInfoModuleV7's static helpers, in the form location, then
        // a colon, then terrain type.
        titleLabel.text = string.Format("{0}: {1}", RegionInfoModuleV7.LocationString(region), RegionInfoModuleV7.TypeString(region));
        descriptionLabel.text = RegionInfoModuleV7.DescriptionString(region);
        if (!infoAnchor.ObjectCreated)
        {
            infoAnchor.CreateObject();
        }
        infoAnchor.Widget.SetData(this.region, this.golem, this.movement);
        if (!coverAnchor.ObjectCreated)
        {
            coverAnchor.CreateObject();
        }
        coverAnchor.Widget.SetData(region, golem);
        SetTickerData();
    }

    private void SetTickerData()
    {
        // The ticker is cleared before the region's current effects are added, so repeated SetData
        // calls do not pile up entries.
        tickerAnchor.Widget.ClearData();
        tickerAnchor.Widget.AddCurrentEffectsForParticipant(region, false);
        tickerAnchor.Widget.RefreshTicker(1.5f);
    }

    private void UpdateCloseButtonState()
    {
        closeButtonObject.SetActive(false);
        closeButtonObject_X.SetActive(false);
        GameRoot root = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        if (root != null)
        {
            GameModel gameModel = root.GetGameModel();
            if (gameModel != null)
            {
                Scenario scenario = gameModel.activeScenario;
                if (scenario != null)
                {
                    closeButtonObject.SetActive(scenario.AllowScreenTaps);
                    closeButtonObject_X.SetActive(scenario.AllowScreenTaps);
                }
            }
        }
    }

    //BUTTONS
    public void CloseButtonCallback()
    {
        LazySingletonBehavior<UIManager>.Instance.DeployMessage(new ButtonMessage(FakePen.FAKE_PEN_DEVICE_NAME, ButtonMessage.ButtonType.ButtonType_Far, false));
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        if (coreMessage is UIGestureMessage)
        {
            coreMessage.Consumed = true;
        }

        // Pooling happens for any ButtonMessage, not only the far button, and the base class still
        // receives the message afterwards.
        if (coreMessage is ButtonMessage)
        {
            Pool();
            coreMessage.Consumed = true;
        }

        base.HandleMessage(coreMessage);
    }
}
