/*
 * Shows a golem's armor and dodge breakdown, its passive description and its status effects in a
 * pooled panel. SetData parses each stat's text history line by line into a base row, one row per
 * modifier and a net row. It fills as many anchored widgets as exist and hands the rest to
 * ClearUnusedAnchors. CreateMe loads the prefab, sets close-button visibility from the active
 * scenario and creates the ticker widget, which SetData then uses without checking, so CreateMe
 * must come first. Any button message this panel receives pools it, and the close button deploys
 * one.
 */
using GolemArcana;
using UnityEngine;

public class GolemDeepDiveInfoModuleV6 : UIModule
{
    [SerializeField]
    private GolemInfoWidgetAnchorV6 infoAnchor;

    [SerializeField]
    private GameObject armorSection;

    [SerializeField]
    private UILabel armorLabel;

    [SerializeField]
    private DeepDiveInfoWidgetAnchorV6[] armorInfoAnchors;

    [SerializeField]
    private GameObject dodgeSection;

    [SerializeField]
    private UILabel dodgeLabel;

    [SerializeField]
    private DeepDiveInfoWidgetAnchorV6[] dodgeInfoAnchors;

    [SerializeField]
    private GameObject closeButtonObject;

    [SerializeField]
    private GameObject closeButtonObject_X;

    [SerializeField]
    private UILabel passiveNameLabel;

    [SerializeField]
    private UILabel passiveDescriptionLabel;

    [SerializeField]
    private UISprite background;

    [SerializeField]
    private GameObject statusEffectSection;

    [SerializeField]
    private UILabel statusEffectLabel;

    [SerializeField]
    private StatusEffectTickerWidgetAnchorV7 tickerAnchor;

    private Golem golem;


    private static readonly string prefabName = "UIPrefabs/GolemDeepDiveInfoModuleV6";

    public static GolemDeepDiveInfoModuleV6 CreateMe()
    {
        GolemDeepDiveInfoModuleV6 module = GetModuleByType<GolemDeepDiveInfoModuleV6>(prefabName);
        // Runs on every fetch, so close-button visibility follows whichever scenario is active at
        // that time.
        module.UpdateCloseButtonState();

        if (!module.tickerAnchor.ObjectCreated)
        {
            module.tickerAnchor.CreateObject();
        }
        return module;
    }
    public void SetData(Golem golem)
    {
        this.golem = golem;

        // The info widget is created lazily on the first SetData.
        if (!infoAnchor.ObjectCreated)
        {
            infoAnchor.CreateObject();
        }
        infoAnchor.Widget.SetData(golem, false, true);

        // armor component order: Base, BeforeAvoidance, Avoidance, AfterAvoidance, FinalArmor
        armorLabel.text = Localize.Strings.T("ARMOR");
        int index = 0;
        string history = golem.GetStatisticArmor().History();
        string[] lines = history.Split( new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries );
        // Each row is guarded by the anchor count, so history lines beyond the available anchors
        // are silently not shown.
        if( index < armorInfoAnchors.Length ) {
            DeepDiveInfoWidgetAnchorV6 anchor = armorInfoAnchors[index];
            if( !anchor.ObjectCreated ) {
                anchor.CreateObject();
            }
            string[] baseComponents = lines[1].Split( new char[] { ':' } );
            int statValue = int.Parse( baseComponents[1].Trim() );
            anchor.Widget.SetData( Localize.Strings.T("Base Armor"), statValue.ToString(), false );
            ++index;
        }
        for( int j = 2; j < lines.Length - 1; ++j ) { // skip line zero because it's the total, skip last line as its always Current
            if( index < armorInfoAnchors.Length ) {
                DeepDiveInfoWidgetAnchorV6 anchor = armorInfoAnchors[index];
                if( !anchor.ObjectCreated ) {
                    anchor.CreateObject();
                }
                string[] lineComponents = lines[j].Split( new char[] { ':' } );
                string[] opComponents;
                // A middle line splits into two or three colon parts, and the text after the last
                // of them is used. Example: "Name: op 3" gives label "Name" and value sign + "3",
                // where the sign comes from DeepDiveHelpers for op.
                if( lineComponents.Length == 2 ) {
                    opComponents = lineComponents[1].Trim().Split( new char[] { ' ' } );
                }
                else {
                    opComponents = lineComponents[2].Trim().Split( new char[] { ' ' } );
                }
                string sign = DeepDiveHelpers.GetSignFromOperation( opComponents[0] );
                anchor.Widget.SetData( lineComponents[0], sign + opComponents[1], false );
                ++index;
            }

        }
        if( index < armorInfoAnchors.Length ) {
            DeepDiveInfoWidgetAnchorV6 anchor = armorInfoAnchors[index];
            if( !anchor.ObjectCreated ) {
                anchor.CreateObject();
            }
            // The final line gives the net value, passed with true where every other row passes
            // false.
            string[] currentComponents = lines[lines.Length-1].Split( new char[] { ':' } );
            int armorValue = int.Parse( currentComponents[1].Trim() );
            anchor.Widget.SetData( Localize.Strings.T("Net Armor"), armorValue.ToString(), true );
            ++index;
        }

        // Anchors from index onward go to ClearUnusedAnchors, a static helper on
        // GolemAbilityDeepDiveInfoModuleV6.
        GolemAbilityDeepDiveInfoModuleV6.ClearUnusedAnchors( armorInfoAnchors, index );

        dodgeLabel.text = Localize.Strings.T("DODGE");
        // Dodge repeats the armor parsing exactly, on the dodge history and its own anchors,
        // reusing index and lines.
        index = 0;
        history = golem.GetStatisticDodge().History();
        lines = history.Split( new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries );
        if( index < dodgeInfoAnchors.Length ) {
            DeepDiveInfoWidgetAnchorV6 anchor = dodgeInfoAnchors[index];
            if( !anchor.ObjectCreated ) {
                anchor.CreateObject();
            }
            string[] baseComponents = lines[1].Split( new char[] { ':' } );
            int statValue = int.Parse( baseComponents[1].Trim() );
            anchor.Widget.SetData( Localize.Strings.T("Base Dodge"), statValue.ToString(), false );
            ++index;
        }
        for( int j = 2; j < lines.Length - 1; ++j ) { // skip line zero because it's the total, skip last line as its always Current
            if( index < dodgeInfoAnchors.Length ) {
                DeepDiveInfoWidgetAnchorV6 anchor = dodgeInfoAnchors[index];
                if( !anchor.ObjectCreated ) {
                    anchor.CreateObject();
                }
                string[] lineComponents = lines[j].Split( new char[] { ':' } );
                string[] opComponents;
                if( lineComponents.Length == 2 ) {
                    opComponents = lineComponents[1].Trim().Split( new char[] { ' ' } );
                }
                else {
                    opComponents = lineComponents[2].Trim().Split( new char[] { ' ' } );
                }
                string sign = DeepDiveHelpers.GetSignFromOperation( opComponents[0] );
                anchor.Widget.SetData( lineComponents[0], sign + opComponents[1], false );
                ++index;
            }

        }
        if( index < dodgeInfoAnchors.Length ) {
            DeepDiveInfoWidgetAnchorV6 anchor = dodgeInfoAnchors[index];
            if( !anchor.ObjectCreated ) {
                anchor.CreateObject();
            }
            string[] currentComponents = lines[lines.Length-1].Split( new char[] { ':' } );
            int armorValue = int.Parse( currentComponents[1].Trim() );
            anchor.Widget.SetData( Localize.Strings.T("Net Dodge"), armorValue.ToString(), true );
            ++index;
        }
        GolemAbilityDeepDiveInfoModuleV6.ClearUnusedAnchors( dodgeInfoAnchors, index );

        // The description label is hidden when the golem has no passive ability or it is not
        // valid.
        if (this.golem.passiveAbility != null && this.golem.passiveAbility.IsValid)
        {
            // The text is looked up by a key built from the figure number and ability slot 0, with
            // the ability's own description passed alongside, then upper-cased with the invariant
            // culture.
            this.passiveDescriptionLabel.text = Localize.ContentStrings.T(string.Format("golem_{0}_ab{1}_desc", (object)this.golem.FigureNumber, (object)0), this.golem.passiveAbility.uiRep.description, this.golem.FigureNumber).ToUpperInvariant();
            this.passiveDescriptionLabel.enabled = true;
        }
        else
        {
            this.passiveDescriptionLabel.enabled = false;
        }

        this.statusEffectLabel.text = Localize.Strings.T("STATUS EFFECTS");
        this.SetTickerData();
    }

    private void SetTickerData()
    {
        // Cleared first so only this golem's current effects are listed, then the panel is brought
        // forward in NGUI's depth order.
        this.tickerAnchor.Widget.ClearData();
        this.tickerAnchor.Widget.AddCurrentEffectsForParticipant(this.golem);
        this.tickerAnchor.Widget.RefreshTicker(0.75f);
        NGUITools.BringForward(this.gameObject);
    }

    private void UpdateCloseButtonState()
    {
        // Both close buttons start hidden. They are shown only if the root, the game model and an
        // active scenario all exist and that scenario allows screen taps.
        closeButtonObject.SetActive(false);
        closeButtonObject_X.SetActive(false);

        var gameRoot = UIManager.Instance.Root as GameRoot;
        if (gameRoot != null)
        {
            var gameModel = gameRoot.GetGameModel();
            if (gameModel != null)
            {
                var scenario = gameModel.activeScenario;
                if (scenario != null)
                {
                    closeButtonObject.SetActive(scenario.AllowScreenTaps);
                    closeButtonObject_X.SetActive(scenario.AllowScreenTaps);
                }
            }
        }
    }

    public void CloseButtonCallback()
    {
        // Closing goes through UIManager as a ButtonMessage from the fake pen device rather than
        // calling Pool directly.
        UIManager.Instance.DeployMessage(new ButtonMessage( FakePen.FAKE_PEN_DEVICE_NAME, 3, false ) );
    }

    public override void HandleMessage( UIMessage coreMessage )
    {
        // Gesture messages are marked consumed but not otherwise handled.
        if ((coreMessage as UIGestureMessage) != null ) {
            coreMessage.Consumed = true;
        }

        ButtonMessage message = coreMessage as ButtonMessage;
        // Any ButtonMessage, whatever its button, pools the panel; base.HandleMessage still runs
        // afterwards.
        if( message != null ) {
            Pool();
            coreMessage.Consumed = true;
        }
        base.HandleMessage( coreMessage );
    }
}
